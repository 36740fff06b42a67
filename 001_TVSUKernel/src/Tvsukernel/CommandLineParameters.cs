/*
 * Runs the update tool's command line mode. ValidateArguments parses -search, -action and the
 * option switches into fields, SearchForUpdates asks the SDK singleton for applicable updates, and
 * FilterUpdates passes each one through the FilterUpdate delegates, drops already installed
 * updates that no pending update needs, and reorders the rest. StartCommandLineParameters then
 * lists, downloads or installs according to the action, asking for license acceptance where
 * configured. A tray icon and balloon on a Windows Forms message loop let the user open the GUI or
 * agree to a reboot. The static sdk and updates fields and the reboot flags carry state between
 * these steps, so parsing must come before searching, filtering and acting.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

using Tvsukernel.Logic;

using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Engine.Process;
using Tvsu.Nls;
using Tvsu.Sdk;
using Tvsu.Sdk.Exceptions;
using Tvsu.Util;
using Tvsu.Util.Log;
using Telrevex.ConnectionSettings;
using Telrevex.Helpcenter;
using Telrevex.Notification;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;

namespace Tvsukernel
{
    public class CommandLineParameters
    {
        #region Command line parameter constants

        /// <summary>
        /// Switch names are matched against each trimmed argument with a case-insensitive compare,
        /// so "-SEARCH" and "-search" are treated alike.
        /// </summary>
        private const string SEARCH = "-search";
        /// <summary>
        /// Values accepted after -search. ValidateArguments uppercases the chosen one, which lets
        /// the exact switch cases in FilterUpdatebySeverity match input typed in lower case.
        /// </summary>
        private const string CRITICAL = "C";
        private const string RECOMMENDED = "R";
        private const string ALL = "A";

        /// <summary>
        /// Values accepted after -action. After parsing they are uppercased, and the rest of the
        /// class compares notifyMethod with ==, so that uppercasing is required for any action to
        /// be recognised.
        /// </summary>
        private const string ACTION = "-action";
        private const string LIST = "LIST";
        private const string DOWNLOAD = "DOWNLOAD";
        private const string INSTALL = "INSTALL";

        /// <summary>
        /// -repository takes the next argument as a local repository path; -scheduler, -noreboot,
        /// -noicon and -nouncserver take no value; -includerebootpackages takes a string of reboot
        /// type digits.
        /// </summary>
        private const string REPOSITORY = "-repository";
        private const string SCHEDULER = "-scheduler";
        /// <summary>
        /// Accepted by ValidateArguments so that it does not fail validation, but parsing sets
        /// nothing for it.
        /// </summary>
        private const string NOUNCSERVER = "-nouncserver";
        private const string NOREBOOT = "-noreboot";
        private const string NOICON = "-noicon";
        private const string INCLUDEREBOOTPACKAGES = "-includerebootpackages";

        #endregion

        #region Command line notify parameter constants

        /// <summary>
        /// Compared case-insensitively with the text of an update's severity type to classify it as
        /// critical, optional or extra.
        /// </summary>
        private const string SEVERITY1 = "Critical";
        private const string SEVERITY3 = "Optional";
        private const string SEVERITY9 = "Extra";

        #endregion

        #region global variables section

        /// <summary>
        /// Static so that every method, including the timer and tray icon callbacks, works on the
        /// same SDK instance and update array; SearchForUpdates sets both.
        /// </summary>
        private static SuSdk sdk = null;
        private static Update[] updates = null;
        /// <summary>
        /// Guards NotifyIcon_Click against running ShowUpdates again while a previous click is
        /// still inside it.
        /// </summary>
        private static bool iconClicked = false;
        /// <summary>
        /// Reset to true at the start of each run and set to false only when a LIST action finds
        /// updates.
        /// </summary>
        private static bool bDeleteSession = true;

        private TvsuLogger tvsuLogger = TvsuLogger.Instance;

        /// <summary>
        /// Set by ValidateArguments to "C", "R" or "A" after uppercasing.
        /// </summary>
        private string searchMode = null;
        /// <summary>
        /// Set by ValidateArguments to "LIST", "DOWNLOAD" or "INSTALL" after uppercasing; it
        /// selects the branch in filtering, the balloon text and the GUI that is opened.
        /// </summary>
        private string notifyMethod = null;
        /// <summary>
        /// Only takes effect when -includerebootpackages was also accepted, because
        /// ValidateArguments ANDs the two flags after parsing.
        /// </summary>
        private bool noreboot = false;
        private bool noicon = false;
        private bool includerebootpackages = false;

        /// <summary>
        /// Raw digit string given after -includerebootpackages; arrRebootType holds the RebootType
        /// member names decoded from it, and FilterUpdatebySeverity matches package reboot types
        /// against those names.
        /// </summary>
        private string rebootType = "";
        private ArrayList arrRebootType = new ArrayList();

        /// <summary>
        /// rebootForced is set when a pending or failed update forces a reboot or shutdown.
        /// rebootReqAfter is set when a reboot-required update installed successfully. rebootNow
        /// records that the user agreed in the reboot dialog.
        /// </summary>
        private bool rebootForced = false;
        private bool rebootReqAfter = false;
        private bool rebootNow = false;

        /// <summary>
        /// Repeating timer created by LaunchBalloon in the forced reboot case to show the balloon
        /// again at the notify interval; ShowUpdates stops and closes it.
        /// </summary>
        private Timer aTimer = null;
        /// <summary>
        /// Set by -scheduler. It skips the pick list license prompt in the download paths and, for
        /// forced reboots, lets the command line be registered to run again after the reboot.
        /// </summary>
        private bool showSchedulerLic = false;

        /// <summary>
        /// When set, ValidateArguments switches the environment to this single local repository.
        /// </summary>
        private string repositoryLocation = null;
        private NotificationIcon notifyIcon;
        private ContextMenu contextMenu;
        private MenuItem menuItemExit;
        private MenuItem menuItemLaunch;

        //filter methods
        public ArrayList FilterUpdateFuncs = null;

        /// <summary>
        /// A filter returns true to keep the update; FilterUpdates keeps an update only if every
        /// registered filter returns true.
        /// </summary>
        public delegate bool FilterUpdate(Update up);

        #endregion

        #region Constructor

        /// <summary>
        /// Registers the two built-in filters in this order, severity first and then status.
        /// Filters added later through SetFilterMethods run after them.
        /// </summary>
        public CommandLineParameters()
        {
            FilterUpdateFuncs = new ArrayList();
            FilterUpdateFuncs.Add(new FilterUpdate(FilterUpdatebySeverity));
            FilterUpdateFuncs.Add(new FilterUpdate(FilterUpdatebyStatus));
        }

        #endregion

        #region Search for updates

        /// <summary>
        /// Search for update
        /// </summary>
        private void SearchForUpdates()
        {
            // Reads the SDK singleton into the static sdk field, which the download, install and
            // shutdown steps rely on, so this must run before them.
            tvsuLogger.Info("Searching for Updates: " + searchMode);
            tvsuLogger.Info("Notify method: " + notifyMethod);
            sdk = SuSdk.Instance;
            //print system properties
            SystemProperties sProperties = sdk.GetSystemProperties();
            tvsuLogger.Info("The System Properties are:\n" + sProperties.Mtm + "\n" + sProperties.Os + "\n" +
                          sProperties.OsLanguage);
            // Stores every applicable update in the static array. FilterUpdates then narrows it in
            // place.
            updates = sdk.GetApplicableUpdates(null, null);
        }

        #endregion

        #region Filtering updates by method FilterUpdateFuncs

        /// <summary>
        /// update's rebootType's filter method
        /// </summary>
        /// <returns>true true is returned if the filter doesn't remove the update</returns>
        private bool FilterUpdatebySeverity(Update u)
        {
            try
            {
                // A package without reboot information is treated as "default", and default
                // updates always meet the reboot criterion below.
                string RebootType = (u.Package.Reboot == null) ? "default" : u.Package.Reboot.Type.ToString();

                // True only for updates from a local repository when the environment's
                // IgnoreLocalLicense setting equals "YES", ignoring case.
                bool bIgnoreLocalLicense = ((u.RepositoryType == RepositoryTypes.LOCAL) ||
                                          (u.RepositoryType == RepositoryTypes.LOCAL)) &&
                                         StringUtilities.Compare(
                                             EnvironmentManager.Instance.IgnoreLocalLicense,
                                             "YES", true);

                // Met when the local license is ignored or when the update reports no license
                // available; a local-repository update with LicenseAvailable false passes either
                // way.
                bool bLicenseCriteriaMet = (bIgnoreLocalLicense ||
                                          ((!bIgnoreLocalLicense) && (!u.LicenseAvailable)));

                bool bCriticalUpdate = StringUtilities.Compare(u.Package.Severity.Type.ToString(), SEVERITY1, true);
                bool bOptionalUpdate = StringUtilities.Compare(u.Package.Severity.Type.ToString(), SEVERITY3, true);
                bool bExtraUpdate = StringUtilities.Compare(u.Package.Severity.Type.ToString(), SEVERITY9, true);
                bool isSUPPORTCENTER = StringUtilities.Compare("SUPPORTCENTER", u.RepositoryType.ToString().Trim(),
                                                             true);
                // An update meets the reboot criterion when it has default reboot behaviour, or
                // when -includerebootpackages was given and its reboot type name is one of those
                // decoded into arrRebootType.
                bool bRebootCriteriaMet = StringUtilities.Compare(RebootType, "Default", true) ||
                                          (includerebootpackages && arrRebootType.Contains(RebootType));

                // Extra-severity updates skip the search mode checks: they are kept for LIST and
                // dropped for any other action.
                if (bExtraUpdate)
                {
                    return (notifyMethod == LIST) ? true : false;
                }


                // "C" keeps only critical updates and "R" drops optional ones. "A" matches no case
                // and adds no severity restriction.
                switch (searchMode)
                {
                    case CRITICAL:
                        if (!bCriticalUpdate)
                        {
                            tvsuLogger.Warning(
                                "Update is filter out since it it not a critical update, update id:" +
                                u.Id);
                            return false;
                        }
                        break;

                    case RECOMMENDED:
                        if (bOptionalUpdate)
                        {
                            tvsuLogger.Warning(
                                "Update is filter out since it it a optional update, update id:" +
                                u.Id);
                            return false;
                        }
                        break;
                }

                // Listing needs no license or reboot check, so any update that survived the
                // severity checks is kept.
                if (notifyMethod == LIST)
                {
                    return true;
                }

                // Download needs only the license criterion. Install needs both the license and
                // reboot criteria and logs a separate warning for each that fails.
                if (notifyMethod == DOWNLOAD)
                {
                    if (bLicenseCriteriaMet)
                    {
                        return true;
                    }

                    tvsuLogger.Warning(
                        "Update is filter out since it doesn't meet license criteria, update id:" +
                        u.Id);
                }
                else if (notifyMethod == INSTALL)
                {
                    if (bLicenseCriteriaMet && bRebootCriteriaMet)
                    {
                        return true;
                    }

                    if (!bLicenseCriteriaMet)
                    {
                        tvsuLogger.Warning(
                            "Update is filter out since it doesn't meet license criteria, update id:" +
                            u.Id);
                    }
                    if (!bRebootCriteriaMet)
                    {
                        tvsuLogger.Warning(
                            "Update is filter out since it doesn't meet reboot criteria, update id:" +
                            u.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so FilterUpdates' own handler logs the error again and passes
                // it on to StartCommandLineParameters.
                tvsuLogger.Severe
                    ("Error on filtering updates process", ex);

                throw ex;
            }
            // Reached when a DOWNLOAD or INSTALL check failed, or when notifyMethod is none of the
            // three actions; the update is dropped.
            return false;
        }

        /// <summary>
        /// update's UpdateStatus's filter method
        /// </summary>
        /// <returns>true true is returned if the filter doesn't remove the update</returns>
        private bool FilterUpdatebyStatus(Update u)
        {
            // LIST keeps only updates in PICK_LIST or INSTALL_SUCCESSFUL status. DOWNLOAD and
            // INSTALL drop NOT_SUPPORTED updates. Any other action keeps everything.
            switch (notifyMethod)
            {
                case LIST:
                    return
                        u.Status == UpdateStatus.PICK_LIST ||
                        u.Status == UpdateStatus.INSTALL_SUCCESSFUL
                        ? true
                        : false;
                case DOWNLOAD:
                case INSTALL:
                    return
                        u.Status == UpdateStatus.NOT_SUPPORTED ||
                        u.Status == UpdateStatus.NOT_SUPPORTED
                        ? false
                        : true;
            }
            return true;
        }

        /// <summary>
        /// updates,pass through methods in FilterUpdateFuncs.
        /// </summary>
        /// <returns>true true is returned if filter not failed on any FilterUpdateFuncs</returns>
        private void FilterUpdates()
        {
            // Builds the kept list, prunes it with RemoveUnneededUpdate, then replaces the static
            // updates array with the result of the install order processor.
            IList ulist = new ArrayList();
            try
            {

                bool passed;
                foreach (Update u in updates)
                {
                    passed = true;
                    for (int i = 0; i < FilterUpdateFuncs.Count; i++)
                    {
                        // Filters run in registration order and the loop stops at the first
                        // rejection, so later filters never see an update an earlier one removed.
                        passed &= ((FilterUpdate)FilterUpdateFuncs[i])(u);
                        if (passed == false)
                            break;
                    }
                    if (passed)
                    {
                        ulist.Add(u);
                    }
                }

                // Runs before the order processor so that already installed updates no pending
                // update needs are not passed on.
                RemoveUnneededUpdate(ref ulist);
                updates = new Tvsu.Coreq.OrderOfInstallProcessor().ProcessUpdates(ArrayListToUpdate((ArrayList)ulist));

            }
            catch (Exception ex)
            {
                tvsuLogger.Severe
                    ("Error on filtering updates process", ex);

                // Rethrown so StartCommandLineParameters' handlers decide how the run ends; the
                // updates array then keeps its unfiltered contents.
                throw ex;
            }
        }

        /// <summary>
        /// Keeps every update not yet installed, and keeps an installed one only when its Id
        /// appears among the co-requisites of a not-yet-installed update in the same list. For
        /// example, with A pending whose detector lists B as co-requisite, and B and C both
        /// INSTALL_SUCCESSFUL, the result is A and B. The first pass collects co-requisite Ids
        /// without duplicates; the second pass builds the new list and replaces the caller's list
        /// through ref.
        /// </summary>
        private void RemoveUnneededUpdate(ref IList updateList)
        {
            ArrayList finalUpdateList = new ArrayList();
            ArrayList coreqList = new ArrayList();

            for (int i = 0; i < updateList.Count; i++)
            {

                Update u = (Update)updateList[i];

                if (u.Status != UpdateStatus.INSTALL_SUCCESSFUL && u.Detector.CoreqUpdates != null)
                {
                    foreach (Update upd in u.Detector.CoreqUpdates)
                    {
                        if (!coreqList.Contains(upd.Id))
                        {
                            coreqList.Add(upd.Id);
                        }
                    }
                }
            }
            {
                for (int i = 0; i < updateList.Count; i++)
                {

                    Update u = (Update)updateList[i];

                    if (u.Status != UpdateStatus.INSTALL_SUCCESSFUL)
                    {
                        finalUpdateList.Add(u);
                    }
                    else
                    {
                        if (coreqList.Contains(u.Id))
                        {
                            finalUpdateList.Add(u);
                        }
                    }
                }
                updateList = finalUpdateList;
            }
        }
        /// <summary>
        /// Converts to a typed array, returning an empty array when given null, so callers can read
        /// Length without a null check.
        /// </summary>
        private Update[] ArrayListToUpdate(ArrayList alist)
        {
            if (alist != null)
            {
                return (Update[])alist.ToArray(typeof(Update));
            }
            else
            {
                ArrayList nullList = new ArrayList();
                return (Update[])nullList.ToArray(typeof(Update));
            }
        }

        #endregion

        #region Launch Balloon tip and Handle the balloon on-click event

        /// <summary>
        /// Timer callback used only in the forced reboot case. It re-shows the list balloon every
        /// interval until ShowUpdates stops the timer. It runs on a timer thread, not the UI
        /// thread.
        /// </summary>
        private void BalloonInstall(object source, ElapsedEventArgs e)
        {
            string balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
            string title = ResourceManager.ProductName;
            notifyIcon.ShowBalloon(title, balloonText, NotificationIcon.NotifyInfoFlags.Info, 10000);
        }

        #endregion

        #region Download Updates

        private void DownloadUpdates()
        {
            try
            {
                // The license prompt appears only when updates exist, the environment's
                // DisplayLicenseNotice is "yes" (case-insensitive), and -scheduler was not given.
                // Declining shuts down the SDK and exits the application.
                if (updates.Length > 0 &&
                    StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true)
                    && !showSchedulerLic)
                {
                    tvsuLogger.Info("Display pick list license notice? " +
                                  EnvironmentManager.Instance.DisplayLicenseNotice);

                    if (!ShowLicense(true))
                    {
                        if (sdk != null)
                        {
                            sdk.ShutDownApplication();
                        }
                        tvsuLogger.Close();
                        ExitApplication();
                    }
                }
                // Differs from DownloadAndInstallUpdates only in which InstallUpdates parameter
                // receives the list; the returned array replaces updates so later status checks
                // see the results.
                updates = sdk.InstallUpdates(null, updates, null);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the run continues with whatever updates
                // held before the call.
                tvsuLogger.Severe("Error on download updates process", ex);
            }
        }

        #endregion

        #region Download and Install Updates

        private void DownloadAndInstallUpdates()
        {
            try
            {
                if (updates.Length > 0 &&
                    StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true)
                    && !showSchedulerLic)
                {
                    tvsuLogger.Info("Display pick list license notice? " +
                                  EnvironmentManager.Instance.DisplayLicenseNotice);

                    if (!ShowLicense(true))
                    {
                        if (sdk != null)
                        {
                            sdk.ShutDownApplication();
                        }
                        tvsuLogger.Close();
                        ExitApplication();
                    }
                }
                // The returned array replaces updates; StartCommandLineParameters then reads each
                // update's Status to decide on reboots.
                updates = sdk.InstallUpdates(updates, null, null);
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on download updates process", ex);
            }
        }

        #endregion

        #region Validate Input Arguments

        private bool ValidateArguments(string[] args)
        {
            tvsuLogger.Info("Validating arguments: " + args);

            // Fewer than four arguments cannot hold both "-search X" and "-action Y", so
            // validation fails at once.
            if (args == null || args.Length < 4)
            {
                return false;
            }

            for (int index = 0; index < args.Length; index++)
            {
                // A switch that takes a value is recognised only when another argument follows it;
                // a trailing "-search" falls through to the final else and fails validation. After
                // a value is consumed, index++ makes the loop skip it.
                if (StringUtilities.Compare(args[index].Trim(), SEARCH, true) && index < (args.Length - 1))
                {
                    if (StringUtilities.Compare(args[index + 1].Trim(), CRITICAL, true)
                        || StringUtilities.Compare(args[index + 1].Trim(), RECOMMENDED, true)
                        || StringUtilities.Compare(args[index + 1].Trim(), ALL, true))
                    {
                        searchMode = args[index + 1].Trim();
                        index++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(args[index].Trim(), ACTION, true) && index < (args.Length - 1))
                {
                    if (StringUtilities.Compare(args[index + 1].Trim(), LIST, true)
                        || StringUtilities.Compare(args[index + 1].Trim(), DOWNLOAD, true)
                        || StringUtilities.Compare(args[index + 1].Trim(), INSTALL, true))
                    {
                        notifyMethod = args[index + 1].Trim();
                        index++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(args[index].Trim(), REPOSITORY, true) && index < (args.Length - 1))
                {
                    // Taken as given, without trimming, so a path with surrounding spaces keeps
                    // them.
                    repositoryLocation = args[index + 1];
                    index++;
                }
                else if (StringUtilities.Compare(args[index].Trim(), NOICON, true))
                {
                    noicon = true;
                }
                else if (StringUtilities.Compare(INCLUDEREBOOTPACKAGES, args[index].Trim(), true) &&
                         index < (args.Length - 1))
                {
                    // The value must contain at least one of the digits 1, 3 or 4; otherwise
                    // validation fails.
                    if ((args[index + 1].IndexOf("1") >= 0) || (args[index + 1].IndexOf("3") >= 0) || (args[index + 1].IndexOf("4") >= 0))
                    {
                        includerebootpackages = true;
                        rebootType = args[index + 1];
                        {
                            arrRebootType.Clear();

                            // GetHashCode of an enum member yields its underlying integer, so each
                            // RebootType member whose numeric text occurs in the argument has its
                            // name added. For example, "3" adds only the members whose number's
                            // text occurs in "3".
                            if (rebootType.IndexOf(RebootType.RebootForced.GetHashCode().ToString()) >= 0)
                                arrRebootType.Add(RebootType.RebootForced.ToString());

                            if (rebootType.IndexOf(RebootType.RebootRequired.GetHashCode().ToString()) >= 0)
                                arrRebootType.Add(RebootType.RebootRequired.ToString());

                            if (rebootType.IndexOf(RebootType.Shutdown.GetHashCode().ToString()) >= 0)
                                arrRebootType.Add(RebootType.Shutdown.ToString());
                        }

                        index++;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (StringUtilities.Compare(NOREBOOT, args[index].Trim(), true))
                {
                    noreboot = true;
                }
                else if (StringUtilities.Compare(args[index].Trim(), SCHEDULER, true))
                {
                    showSchedulerLic = true;
                }
                else if (StringUtilities.Compare(args[index].Trim(), NOUNCSERVER, true))
                {
                }
                else
                {
                    // Any unrecognised argument makes the whole command line invalid.
                    return false;
                }

            }

            // -noreboot is kept only when reboot packages were also included.
            this.noreboot = this.noreboot && this.includerebootpackages;

            if (repositoryLocation != null)
            {
                EnvironmentManager.Instance.RepositorySwitch = true;
                EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { repositoryLocation };
            }

            // Uppercased with a fixed en-US culture so that input like "list" or "c" matches the
            // uppercase constants no matter which culture is current.
            notifyMethod = notifyMethod.ToUpper(new CultureInfo("en-US", false));
            searchMode = searchMode.ToUpper(new CultureInfo("en-US", false));
            
            tvsuLogger.Info("The command is: /CM -search" + searchMode + ACTION + notifyMethod);

            return true;
        }
        #endregion

        #region Launch Balloon

        /// <summary>
        /// Chooses the balloon text for the action, builds the tray icon and menu, shows the
        /// balloon and blocks in Application.Run until ShowUpdates or an exit handler ends the
        /// message loop.
        /// </summary>
        private void LaunchBalloon()
        {
            string balloonText = "";
            string title = ResourceManager.ProductName;
            double wait_time;
            switch (notifyMethod)
            {

                case LIST:
                    balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
                    break;
                case DOWNLOAD:
                    balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_DOWNLOAD"];
                    break;
                case INSTALL:
                    // For a forced reboot it shows the list text and also starts a repeating
                    // timer. The interval is NotifyInterval seconds times 1000, used only when it
                    // lies between 60000 and 86400000 ms (one minute to one day). For example,
                    // "120" gives 120000 ms, while "30" gives 30000, which is out of range, so
                    // 300000 (five minutes) is used. A value that cannot be converted also leaves
                    // 300000.
                    if (rebootForced)
                    {
                        balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
                        wait_time = 300000;
                        try
                        {
                            wait_time = Convert.ToDouble(EnvironmentManager.Instance.NotifyInterval) * 1000;
                            if (wait_time < 60000 || wait_time > 86400000)
                                wait_time = 300000;
                        }
                        catch (Exception)
                        {
                            tvsuLogger.Info("The value of NotifyInterval is invalid, and use the default value 300s ");
                        }
                        aTimer = new Timer(wait_time);
                        aTimer.Elapsed += new ElapsedEventHandler(BalloonInstall);
                        aTimer.AutoReset = true;
                        aTimer.Enabled = true;
                    }
                    else if (rebootReqAfter && !noreboot)
                    {
                        balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_REBOOT"];
                    }
                    else
                    {
                        balloonText = NlsResources.Instance.TranslatedStrings["CMD_LINE_INSTALL"];
                    }
                    break;
            }

            if (sdk != null)
            {
                // The SDK is shut down before waiting, except in the forced reboot case where
                // DownloadAndInstallUpdates still needs it after the loop ends.
                if ((notifyMethod != INSTALL || !rebootForced))
                    sdk.ShutDownApplication();
            }

            InitializeComponents();
            notifyIcon.ShowBalloon(title, balloonText, NotificationIcon.NotifyInfoFlags.Info, 10000);
            // Runs a message loop on the calling thread, so StartCommandLineParameters does not
            // continue until System.Windows.Forms.Application.ExitThread is called.
            System.Windows.Forms.Application.Run();
        }

        #endregion

        #region Initialize the ContextMenu and Handle the context_clicked event

        /// <summary>
        /// Tray icon with Launch and Exit menu items. Launch, a left click and a balloon click all
        /// lead to ShowUpdates, while Exit removes the Run registry value and exits.
        /// </summary>
        private void InitializeComponents()
        {

            contextMenu = new ContextMenu();
            menuItemExit = new MenuItem();
            menuItemLaunch = new MenuItem();


            contextMenu.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] { this.menuItemExit, this.menuItemLaunch });

            // Initialize menuItemExit
            menuItemExit.Index = 1;
            // menuItemExit gets Index 1 and menuItemLaunch Index 0, so Launch is listed first
            // although it was added second.
            menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
            menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);

            // Initialize menuItemLaunch
            menuItemLaunch.Index = 0;
            menuItemLaunch.Text = NlsResources.Instance.TranslatedStrings["TRAY_ICON_LAUNCH"];
            menuItemLaunch.Click += new System.EventHandler(this.menuItemLaunch_Click);


            notifyIcon = new NotificationIcon();

            // set up the notification icon
            notifyIcon.Text = ResourceManager.ProductName;
            notifyIcon.Icon = Res_TrayIcon.trayIcon;
            notifyIcon.Visible = true;
            notifyIcon.ContextMenu = contextMenu;
            notifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click);
            notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIcon_DoubleClick);
            notifyIcon.BalloonClick += new System.EventHandler(this.NotifyIcon_BalloonClick);
        }

        /// <summary>
        /// Variant of InitializeComponents with only an Exit item; clicking the icon or the balloon
        /// exits the application instead of showing updates.
        /// </summary>
        private void InitializeComponents2()
        {

            contextMenu = new ContextMenu();
            menuItemExit = new MenuItem();

            contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.menuItemExit });

            // Initialize menuItemExit
            menuItemExit.Index = 0;
            menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
            menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);

            notifyIcon = new NotificationIcon();

            // set up the notification icon
            notifyIcon.Text = ResourceManager.ProductName;
            notifyIcon.Icon = Res_TrayIcon.trayIcon;
            notifyIcon.Visible = true;
            notifyIcon.ContextMenu = contextMenu;
            notifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click2);
            notifyIcon.DoubleClick += new System.EventHandler(this.NotifyIcon_DoubleClick2);
            notifyIcon.BalloonClick += new System.EventHandler(this.NotifyIcon_BalloonClick2);
        }

        #endregion

        #region GUI methods

        /// <summary>
        /// Handler behind the tray icon. In the forced reboot case a QUESTION dialog result of None
        /// stops the timer, removes the icon and ends the message loop so installation proceeds;
        /// any other result leaves the loop and balloon running.
        /// </summary>
        private void ShowUpdates()
        {
            if (rebootForced)
            {
                string message = NlsResources.Instance.TranslatedStrings["REBOOT_BEFORE_INSTALL_MESSAGE"];
                string strTitle = ResourceManager.ProductName;
                string strDetails =
                    NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];
                if (Dialogs.Messages.ShowStaticMessage(message, strTitle,
                                                     Dialogs.Messages.MessageType.QUESTION,
                                                     false) == DialogResult.None)
                {
                    aTimer.Enabled = false;
                    aTimer.Close();
                    notifyIcon.Dispose();
                    System.Windows.Forms.Application.ExitThread();
                }
                return;
            }
            // For a reboot after install, None sets rebootNow and any other result clears
            // rebootReqAfter; the loop ends either way, and StartCommandLineParameters reboots
            // when rebootNow is set.
            if (rebootReqAfter && !noreboot)
            {
                string message = NlsResources.Instance.TranslatedStrings["REBOOT_AFTER_INSTALL_MESSAGE"];
                string strTitle = ResourceManager.ProductName;
                string strDetails =
                    NlsResources.Instance.TranslatedStrings["REBOOT_NOTIFICATION_TEXT"];
                if (Dialogs.Messages.ShowStaticMessage(message, strTitle,
                                                     Dialogs.Messages.MessageType.QUESTION,
                                                     false) == DialogResult.None)
                {
                    rebootNow = true;
                }
                else
                {
                    rebootReqAfter = false;
                }
                notifyIcon.Dispose();
                System.Windows.Forms.Application.ExitThread();
                return;
            }

            notifyIcon.Dispose();

            // For LIST, declining the license exits before the GUI thread is started.
            if (notifyMethod == LIST)
            {
                tvsuLogger.Info("Display pick list license notice? " + EnvironmentManager.Instance.DisplayLicenseNotice);

                if (StringUtilities.Compare(EnvironmentManager.Instance.DisplayLicenseNotice, "yes", true)
                    && !ShowLicense(true))
                {
                    tvsuLogger.Close();
                    ExitApplication();
                }
            }
            //show normal window
            ConnectionSettings.ShowDialog = true;
            // The GUI runs on its own STA thread because Windows Forms needs one, and ExitThread
            // then ends the tray message loop on this thread.
            Thread t = new Thread(new ThreadStart(this.StartGUI));
            t.TrySetApartmentState(ApartmentState.STA);
            t.Name = "Command line start GUI";
            t.Start();
            // Set so the normal GUI keeps the UNC server that command line mode would otherwise
            // stop.
            Startup.BKillUNCServer = false; //Set to false for normal GUI handling
            System.Windows.Forms.Application.ExitThread();
        }

        private void StartGUI()
        {
            // Waits a second before starting the service and the GUI, giving the tray loop time to
            // exit first.
            Thread.Sleep(1000);


            Tools.StartService();

            switch (notifyMethod)
            {
                case LIST:
                    GUIManager.StartPickListGUI(updates);
                    break;
                case DOWNLOAD:
                    GUIManager.StartDeferredGUI();
                    break;
                case INSTALL:
                    // Carries -noreboot into the results GUI, which shows the install results in
                    // updates.
                    GUIManager.noReboot = noreboot;
                    GUIManager.StartResultsGUI(updates);
                    break;
            }
        }

        /// <summary>
        /// Shows the pick list or schedule license notice. It returns false only when declined; "do
        /// not show again" stores "NO" in the matching environment setting so later runs skip the
        /// prompt.
        /// </summary>
        private bool ShowLicense(bool picklist)
        {
            Dialogs.LicenseNotice.Choice choice = Dialogs.LicenseNotice.Choice.ACCEPT;
            if (picklist)
            {
                choice =
                    Dialogs.LicenseNotice.ShowLicenseNotice(Dialogs.LicenseNotice.LicenseType.PicklistLicense);
            }
            else
            {
                choice =
                    Dialogs.LicenseNotice.ShowLicenseNotice(Dialogs.LicenseNotice.LicenseType.ScheduleLicense);
            }

            switch (choice)
            {
                case Dialogs.LicenseNotice.Choice.DECLINE:
                    tvsuLogger.Info("The license was declined");
                    return false;
                case Dialogs.LicenseNotice.Choice.DONOTSHOW:
                    tvsuLogger.Info("The license was acepted and will not show again");
                    if (picklist)
                        EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
                    else
                        EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
                    break;
                case Dialogs.LicenseNotice.Choice.ACCEPT:
                    tvsuLogger.Info("The license was acepted");
                    break;
            }

            return true;
        }

        #endregion

        #region Set userdefined FilterMethods
        /// <summary>
        /// Appends a filter that runs after the built-in ones on the next FilterUpdates call.
        /// </summary>
        public void SetFilterMethods(FilterUpdate fuMethod)
        {
            FilterUpdateFuncs.Add(fuMethod);
        }
        #endregion

        #region Start Command Line Parameters

        /// <summary>
        /// This method start command line parameter process
        /// </summary>
        public void StartCommandLineParameters(string[] arguments)
        {
            try
            {
                // Order matters: arguments are parsed first because searching, filtering and every
                // action read the fields parsing sets. On invalid arguments the run returns at
                // once, and the finally block still stops the service.
                bDeleteSession = true;

                GUIManager.InitializeGUI();
                if (!ValidateArguments(arguments))
                {
                    return;
                }
                // Disables the connection settings dialog for the unattended search; ShowUpdates
                // turns it back on before opening the GUI.
                ConnectionSettings.ShowDialog = false;

                SearchForUpdates();
                FilterUpdates();

                if (updates.Length == 0)
                {
                    tvsuLogger.Info("Packages not found before filter, and balloon been suppressed");
                }
                //add for Tvsu4Metro 
                Tools.RecordCriticalUpdateForMetro(updates);

                switch (notifyMethod)
                {
                    case LIST:
                        if (updates.Length > 0)
                            bDeleteSession = false;
                        break;
                    case DOWNLOAD:
                        DownloadUpdates();
                        break;
                    case INSTALL:
                        if (!noicon)
                        {
                            // Check if system needs rebooting 
                            foreach (Update up in updates)
                            {
                                if (up.Package.Reboot != null)
                                {
                                    if (up.Package.Reboot.Type == RebootType.RebootForced ||
                                          up.Package.Reboot.Type == RebootType.Shutdown)
                                    {
                                        rebootForced = true;
                                        break;
                                    }
                                }
                            }
                            // Write registry and launch thread to show install dialog
                            // and wait until close if needed
                            if (rebootForced)
                            {
                                bool writeRun = false;
                                if (this.showSchedulerLic)
                                {
                                    // Rebuilds the current command line with the /CM switch,
                                    // quoting any argument that contains a space. For example, the
                                    // arguments -repository and "a b" become -repository "a b".
                                    // The line is written to the machine Run key so the same
                                    // command runs again after an external reboot.
                                    string regRun = "\"" + EnvironmentManager.InstallDirectory +
                                                      "Tvsu.exe\" /CM";
                                    foreach (string arg in arguments)
                                    {
                                        regRun += " ";
                                        regRun += (arg != null && arg.IndexOf(' ') >= 0) ? "\"" + arg + "\"" : arg;
                                    }

                                    writeRun =
                                        RegistryUtilities.WriteRegistryValue(
                                            RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                                            "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                                            "TVSUAfterExternalReboot", regRun);
                                    if (!writeRun)
                                    {
                                        tvsuLogger.Info("Write Registry Run value TVSUAfterExternalReboot failed.");
                                    }
                                }
                                LaunchBalloon();
                                // The Run value is removed once the user confirmed and the loop
                                // ended, so a reboot does not start it again.
                                if (writeRun)
                                {
                                    DeleteRegRun();
                                }
                            }
                        }
                        DownloadAndInstallUpdates();

                        // Check if reboot required after updates been installed
                        rebootForced = false;
                        // Check if system needs rebooting 
                        foreach (Update up in updates)
                        {
                            if (up.Package.Reboot != null)
                            {
                                if (up.Package.Reboot.Type == RebootType.RebootForced ||
                                     up.Package.Reboot.Type == RebootType.Shutdown)
                                {
                                    if (up.Status == UpdateStatus.INSTALL_FAILED)
                                    {
                                        rebootForced = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // A reboot is wanted afterwards when at least one reboot-required update
                        // installed successfully.
                        foreach (Update up in updates)
                        {
                            if (up.Package.Reboot != null)
                            {
                                if (up.Package.Reboot.Type == RebootType.RebootRequired &&
                                     up.Status == UpdateStatus.INSTALL_SUCCESSFUL)
                                {
                                    rebootReqAfter = true;
                                    break;
                                }
                            }
                        }

                        // Launch thread to wait until the progress been closed
                        if (!noicon)
                        {
                            // Asks the user about rebooting only when a reboot is needed,
                            // -noreboot is not in effect and no forced-reboot install failed. The
                            // answer in ShowUpdates decides whether RebootSystem runs.
                            if (rebootReqAfter && !noreboot && !rebootForced)
                            {
                                LaunchBalloon();
                            }
                            if (rebootNow)
                            {
                                RebootSystem();
                            }
                        }
                        break;
                }

                tvsuLogger.Info("Notify method:" + notifyMethod);

                if (updates.Length > 0)
                {
                    if (notifyMethod == INSTALL)
                    {
                        // For INSTALL, no balloon is shown when the icon is suppressed, a
                        // forced-reboot install failed, or the system is about to reboot; the
                        // early return still passes through finally.
                        if (noicon || rebootForced || rebootNow)
                        {
                            if (sdk != null)
                            {
                                sdk.ShutDownApplication();
                            }
                            tvsuLogger.Info("Packages found, and balloon been suppressed");
                            return;
                        }
                    }
                    // For LIST and DOWNLOAD, and INSTALL otherwise, this shows the result balloon
                    // and blocks until the user acts on it.
                    LaunchBalloon();
                    tvsuLogger.Info("Packages found, and balloon been displayed");
                }
                else
                {
                    tvsuLogger.Info("Packages not found, and balloon been suppressed");
                }
            }
            catch (RestartNeededException)
            {
                // Restarts the application after shutting down the SDK.
                if (sdk != null) sdk.ShutDownApplication();
                SuSdk.RestartApplication();
            }
            catch (HelpCenterServiceDisableException)
            {
                // With the help center service disabled, the run shuts down and exits the
                // application.
                if (sdk != null)
                {
                    sdk.ShutDownApplication();
                }
                tvsuLogger.Close();
                ExitApplication();
            }
            catch (AnotherInstanceRunningException)
            {
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Error on command line parameters", ex);
            }
            finally
            {
                Tools.StopService();
                // With -noicon there was no dialog to ask, so a successful reboot-required install
                // reboots here unless -noreboot is in effect. The log message in the else branch
                // is written in every other case, including failed runs.
                if (!noreboot && rebootReqAfter && noicon && INSTALL == notifyMethod)
                {
                    RebootSystem();
                }
                else
                {
                    tvsuLogger.Info("Installation succeeded, and reboot been suppressed");
                }
            }
        }

        #endregion

        #region Reboot System

        /// <summary>
        /// Requests the restart first, then closes the log and exits the application.
        /// </summary>
        private void RebootSystem()
        {
            ExitWindows.RestartSystem();
            tvsuLogger.Close();
            ExitApplication();
        }

        #endregion

        #region Context Menu and Icon methods

        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            // The static flag drops clicks that arrive while ShowUpdates is still running from an
            // earlier click.
            if (!iconClicked)
            {
                iconClicked = true;
                ShowUpdates();
                iconClicked = false;
            }
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
        }

        private void NotifyIcon_BalloonClick(object sender, EventArgs e)
        {
            NotifyIcon_Click(sender, e);
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // Removes the after-reboot Run value first, so exiting from the menu also cancels the
            // rerun after reboot.
            DeleteRegRun();
            tvsuLogger.Close();
            ExitApplication();
        }

        private void menuItemLaunch_Click(object sender, EventArgs e)
        {
            NotifyIcon_Click(sender, e);
        }

        private void NotifyIcon_Click2(object sender, EventArgs e)
        {
            tvsuLogger.Close();
            ExitApplication();
        }

        private void NotifyIcon_DoubleClick2(object sender, EventArgs e)
        {
        }

        private void NotifyIcon_BalloonClick2(object sender, EventArgs e)
        {
            ExitApplication();
        }

        private void menuItemExit_Click2(object sender, EventArgs e)
        {
            tvsuLogger.Close();
            ExitApplication();
        }

        #endregion

        #region Exit Application
        /// <summary>
        /// Native helper from tvsutil.dll that ends a process by name; ExitApplication uses it.
        /// </summary>
        [DllImport("tvsutil.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int KillProcess(string process);

        /// <summary>
        /// Removes the TVSUAfterExternalReboot value from the machine Run key and only logs when
        /// that fails.
        /// </summary>
        private void DeleteRegRun()
        {
            bool deleteOK = false;
            deleteOK =
                RegistryUtilities.DeleteRegName(
                    RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                    "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                    "TVSUAfterExternalReboot");
            if (!deleteOK)
            {
                tvsuLogger.Info("Delete Registry Run value TVSUAfterExternalReboot failed.");
            }
        }

        /// <summary>
        /// Ends UNCServer.exe before asking the environment to exit, so the server does not outlive
        /// the application.
        /// </summary>
        private void ExitApplication()
        {
            //Use killprocess to shutdown UNCServer.exe
            KillProcess("UNCServer.exe");

            Tools.SUExitEnvironment();
        }
        #endregion

        #region Main
        /// <summary>
        /// Ignores the arguments passed in and supplies its own -search A -action list -scheduler.
        /// It loads two updates from XML descriptor files and passes them through the install order
        /// processor, then runs the full command line flow, followed by another validation and
        /// balloon.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            #region test filter
            args = new string[6];
            args[0] = SEARCH;
            args[1] = ALL;
            args[2] = ACTION;
            args[3] = "list";
            args[4] = SCHEDULER;

            {
                CommandLineParameters obj = new CommandLineParameters();

                Update[] updates = new Update[2];

                updates[0] = new Tvsu.Beans.Update(@"D:\NetworkRepository\NetWorkRepository\avlns01us17\avlns01us17_2_.xml");
                updates[1] = new Tvsu.Beans.Update(@"D:\NetworkRepository\NetWorkRepository\pas\pas.xml");
                
                new Tvsu.Coreq.OrderOfInstallProcessor().ProcessUpdates(updates);
                obj.StartCommandLineParameters(args);
                obj.ValidateArguments(args);
                obj.LaunchBalloon();
            }
            #endregion
            return 0;
        }
        #endregion
    }
}
