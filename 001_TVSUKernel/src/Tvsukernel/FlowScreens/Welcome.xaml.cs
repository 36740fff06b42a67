/*
 * Shows the welcome screen. The constructor sets up the shared MainFrame buttons so that only
 * btn_3 is shown and enabled, then fills the rich text box with one of two welcome files, chosen
 * by the scheduler lock option. It then queues a background check that starts the "SUService"
 * Windows service if it is not running. SetActions must be called afterwards to attach the flow's
 * next-step handler to btn_3.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using Tvsukernel.Logic;
using Tvsu.Util.Log;
using System.IO;
using System.Threading;
using System.Windows;
using System.ServiceProcess;
using SchedulerLockOption = Tvsu.Util.Tools.SchedulerLockOption;



namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : UserControl, FocusScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;

        public Welcome(SchedulerLockOption schedulerlock)
        {
            InitializeComponent();
            AdjustComponent(schedulerlock);

            // The check runs on a thread-pool thread, so the constructor returns without waiting
            // on the service controller.
            CheckServiceStatus(); //ensure the service is running properly, because if not restore options might not work
        }

        public void SetFocusScreen()
        {
            MainFrame.Instance.btn_3.Focus();
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            // Clearing first keeps handlers from piling up on btn_3, because the button is shared
            // and SetActions can run many times.
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);
            
            //Begin: revert text next to start
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("NEXT_TEXT", "0");
            //End: revert text
        }

        private void AdjustComponent(SchedulerLockOption schedulerlock)
        {
            logger.Fine("Adjusting Welcome Panel");
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.IsEnabled = true;
            SetNLSTexts(schedulerlock);
        }

        private void SetNLSTexts(SchedulerLockOption schedulerlock)
        {
            logger.Fine("Loading Welcome Panel NLS Strings");
            try
            {
                // HIDE and DISABLE both select the welcome text that leaves out the scheduler;
                // every other option uses the normal text.
                if (schedulerlock.Equals(SchedulerLockOption.HIDE) || schedulerlock.Equals(SchedulerLockOption.DISABLE))
                {  
                    LoadFile(ResourceManager.WelcomeTextNoScheduler, rtb_welcome);                    
                }
                else
                {
                    LoadFile(ResourceManager.WelcomeText, rtb_welcome);
                }
                
            }
            catch (FileNotFoundException fnfex)
            {
                logger.Severe("Welcome file was not found!", fnfex);
            }
            catch (Exception e)
            {
                // Any error other than a missing file retries the load as plain text. This retry
                // sits outside the try, so a second failure propagates out of the constructor.
                logger.Info("Error trying to load Welcome text as RTF, will use Plain stream type", e);
                if (schedulerlock.Equals(SchedulerLockOption.HIDE) || schedulerlock.Equals(SchedulerLockOption.DISABLE))
                {  
                    LoadFile(ResourceManager.WelcomeTextNoScheduler, rtb_welcome, true);
                }
                else
                {
                    LoadFile(ResourceManager.WelcomeText, rtb_welcome, true);
                }
            }

            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("NEXT_TEXT");
        }

        private static void LoadFile(string filename, RichTextBox richTextBox, bool plainText = false)
        {
            // A null, empty or absent path returns quietly and leaves the text box as it was.
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;

            using (var fs = File.OpenRead(filename))
            {
                // The range spans the whole document, so Load replaces any existing content.
                TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                string stringFormat = DataFormats.Text; // Default to Plain Text
                // With plainText set, the extension is empty and neither comparison matches, so
                // the format stays Text. Otherwise "welcome.RTF" matches ".rtf" case-insensitively
                // and loads as Rtf.
                string ext = plainText ? "" : Path.GetExtension(filename);
                if (0 == string.Compare(ext, ".xaml", true))
                    stringFormat = DataFormats.Xaml;
                else if (0 == string.Compare(ext, ".rtf", true))
                    stringFormat = DataFormats.Rtf;
                range.Load(fs, stringFormat);
            }
        }

        private void CheckServiceStatus()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(CheckServiceThread));
        }

        private void CheckServiceThread(object state)
        {
            Thread.Sleep(500);
            try
            {
                ServiceController ctrl = new ServiceController("SUService", ".");
                // Only states other than Running and StartPending trigger a start.
                if (ctrl.Status != ServiceControllerStatus.Running && ctrl.Status != ServiceControllerStatus.StartPending)
                {
                    Tvsu.Util.Tools.StartService();
                }
            }
            catch
            {}          
        }
    }
}
