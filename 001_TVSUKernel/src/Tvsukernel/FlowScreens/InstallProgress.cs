/*
 * Shows download-and-install progress in WPF. A ProgressThread is handed in through the
 * ProgressThread setter, which registers this control as that thread's ProgressScreen, and Start
 * then runs it. Progress reports come back through the setters and Set methods, and each one sends
 * its work to the control's Dispatcher with a synchronous Invoke, so the caller waits until the
 * controls are updated. The screen also drives MainFrame's shared buttons: SetActions wires btn_2
 * as pause and btn_3 as cancel, and btn_2 is hidden once step three is touched. The mode given to
 * the constructor picks the heading text.
 */
using System;
using System.Text;
using Tvsukernel.Logic;
using System.Windows.Controls;
using System.Windows;

using Tvsukernel.CustomControls;
using PickListMode = Tvsukernel.FlowScreens.PickList.PickListMode;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for InstallProgress.xaml
    /// </summary>
    public partial class InstallProgress : UserControl, FocusScreen, ProgressScreen
    {
        private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        /// <summary>
        /// Must be assigned through the ProgressThread setter before Start is called, since Start
        /// dereferences it directly.
        /// </summary>
        private ProgressThread progressthread;
        /// <summary>
        /// The constructor always overwrites this value. Only SetNLSTexts reads it, to choose the
        /// heading.
        /// </summary>
        PickListMode mode = PickListMode.NORMAL;
        public ProgressThread ProgressThread
        {
            set
            {
                // The field and the back-reference are set together on the UI thread, so the
                // thread's ProgressScreen is set once this Invoke returns.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.progressthread = value;
                    this.progressthread.ProgressScreen = this;
                }));
            }
        }

        public int Percentage
        {
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A value of zero or less blanks the details line with a single space instead
                    // of showing a percentage. The bar still takes the value. For example, 45
                    // formats PERCENT_COMPLETE_TEXT with "45".
                    if (value > 0)
                    {
                        details.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT", "" + value);
                    }
                    else
                    {
                        details.Text = " ";
                    }
                    pb_progress_install.Value = value;
                }));
            }
        }

        public string InstallingUpdate
        {
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    details.Text = ResourceManager.GetString("INSTALLING_PACKAGE_TEXT", value);
                }));
            }
        }

        public Image ProgressImage
        {
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                }));
            }
        }

        public int OverallProgress
        {
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", "" + value);
                    pb_progress_overall.Value = value;
                }));
            }
        }

        /// <summary>
        /// Accepts only step numbers 1 to 3; any other number is ignored. Steps 1 and 2 show the
        /// pause button and step 3 hides it, whether bold is true or false.
        /// </summary>
        public void SetBoldStep(int which, bool bold)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (which)
                {
                    case 1:
                        this.step1.Bold = bold;
                        SetPauseButtonVisible(true);
                        break;
                    case 2:
                        this.step2.Bold = bold;
                        SetPauseButtonVisible(true);
                        break;
                    case 3:
                        this.step3.Bold = bold;
                        SetPauseButtonVisible(false);
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Uses the same step mapping and pause-button rule as SetBoldStep.
        /// </summary>
        public void SetStepImage(int which, Step.StepImage image)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                switch (which)
                {
                    case 1:
                        this.step1.Image = image;
                        SetPauseButtonVisible(true);
                        break;
                    case 2:
                        this.step2.Image = image;
                        SetPauseButtonVisible(true);
                        break;
                    case 3:
                        this.step3.Image = image;
                        SetPauseButtonVisible(false);
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// For example, current 2 and total 5 format INSTALLING_STEP_TEXT with "2" and "5". The
        /// install bar jumps to progress, and the overall bar is left unchanged.
        /// </summary>
        public void SetInstallNumber(int current, int total, int progress)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.step3.Text = ResourceManager.GetString("INSTALLING_STEP_TEXT", "" + current, "" + total);
                pb_progress_install.Value = progress;
            }));
        }

        /// <summary>
        /// The details text is always replaced with the byte strings, but the bar moves only when
        /// val is positive, so a zero report keeps the previous bar value.
        /// </summary>
        public void SetPercentage(int val, string downloaded, string total, string remaining)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.details.Text = ResourceManager.GetString("BYTES_DOWNLOADED_TEXT", downloaded, total, remaining);
                if (val > 0)
                {
                    this.pb_progress_install.Value = val;
                }
            }));
        }

        /// <summary>
        /// This is also called from inside other dispatcher actions. Dispatcher.Invoke on the
        /// owning thread runs the action inline, so that nesting does not wait on itself. Hidden
        /// keeps the button's layout space, unlike Collapsed.
        /// </summary>
        public void SetPauseButtonVisible(bool visible)
        {
             this.Dispatcher.Invoke(new Action(() =>
             {
                 if (MainFrame.Instance.btn_2.IsVisible != visible)
                 {
                     if (visible)
                     {
                         MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
                     }
                     else
                     {
                         MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
                     }
                 }
             }));
        }

        /// <summary>
        /// Runs any action synchronously on this control's UI thread, for callers that need more
        /// than the provided setters.
        /// </summary>
        public void InvokeMethod(Action invoker)
        {
            this.Dispatcher.Invoke(invoker);
        }

        public void Start()
        {
            this.progressthread.Start();
        }

        /// <summary>
        /// Only disables the cancel button, so it cannot be pressed again. Nothing here stops
        /// progressthread.
        /// </summary>
        public void Cancel()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                MainFrame.Instance.btn_3.IsEnabled=false;
            }));
        }

        public void SetFocusScreen()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                MainFrame.Instance.btn_3.Focus();
            }));
        }

        /// <summary>
        /// eh[0] becomes the cancel handler on btn_3 and eh[1] the pause handler on btn_2, so the
        /// array needs at least two entries. The shared buttons are cleared before the new handlers
        /// are added. The contents are set here, not in SetNLSTexts.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[1]);

            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);

            MainFrame.Instance.btn_2.Content= ResourceManager.GetString("PAUSE_TEXT", "0");
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", "0");
        }

        /// <summary>
        /// InitializeComponent has to run before AdjustComponent, because AdjustComponent writes to
        /// step1, tb_head and the other named elements that it creates.
        /// </summary>
        public InstallProgress(PickListMode m)
        {
            this.mode = m;
            this.InitializeComponent();
            AdjustComponent();
        }

        /// <summary>
        /// Hides btn_1, shows and enables btn_2 and btn_3, and marks the first step as done when
        /// the screen is built.
        /// </summary>
        void AdjustComponent()
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_2.IsEnabled = true;
            MainFrame.Instance.btn_3.IsEnabled = true;
            this.step1.Image = Step.StepImage.DONE;
            SetNLSTexts();
       }

        /// <summary>
        /// Any exception from a resource lookup is swallowed. Texts set before the failure stay in
        /// place and construction still completes.
        /// </summary>
        private void SetNLSTexts()
        {
            try
            {
                if (this.mode.Equals(PickListMode.NORMAL))
                {
                    this.tb_head.Text = ResourceManager.GetString("DOWNLOADING_AND_INSTALLING_HEADING_TEXT");
                }
                else
                {
                    this.tb_head.Text = ResourceManager.GetString("INSTALLING_HEADING_TEXT");
                }
                this.step1.Text = ResourceManager.GetString("CONNECTING_TO_SERVER_STEP_TEXT");
                this.step2.Text = ResourceManager.GetString("DOWNLOADING_STEP_TEXT");
                this.step3.Text = ResourceManager.GetString("INSTALLING_NONE_STEP_TEXT");
                this.details.Text = " ";
                this.overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", "0");
            }
            catch
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
