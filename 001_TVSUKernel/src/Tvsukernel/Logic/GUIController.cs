using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Tvsu.Beans;
using Tvsu.Engine.Process;
using Tvsu.Sdk;
using Tvsu.Sdk.Exceptions;
using Tvsu.Util;
using Tvsu.Util.Log;

using Tvsukernel.CustomControls;
using Tvsukernel.Dialogs;
using Tvsukernel.Dialogs.SchedulerWithAdvanceOption;
using Tvsukernel.FlowScreens;

using DialogResult = System.Windows.Forms.DialogResult;
using DisableOptions = Tvsukernel.CustomControls.NavigationPanel.DisableOptions;
using PickListMode = Tvsukernel.FlowScreens.PickList.PickListMode;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Drives the GUI: shows in the main window the screen of each step, gives the screens and the
    /// navigation panel their actions, and asks the engine (SuSdk) for what they need.
    ///
    /// The flows:
    ///     Welcome -> search progress -> pick list -> review -> licenses -> install progress -> results
    ///     (or -> up to date, when the search finds nothing to pick)
    ///     navigation: deferred updates (pick list -> review -> install progress -> results), scheduler,
    ///     history, hidden updates.
    /// </summary>
    public class GUIController
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        private SuSdk sdk;
        private GUIModel model;

        // the search or the installation shown, while its screen is shown
        private ProgressThread progressthread;
        /// <summary>
        /// This tracks the state of the pause button. StartInstall resets it for each installation.
        /// </summary>
        private bool paused;

        // the updates of the last pick list are the deferred ones (PickListMode.DEFER), not those found by the search
        private bool deferred;
        /// <summary>
        /// Set by whichever of ShutdownApplication or OnClosing runs first, so
        /// sdk.ShutDownApplication runs only once.
        /// </summary>
        private bool shuttingdown;

        public GUIController(SuSdk sdk, GUIModel model)
        {
            this.sdk = sdk;
            this.model = model;
        }

        public GUIModel Model
        {
            get { return model; }
        }

        public SuSdk Sdk
        {
            get { return sdk; }
        }

        #region start and end
        /// <summary>
        /// Opens the main window on the screen of Model.CurrentScreen and runs the GUI until the window is closed
        /// </summary>
        /// <param name="doEvents">Let the window draw itself before the first screen is built</param>
        public void StartGUI(bool doEvents)
        {
            logger.Info("Starting the GUI on the screen " + model.CurrentScreen);
            App app = new App();
            app.InitializeComponent();
            Startup.MyApp = app;

            MainFrame frame = new MainFrame();
            // The handler is attached before the window is shown, so any close goes through
            // OnClosing.
            frame.Closing += new CancelEventHandler(OnClosing);
            frame.NavigationPanel.ShowOptions(model.SchedulerLock);
            // Six handlers in this order: welcome, search, deferred, scheduler, history, hidden.
            frame.NavigationPanel.SetActions(new RoutedEventHandler[] {
                new RoutedEventHandler(OnNaviWelcome), new RoutedEventHandler(OnNaviSearch),
                new RoutedEventHandler(OnNaviDeferred), new RoutedEventHandler(OnNaviScheduler),
                new RoutedEventHandler(OnNaviHistory), new RoutedEventHandler(OnNaviHidden) });
            frame.Show();
            if (doEvents)
                App.DoEvents();

            // The first screen is built after the window is shown and before app.Run starts the
            // message loop.
            switch (model.CurrentScreen)
            {
                case ScreenNames.SEARCH_PROGRESS:
                    StartSearch();
                    break;
                case ScreenNames.PICK_LIST:
                    SetPickList();
                    break;
                case ScreenNames.DEFERRED:
                    ShowDeferred();
                    break;
                case ScreenNames.INSTALL_PROGRESS:
                    // after a restart: the updates whose installation waited for it
                    model.UpdatesToInstall = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
                    StartInstall(PickListMode.DEFER);
                    break;
                case ScreenNames.RESULTS:
                    ShowResults();
                    break;
                case ScreenNames.HISTORY:
                    ShowHistory();
                    break;
                default:
                    BackToMain();
                    break;
            }

            // This blocks until the main window is closed.
            app.Run(frame);
            logger.Info("The GUI was closed");
        }

        /// <summary>
        /// Ends the engine and closes the main window, which ends the GUI
        /// </summary>
        public void ShutdownApplication()
        {
            // Invoke lets the progress thread call this. Application.Current.Shutdown runs even
            // when shutdown had already begun.
            MainFrame.Instance.Dispatcher.Invoke(new Action(() =>
            {
                logger.Info("Shutting down the application");
                if (!shuttingdown)
                {
                    shuttingdown = true;
                    sdk.ShutDownApplication();
                }
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Closing the window while a search or an installation runs stops it first: when a critical part
        /// is running, the window stays until the progress thread shuts the application down
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Once shutting down, the close goes ahead without stopping the thread again.
            if (shuttingdown)
                return;
            // Stop("EXIT") is called on any running thread. The close is cancelled only when a
            // critical part is still being cancelled.
            if (progressthread != null && progressthread.Stop("EXIT") == ProgressThread.ThreadStatus.CancelingCriticalProcess)
            {
                logger.Info("Waiting for the critical process to end before closing");
                e.Cancel = true;
                return;
            }
            shuttingdown = true;
            sdk.ShutDownApplication();
        }
        #endregion start and end

        #region screens
        /// <summary>
        /// Shows the Welcome screen
        /// </summary>
        public void BackToMain()
        {
            model.CurrentScreen = ScreenNames.WELCOME;
            Welcome welcome = new Welcome(model.SchedulerLock);
            welcome.SetActions(new RoutedEventHandler[] { new RoutedEventHandler(OnNaviSearch) });
            Show(welcome, DisableOptions.Welcome);
        }

        /// <summary>
        /// Searches for updates, showing its progress
        /// </summary>
        private void StartSearch()
        {
            model.CurrentScreen = ScreenNames.SEARCH_PROGRESS;
            deferred = false;
            SearchProgress screen = new SearchProgress();
            // The thread is handed to the screen before Show, and progressthread is set before
            // Start, so cancel and close can reach it from the start.
            ProgressThread thread = new ProgressThread(this, ProgressThread.ProgressType.SEARCH);
            screen.ProgressThread = thread;
            screen.SetActions(new RoutedEventHandler[] { new RoutedEventHandler(OnCancelProgress) });
            Show(screen, DisableOptions.Searching);
            progressthread = thread;
            screen.Start();
        }

        /// <summary>
        /// Shows the pick list of the updates found (Model.PickListUpdates)
        /// </summary>
        public void SetPickList()
        {
            model.CurrentScreen = ScreenNames.PICK_LIST;
            deferred = false;
            ShowPickList(new PickList(model.PickListUpdates, UpdateActions(), PickListMode.NORMAL));
        }

        /// <summary>
        /// Shows the pick list of the deferred updates
        /// </summary>
        private void ShowDeferred()
        {
            model.CurrentScreen = ScreenNames.DEFERRED;
            deferred = true;
            // DeferredUpdates must be non-null. OnNaviDeferred loads it, while StartGUI relies on
            // the model already holding it.
            if (model.DeferredUpdates.Length == 0)
            {
                Show(new EmptyPanel(ResourceManager.GetString("NO_DEFERRED_UPDATES_TEXT")), DisableOptions.NoneDeferred);
                return;
            }
            ShowPickList(new PickList(model.DeferredUpdates, UpdateActions(), PickListMode.DEFER));
        }

        private void ShowPickList(PickList picklist)
        {
            // [0] goes to the review; [1] and [2] both return to Welcome.
            picklist.SetActions(new RoutedEventHandler[] {
                new RoutedEventHandler(OnPickListNext), new RoutedEventHandler(OnNaviWelcome), new RoutedEventHandler(OnNaviWelcome) });
            Show(picklist, SummaryOption);
        }

        /// <summary>
        /// Downloads and installs Model.UpdatesToInstall and defers Model.UpdatesToDefer (NORMAL),
        /// or installs the deferred Model.UpdatesToInstall (DEFER), showing the progress
        /// </summary>
        private void StartInstall(PickListMode installmode)
        {
            model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
            // This keeps SummaryOption on the results screen matched to the kind of installation.
            deferred = installmode == PickListMode.DEFER;
            InstallProgress screen = new InstallProgress(installmode);
            ProgressThread thread = new ProgressThread(this, installmode == PickListMode.NORMAL ?
                ProgressThread.ProgressType.INSTALL : ProgressThread.ProgressType.INSTALLDEFERRED);
            screen.ProgressThread = thread;
            paused = false;
            screen.SetActions(new RoutedEventHandler[] { new RoutedEventHandler(OnCancelProgress), new RoutedEventHandler(OnPauseProgress) });
            Show(screen, installmode == PickListMode.NORMAL ? DisableOptions.Searching : DisableOptions.Deferred);
            progressthread = thread;
            screen.Start();
        }

        /// <summary>
        /// Tells that there is no update to install
        /// </summary>
        public void ShowUpToDate()
        {
            model.CurrentScreen = ScreenNames.RESULTS;
            // This always uses Summary, even after a deferred run.
            Show(new EmptyPanel(ResourceManager.GetString("UP_TO_DATE_TEXT")), DisableOptions.Summary);
        }

        /// <summary>
        /// Shows the results of the installation (Model.InstallationSummary)
        /// </summary>
        public void ShowResults()
        {
            model.CurrentScreen = ScreenNames.RESULTS;
            ResultsInfo results = model.InstallationSummary;
            // The format gets, in order: installed, failed, deferred, download failed, hidden.
            // FailedUpdates may be null and then counts as 0.
            StringBuilder text = new StringBuilder(ResourceManager.GetString("RESULTS_SUMMARY_TEXT",
                results.InstalledUpdates.ToString(), (results.FailedUpdates == null ? 0 : results.FailedUpdates.Length).ToString(),
                results.DeferredUpdates.ToString(), results.DownloadFailedUpdates.ToString(), results.HiddenUpdates.ToString()));
            if (results.FailedUpdates != null)
            {
                foreach (Update update in results.FailedUpdates)
                    text.Append(System.Environment.NewLine + "    " + update.Title);
            }
            if (results.RebootNeeded)
                text.Append(System.Environment.NewLine + System.Environment.NewLine + ResourceManager.GetString("REBOOT_NOTIFICATION_TEXT"));
            Show(new EmptyPanel(text.ToString()), SummaryOption);
        }

        /// <summary>
        /// Shows the updates installed, or that failed to install, on this computer
        /// </summary>
        private void ShowHistory()
        {
            model.CurrentScreen = ScreenNames.HISTORY;
            // Listed as: installed, waiting for a restart, failed to install, failed to download.
            model.HistoryUpdates = Tools.JoinLists(
                Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL), sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT)),
                Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_FAILED), sdk.GetUpdatesByStatus(UpdateStatus.DOWNLOAD_FAILED)));

            StringBuilder text = new StringBuilder(ResourceManager.GetString("HISTORY_HEADING_TEXT"));
            text.Append(System.Environment.NewLine);
            foreach (Update update in model.HistoryUpdates)
            {
                string status = ResourceManager.GetString("HISTORY_INSTALLED_TEXT");
                if (update.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                    status = ResourceManager.GetString("HISTORY_REBOOT_TEXT");
                else if (update.Status == UpdateStatus.INSTALL_FAILED)
                    status = ResourceManager.GetString("HISTORY_FAILED_TEXT");
                else if (update.Status == UpdateStatus.DOWNLOAD_FAILED)
                    status = ResourceManager.GetString("HISTORY_DOWNLOAD_FAILED_TEXT");
                // An update without a package shows an empty version.
                text.Append(System.Environment.NewLine + ResourceManager.GetString("HISTORY_ENTRY_TEXT",
                    update.Title, update.Package == null ? "" : update.Package.Version, status));
            }
            if (model.HistoryUpdates.Length == 0)
                text.Append(System.Environment.NewLine + ResourceManager.GetString("NO_HISTORY_TEXT"));

            ScrollViewer view = new ScrollViewer();
            view.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            view.Content = new EmptyPanel(text.ToString());
            Show(view, DisableOptions.History);
        }

        /// <summary>
        /// Shows the hidden updates, which the user can restore
        /// </summary>
        private void ShowHidden()
        {
            model.HiddenUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DECLINED);
            if (model.HiddenUpdates.Length == 0)
            {
                Show(new EmptyPanel(ResourceManager.GetString("NO_HIDDEN_UPDATES_TEXT")), DisableOptions.Hidden);
                return;
            }
            // Index 2 (hide) is null on this screen; [3] restores the update.
            HiddenUpdates screen = new HiddenUpdates(model.HiddenUpdates, new RoutedEventHandler[] {
                new RoutedEventHandler(OnViewDetails), new RoutedEventHandler(OnViewLicense), null, new RoutedEventHandler(OnUnhideUpdate) });
            // when the last one is restored
            screen.SetActions(new RoutedEventHandler[] { new RoutedEventHandler(OnNaviHidden) });
            Show(screen, DisableOptions.Hidden);
        }

        /// <summary>
        /// Puts the screen in the window and the navigation panel in the matching state
        /// </summary>
        private void Show(UIElement screen, DisableOptions navigation)
        {
            // Any non-progress screen drops progressthread, so Cancel, Pause and closing the
            // window no longer reach the thread that was shown.
            if (!(screen is ProgressScreen))
                progressthread = null;
            MainFrame.Instance.Screen = screen;
            MainFrame.Instance.NavigationPanel.DisableItems = navigation;
            if (screen is FocusScreen)
                ((FocusScreen)screen).SetFocusScreen();
        }

        private DisableOptions SummaryOption
        {
            get { return deferred ? DisableOptions.DeferredSummary : DisableOptions.Summary; }
        }
        #endregion screens

        #region actions
        private void OnNaviWelcome(object sender, RoutedEventArgs e)
        {
            BackToMain();
        }

        private void OnNaviSearch(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void OnNaviDeferred(object sender, RoutedEventArgs e)
        {
            model.DeferredUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);
            ShowDeferred();
        }

        private void OnNaviHistory(object sender, RoutedEventArgs e)
        {
            ShowHistory();
        }

        private void OnNaviHidden(object sender, RoutedEventArgs e)
        {
            ShowHidden();
        }

        /// <summary>
        /// The scheduler settings; a schedule that downloads and installs needs the schedule license
        /// </summary>
        private void OnNaviScheduler(object sender, RoutedEventArgs e)
        {
            // Navigation is locked while the dialog is open, then put back whatever the dialog
            // returns.
            DisableOptions current = MainFrame.Instance.NavigationPanel.DisableItems;
            MainFrame.Instance.NavigationPanel.DisableItems = DisableOptions.Scheduler;
            SchedulerDialog dialog = new SchedulerDialog(model.SchedulerInfo);
            dialog.Owner = MainFrame.Instance;
            if (dialog.ShowDialog() == true)
            {
                // The settings are saved when the schedule is off or only notifies, or when the
                // schedule license is accepted. The license is shown only in the last case, and
                // declining it drops the dialog's changes.
                if (!dialog.Info.Enabled || dialog.Info.NotifyOptionsKey.StartsWith("NOTIFY") ||
                    DisplayLicenseNotice(LicenseNotice.LicenseType.ScheduleLicense))
                {
                    model.SchedulerInfo = dialog.Info;
                }
            }
            MainFrame.Instance.NavigationPanel.DisableItems = current;
        }

        private void OnCancelProgress(object sender, RoutedEventArgs e)
        {
            if (progressthread != null)
                progressthread.Stop("CANCEL");
        }

        private void OnPauseProgress(object sender, RoutedEventArgs e)
        {
            // When Pause refuses, the state and the button text stay as they are.
            if (progressthread != null && progressthread.Pause(!paused))
            {
                paused = !paused;
                MainFrame.Instance.btn_2.Content = ResourceManager.GetString(paused ? "RESUME_TEXT" : "PAUSE_TEXT");
            }
        }

        /// <summary>
        /// From the pick list to the review of the selected updates
        /// </summary>
        private void OnPickListNext(object sender, RoutedEventArgs e)
        {
            // The current screen must be a PickList, or the cast throws.
            PickList picklist = (PickList)MainFrame.Instance.Screen;
            ReviewUpdates review = new ReviewUpdates(picklist.CriticalDetails, picklist.RecommendedDetails, picklist.OptionalDetails, picklist.Mode);
            review.SetActions(new RoutedEventHandler[] {
                new RoutedEventHandler(OnReviewBack), new RoutedEventHandler(OnReviewInstall), new RoutedEventHandler(OnNaviWelcome) });
            Show(review, SummaryOption);
        }

        /// <summary>
        /// Back to the pick list, with the choices made
        /// </summary>
        private void OnReviewBack(object sender, RoutedEventArgs e)
        {
            ReviewUpdates review = (ReviewUpdates)MainFrame.Instance.Screen;
            // This is built from the static lists set when the review was created, so updates
            // removed on the review come back.
            ShowPickList(new PickList(ReviewUpdates.SelectedAllUpdateDetails, UpdateActions(), review.Mode));
        }

        /// <summary>
        /// The licenses of the updates to install are asked for; the accepted ones are installed
        /// </summary>
        private void OnReviewInstall(object sender, RoutedEventArgs e)
        {
            ReviewUpdates review = (ReviewUpdates)MainFrame.Instance.Screen;
            try
            {
                // A failure here is shown to the user and the review screen stays.
                LicenseHandling licenses = new LicenseHandling(review.UpdatesToInstall, review.UpdatesToDefer, AllUpdates(review), this);
                licenses.ProcessUpdates();
                model.UpdatesToInstall = licenses.InstallDetails;
                model.UpdatesToDefer = licenses.DeferDetails;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
                return;
            }
            // With nothing to install or defer, the review stays up and the case is only logged.
            if (model.UpdatesToInstall.Length + model.UpdatesToDefer.Length == 0)
            {
                logger.Info("No update left to install or to defer");
                return;
            }
            StartInstall(review.Mode);
        }

        /// <summary>
        /// The updates of the review and those the pick list came from (found or deferred), among which
        /// are the coreqs of the updates to install; each once (by package name and version)
        /// </summary>
        private Update[] AllUpdates(ReviewUpdates review)
        {
            ArrayList all = new ArrayList();
            Hashtable names = new Hashtable();
            // Review updates come first, so they are kept over a pick-list update with the same
            // key. For example, package "X" version "1.2" gives the key "X1.2".
            foreach (Update update in Tools.JoinLists(review.AllUpdates, review.Mode == PickListMode.NORMAL ? model.PickListUpdates : model.DeferredUpdates))
            {
                if (!names.ContainsKey(update.Package.Name + update.Package.Version))
                {
                    names.Add(update.Package.Name + update.Package.Version, null);
                    all.Add(update);
                }
            }
            return (Update[])all.ToArray(typeof(Update));
        }

        /// <summary>
        /// The actions of an update on the pick list: [0] details, [1] license, [2] hide, [4] url
        /// </summary>
        private RoutedEventHandler[] UpdateActions()
        {
            return new RoutedEventHandler[] {
                new RoutedEventHandler(OnViewDetails), new RoutedEventHandler(OnViewLicense),
                new RoutedEventHandler(OnHideUpdate), null, new RoutedEventHandler(OnShowUrl) };
        }

        private void OnViewDetails(object sender, RoutedEventArgs e)
        {
            Update update = UpdateOf(sender);
            string path = sdk.GetReadme(update);
            LicenseNotice.ShowTextDialog(path, update.Title, LicenseNotice.LicenseType.Readme);
        }

        private void OnViewLicense(object sender, RoutedEventArgs e)
        {
            Update update = UpdateOf(sender);
            string path = sdk.GetLicense(update);
            LicenseNotice.ShowTextDialog(path, update.Title, LicenseNotice.LicenseType.Readme);
        }

        private void OnShowUrl(object sender, RoutedEventArgs e)
        {
            Update update = UpdateOf(sender);
            // Updates without a URL do nothing.
            if (!String.IsNullOrEmpty(update.URL))
                Process.Start(update.URL);
        }

        /// <summary>
        /// Hides an update of the pick list: the engine declines it
        /// </summary>
        private void OnHideUpdate(object sender, RoutedEventArgs e)
        {
            Update update = UpdateOf(sender);
            logger.Info("Hiding the update " + update.Id);
            sdk.DeclineUpdate(update);
            // Only the count changes; the pick list on screen is not rebuilt.
            model.HiddenUpdatesCount++;
        }

        /// <summary>
        /// Restores a hidden update
        /// </summary>
        private void OnUnhideUpdate(object sender, RoutedEventArgs e)
        {
            Update update = UpdateOf(sender);
            logger.Info("Restoring the update " + update.Id);
            sdk.RestoreDeclinedUpdates(new Update[] { update });
        }

        /// <summary>
        /// The update of the panel whose link or button was clicked
        /// </summary>
        private static Update UpdateOf(object sender)
        {
            // sender must be an SUHyperLink or an SUButton whose MyParent is an UpdatePanel or a
            // ReviewUpdate. Anything else fails at the last line.
            object parent = null;
            if (sender is SUHyperLink)
                parent = ((SUHyperLink)sender).MyParent;
            else if (sender is SUButton)
                parent = ((SUButton)sender).MyParent;

            if (parent is UpdatePanel)
                return ((UpdatePanel)parent).Update;
            return ((ReviewUpdate)parent).UpdateDetails.Update;
        }
        #endregion actions

        #region questions and messages
        /// <summary>
        /// Tells the user what the search sends about the computer; returns whether the search goes on
        /// </summary>
        public bool DisplayUserInformation()
        {
            // The NO_MTM text is used when PromptMTM is set.
            string id = model.PromptMTM ? "USER_INFORMATION_NO_MTM_TEXT" : "USER_INFORMATION_TEXT";
            bool accepted = Messages.ShowStaticMessage(ResourceManager.GetString(id), ResourceManager.ProductName,
                Messages.MessageType.QUESTION, false) == DialogResult.None;
            if (accepted)
                model.SessionDisplayUserInformation = false;
            return accepted;
        }

        /// <summary>
        /// Shows the license notice, unless the user asked not to see it again (or accepted it in this session)
        /// </summary>
        /// <returns>Whether the license was accepted</returns>
        public bool DisplayLicenseNotice(LicenseNotice.LicenseType type)
        {
            bool schedule = type == LicenseNotice.LicenseType.ScheduleLicense;
            // The notice is shown only while the session flag for its type is still true.
            // Otherwise it counts as accepted.
            if (!(schedule ? model.SessionDisplayLicenseOnSettings : model.SessionDisplayLicenseOnPickList))
                return true;

            // Invoke lets this be called off the UI thread, for example during an installation.
            LicenseNotice.Choice choice = MainFrame.Instance.Dispatcher.Invoke(new Func<LicenseNotice.Choice>(() => LicenseNotice.ShowLicenseNotice(type)));
            logger.Info("License notice " + type + ": " + choice);
            switch (choice)
            {
                // DONOTSHOW clears the stored setting, while ACCEPT clears only the session flag.
                // Any other choice returns false and the notice will be asked again.
                case LicenseNotice.Choice.DONOTSHOW:
                    if (schedule)
                        model.DisplayLicenseOnSettings = false;
                    else
                        model.DisplayLicenseOnPickList = false;
                    return true;
                case LicenseNotice.Choice.ACCEPT:
                    if (schedule)
                        model.SessionDisplayLicenseOnSettings = false;
                    else
                        model.SessionDisplayLicenseOnPickList = false;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Asks the user to accept the license of the update
        /// </summary>
        public bool AskForLicenseAgreement(Update update)
        {
            string path = sdk.GetLicense(update);
            return MainFrame.Instance.Dispatcher.Invoke(new Func<LicenseNotice.Choice>(() =>
                LicenseNotice.ShowTextDialog(path, update.Title, LicenseNotice.LicenseType.PackageLicense))) == LicenseNotice.Choice.ACCEPT;
        }

        /// <summary>
        /// Whether the updates found hold one for the pick list: an update that is neither installed (or waiting
        /// for a restart to be) nor hidden by its package, i.e. one available, deferred or hidden by the user
        /// </summary>
        public bool IsAllDeferOrHiddenUpdates(Update[] updates)
        {
            foreach (Update update in updates)
            {
                // An update marked IsSpecified counts even when it is already installed. An empty
                // array gives false.
                if (!update.Package.Hide &&
                    ((update.Status != UpdateStatus.INSTALL_SUCCESSFUL && update.Status != UpdateStatus.INSTALL_AFTER_REBOOT) || update.IsSpecified))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tells the user of an error of the engine. A new version of the application restarts it;
        /// an empty search says nothing, the up-to-date screen follows.
        /// </summary>
        public void ShowErrorMessage(Exception ex)
        {
            logger.Severe("Error in the GUI", ex);
            // This is only logged; the caller goes on to the up-to-date screen.
            if (ex is NoResultsFoundException)
                return;
            if (ex is RestartNeededException)
            {
                logger.Info("The application restarts");
                // The application is shut down before its restart is requested.
                ShutdownApplication();
                SuSdk.RestartApplication();
                return;
            }
            Messages.ShowStaticMessage(ex.Message, ResourceManager.ProductName, Messages.MessageType.ERROR, false);
        }

        /// <summary>
        /// After an installation that needs a restart, offers to restart now
        /// </summary>
        public void ShowRebootMessage()
        {
            // Without a summary, or without a needed restart, nothing is asked.
            if (model.InstallationSummary == null || !model.InstallationSummary.RebootNeeded)
                return;
            if (Messages.ShowStaticMessage(ResourceManager.GetString("REBOOT_AFTER_INSTALL_MESSAGE"), ResourceManager.ProductName,
                Messages.MessageType.QUESTION, false) == DialogResult.None)
            {
                ShutdownApplication();
                ExitWindows.RestartSystem();
            }
        }
        #endregion questions and messages
    }
}
