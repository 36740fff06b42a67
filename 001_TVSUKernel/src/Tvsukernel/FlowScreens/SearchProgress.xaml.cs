/*
 * Drives the search-for-updates progress screen: it takes over the shared MainFrame buttons,
 * leaving only btn_3 as an enabled, focused Cancel button, and shows a progress bar, percent text,
 * a byte or folder line and step labels. A ProgressThread is attached through the ProgressThread
 * setter, which points the thread back at this screen, and Start then runs it. The setters and
 * step methods apply their updates through Dispatcher.Invoke, so a worker thread can call them,
 * and each call waits until the UI thread has applied it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Tvsu.Util.Log;

using Tvsukernel.Logic;
using Tvsukernel.CustomControls;

using Telrevex.Util.Log;



namespace Tvsukernel.FlowScreens
{
    public partial class SearchProgress : UserControl, FocusScreen, ProgressScreen
    {
        /// <summary>
        /// Null until the ProgressThread setter runs; Start dereferences it, so the setter must
        /// come first.
        /// </summary>
        ProgressThread progressthread;
        TvsuLogger logger = TvsuLogger.Instance;
        RoutedEventHandler[] eh;

        #region set

        public ProgressThread ProgressThread {
            set {
                Dispatcher.Invoke(new Action(() => {
                    progressthread = value;
                    // Sets the back-reference so the thread holds this screen as its
                    // ProgressScreen.
                    progressthread.ProgressScreen = this;
                }));
            }
        }

        public int Percentage {

            set {
                Dispatcher.Invoke(new Action(() => {
                    // For a value of 42 the percent text is PERCENT_COMPLETE_TEXT formatted with
                    // "42", the bar moves to 42, and the byte line is blanked to a single space.
                    percentaje.Text = Logic.ResourceManager.GetString(
                        "PERCENT_COMPLETE_TEXT", new string[1]{value.ToString()});
                    pb_progress.Value = value;
                    downloadxofy.Text = " ";
                }));
            }
        }

        public string InstallingUpdate
        {
            set
            {
            }
        }

        public Image ProgressImage
        {
            set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                   //no image to show right now.
                }));
            }
        }

        public int OverallProgress
        {
            set
            {
                // Shows the same as Percentage, but the value is passed to the delegate as its
                // argument instead of being captured.
                Dispatcher.Invoke(new Action<int>((int p) =>
                {
                    percentaje.Text = Logic.ResourceManager.GetString(
                        "PERCENT_COMPLETE_TEXT", new string[1] { p.ToString() });
                    pb_progress.Value = p;
                    downloadxofy.Text = " ";
                }), value);
            }
        }

        #endregion set

        #region construction

        public SearchProgress() {
            InitializeComponent();
            AdjustComponent();
        }

        #endregion construction

        public void SetBoldStep(int which, bool bold) {
            Dispatcher.Invoke(new Action(() => {
                // Steps 1 and 2 both drive step1, steps 3 and 4 drive their own labels, and any
                // other number is ignored.
                switch (which) {
                    default: break;
                    case 1:
                    case 2: step1.Bold = bold; break;

                    case 3: step3.Bold = bold; break;
                    case 4: step4.Bold = bold; break;
                }
            }));
        }


        /// <summary>
        /// Uses the same step mapping as SetBoldStep.
        /// </summary>
        public void SetStepImage(int which, Step.StepImage image) {
            Dispatcher.Invoke(new Action(() => {
                switch (which) {
                    default: break;
                    case 1:
                    case 2: step1.Image = image; break;

                    case 3: step3.Image = image; break;
                    case 4: step4.Image = image; break;
                }
            }));
        }

        public void SetInstallNumber(int current, int total, int progress) {
        }

        public void SetPercentage(int val, string downloaded,
            string total, string remaining) {
            Dispatcher.Invoke(new Action(() => {
                // A value of 0 or below leaves the percent text as it was, but the bar still moves
                // to that value.
                if (val > 0) {
                    percentaje.Text = Logic.ResourceManager.GetString(
                        "PERCENT_COMPLETE_TEXT", new string[1] { val.ToString() });
                }
                // BYTES_DOWNLOADED_TEXT is formatted with downloaded, total and remaining, in that
                // order.
                downloadxofy.Text = Logic.ResourceManager.GetString(
                    "BYTES_DOWNLOADED_TEXT", new string[3] { downloaded, total, remaining });
                pb_progress.Value = val;
            }));
        }

        /**
         * this handler sets the Repository Name to the third
         * step, and the Folder name to the Searche bytes text.
         */
        public void OnSearchingRepFolder(string repName, string folderName) {
            /**
             * this sets the repository name.
             */
            Dispatcher.Invoke(new Action<string, string>((string repository, string folder) => {
              // The body reads the captured repName and folderName, which are the same values
              // passed as the delegate's arguments. step3 is reassigned only when its text
              // changes; repository R gives the localized step text followed by ": R".
              if (repName != null) {
                  string s3 = String.Format("{0}: {1}",
                      Logic.ResourceManager.GetString(
                          "DOWNLOADING_INFORMATION_STEP_TEXT"), repName);
                  if (s3 != step3.Text) step3.Text = s3;
              }
              try {
                  if (folderName != null) {
                      string text = Logic.ResourceManager.GetString(
                          "SEARCHING_TEXT", new string[]{ folderName});
                      downloadxofy.Text = text;
                  }
              } catch {
                // On failure the raw repository name replaces the byte line.
                logger.Logger.Log(Telrevex.Util.Log.Level.Warning,
                  "An exception occurs in OnSearchingRepFolder.");
                  downloadxofy.Text = repName;
              }
                /**
                 * this set the folder name. There's a try catch
                 * block because the folder name may contain format "0"
                 * and "1" caracters which the Translation processor
                 * confuses with format chars.
                 */
            }), repName, folderName);
        }

        /// <summary>
        /// Runs any action synchronously on this screen's UI thread.
        /// </summary>
        public void InvokeMethod(Action invoker) {
            Dispatcher.Invoke(invoker);
        }

        #region action

        public void Start() {
            progressthread.Start();
        }

        /// <summary>
        /// Only disables btn_3 so it cannot be pressed again; nothing here stops progressthread.
        /// </summary>
        public void Cancel() {
            Dispatcher.Invoke(new Action(() => {
                MainFrame.Instance.btn_3.IsEnabled = false;
            }));
        }
      
        #endregion action

        #region adjust

        /// <summary>
        /// Called from the constructor, so MainFrame.Instance must already exist when this screen
        /// is created.
        /// </summary>
        public void AdjustComponent() {
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.IsEnabled = true;

            MainFrame.Instance.btn_3.Focus();
            SetNLSTexts();
        }

        #endregion adjust

        #region implement FocusScreen

        public void SetFocusScreen() {
            MainFrame.Instance.btn_3.Focus();
        }

        #endregion implement FocusScreen

        #region implement ProgressScreen

        public void SetActions(RoutedEventHandler[] eh) {

            // Clearing first stops handlers left by earlier screens from firing; eh must hold at
            // least one entry.
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);
            // CANCEL_TEXT is formatted with a "0" argument.
            MainFrame.Instance.btn_3.Content = Logic.ResourceManager.GetString(
                 "CANCEL_TEXT", new string[] { "0" });

            this.eh = eh;
        }

        #endregion implement ProgressScreen


        #region private routine

        private void SetNLSTexts() {
            // Any exception silently stops the texts that come after it.
            try {
                tb_head.Text = Logic.ResourceManager.GetString(
                    "SEARCHING_FOR_UPDATES_HEADING_TEXT");
                step1.Text = Logic.ResourceManager.GetString(
                    "SEARCHING_AGENT_STEP_TEXT");
                step3.Text = Logic.ResourceManager.GetString(
                    "DOWNLOADING_INFORMATION_STEP_TEXT");
                step4.Text = Logic.ResourceManager.GetString(
                    "PROCESSING_INFORMATION_STEP_TEXT");
                percentaje.Text = Logic.ResourceManager.GetString(
                        "PERCENT_COMPLETE_TEXT", new string[1] { "0" });
                downloadxofy.Text = " ";

            } catch {
            }
        }

        #endregion private routine

        #region delegate

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        private void InitProcess() {
        }

        private void UserCancel(object sender, EventArgs args) {
        }

        #endregion delegate
    }
}
