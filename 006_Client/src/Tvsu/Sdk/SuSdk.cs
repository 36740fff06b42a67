/*
 * Gives a front end one singleton entry point to the update engine: listing applicable updates,
 * installing them now or deferred, fetching readme and license files, reading system properties
 * and managing update status in the database. The first access to Instance runs StartApplication,
 * which connects the network share, checks the disable flag and loads the logger settings and
 * database. Each long operation creates a Task, stores it in the shared task field and reads its
 * Response after StartExecution, so progress, cancel and pause calls act on the most recently
 * started task. Install calls also maintain the critical-pending and installed counters in
 * EnvironmentManager, and ShutDownApplication clears the singleton so the next Instance access
 * starts the application again.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Diagnostics;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

using Telrevex.Helpcenter ;
using Telrevex.Util;
using Telrevex.UNC_Authenticator;
using Telrevex.FileDownloader;

using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Engine.Task;
using Tvsu.Environment;
using Tvsu.Egather;
using Tvsu.Util;
using Tvsu.Sdk.Event;
using Telrevex.XmlPackageProcessor;

using log=Tvsu.Util.Log.TvsuLogger;
using Env=Tvsu.Environment.EnvironmentManager;    
using Nls=Tvsu.Nls.NlsResources;



namespace Tvsu.Sdk
{
    public class SuSdk
    {
        /// <summary>
        /// Registry subkey under HKEY_LOCAL_MACHINE that Read opens; every value name is uppercased
        /// before lookup.
        /// </summary>
        private const string REGISTRY_SUBKEY = "SOFTWARE\\Evritra\\MND\\TVSUAPPLICATION\\";
        /// <summary>
        /// Value name passed to Read by Unc_Connect to get the stored network path for comparison
        /// with the configured share folder.
        /// </summary>
        private const string UNC = "NetPath";

        private Tvsu.Util.Log.TvsuLogger tvsuLogger;
        private DataBase db;
        private EnvironmentManager env;
        private UNCAuthenticator unc;
        /// <summary>
        /// Single slot shared by every operation; starting a new operation replaces the previous
        /// task, so IsTaskRunning, CancelCurrentTask, PauseCurrentTask and getCurrentTaskProgress
        /// only ever see the latest one.
        /// </summary>
        private Tvsu.Engine.Task.Task task;
        /// <summary>
        /// Set to true by CheckRebootStatus when any requested update has status
        /// INSTALL_AFTER_REBOOT; SetLastNumberOfUpdatesInstalled then adds to the installed count
        /// instead of replacing it.
        /// </summary>
        private bool isInstallAfterReboot;
        private string appName = "TVSUAPPLICATION";

        /// <summary>
        /// Lazily created by Instance and set back to null in ShutDownApplication's finally block.
        /// </summary>
        private static SuSdk instance = null;
        /// <summary>
        /// Copied into env.InvokeStyle during StartApplication, so it must be set before the first
        /// access to Instance to have any effect.
        /// </summary>
        private static string startMode = "";

        /// <summary>
        /// Native export in tvsutil.dll that takes a process name as a Unicode string; used only
        /// when the application finds itself disabled at startup.
        /// </summary>
        [DllImport("tvsutil.dll", EntryPoint = "KillProcess", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int KillProcess(string process);

        private SuSdk() { }
       
        public static string StartMode
        {
            get { return startMode; }
            set { startMode = value; }
        }



        /// <summary>
        /// Describes the state of the EnvironmentManager.Disable key
        /// Disable values: YES / NOT_SET / ""	
        /// </summary>
        /// <returns>true the key state is = NOT_SET or "" | false the key state = YES</returns>
        public bool IsApplicationEnabled()
        {
            // The "YES" comparison is case-insensitive, so "yes" or "Yes" also disable the
            // application; a null value compares unequal and counts as enabled.
            string s = null;
            try
            {
                s = env.Disable;
                if (string.Compare(s, "YES", true) == 0)
                {
                    return false;
                }
            }
            catch (NullReferenceException e)
            {
                Console.WriteLine(e.Message.ToString());
            }
            return true;
        }

        public static SuSdk Instance
        {
            get
            {
                // Construction and StartApplication run together, so the first caller pays for the
                // share connection, the disabled check and the database load.
                if (instance == null)
                {
                    instance = new SuSdk();
                    instance.StartApplication();
                }
                return instance;
            }
        }

        private void StartApplication()
        {
            // Logger and EnvironmentManager are fetched first because Unc_Connect,
            // IsApplicationEnabled and ShutDownApplication all use them.
            tvsuLogger = log.Instance;
            env = Env.Instance;
            try
            {
                tvsuLogger.Severe("Application runs with the framework: " + System.Environment.Version.ToString());
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Unable to detect the version", ex);
            }

            // First Connect
            Unc_Connect();

            // Check application's Status
            if (!IsApplicationEnabled())
            {
                // Shut down before exiting: unmounts the share, removes the session folder and
                // closes the database and environment, then the process ends through
                // Tools.SUExitEnvironment.
                ShutDownApplication();
                tvsuLogger.Warning("The application is disabled, then we must finish right here.");
                // and here we exit the enviroment
                tvsuLogger.Close();
                KillProcess("UNCServer.exe");
                Tools.SUExitEnvironment();

            }

            // Logger name and level are applied only after the enabled check, so messages written
            // earlier use the logger's prior settings.
            env.InvokeStyle = StartMode;
            log.LogName = env.LoggerFileName;
            log.LogLevel = env.LoggerLevel;
			
            // Database is opened last; ShutDownApplication checks db for null because a disabled
            // start shuts down before this line runs.
            db = DataBase.Instance;

            // obtain the current language into the update class to be showed.	
            Update.Language = Tvsu.Nls.NlsResources.Instance.ActiveLanguage;
            tvsuLogger.Info("Starting the Application");
        }


        /// <summary>
        /// Always returns an array, never null: a null list yields an empty Update array, so
        /// callers can use Length directly.
        /// </summary>
        private Update[] ArrayListToUpdate(ArrayList alist)
        {
            if (alist != null)
                return (Update[])alist.ToArray(typeof(Update));
            else
                return (Update[])new ArrayList().ToArray(typeof(Update));
        }

        /// <summary>
        /// Each step is guarded so a failure in the share shutdown still lets the database and
        /// environment close, and the finally block always clears the singleton.
        /// </summary>
        public void ShutDownApplication()
        { 
            try
            {
                try
                {
                    unc = new UNCAuthenticator(appName, env.NetworkShareFolder);
                    unc.Shutdown();
                    // Session folder under the common application data directory; it is deleted
                    // recursively with everything in it.
                    string sTvsuSession = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "TvsuSession");
                    if (Directory.Exists(sTvsuSession))
                    {
                        Directory.Delete(sTvsuSession, true);
                    }
                }
                catch (Exception ex)
                {
                    tvsuLogger.Severe("Has happened an exception while the UNCAuthenticator.Shutdown() was executed" + ex.Message);
                    // there is nothing to do
                }
                // it needs to shut down the DataBase by the gui or if there is a problem with the application.
                if (db != null)
                {
                    db.ShutDownDataBase();
                }
                env.closeEM();
                tvsuLogger.Info("Shut Down the Application");
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Error shutting down the application", e);

            } 
            finally
            {
                // Clearing the singleton means the next Instance access builds a new SuSdk and
                // reruns StartApplication.
                instance = null;
            }


        }


        /// <summary>
        /// Runs ApplicableUpdatesTask with the folder-search and error-message callbacks, filters
        /// out updates whose downloaded files are missing or fail CRC and any duplicate IDs, then
        /// refreshes the critical-pending count.
        /// </summary>
        public Update[] GetApplicableUpdates(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spd, showErrMsgDelegate sed)
        {
            tvsuLogger.Info("Get Applicable Updates");
            task = new ApplicableUpdatesTask();
            task.spDelegate = spd;
            task.seDelegate = sed;
            task.StartExecution();
            tvsuLogger.Info("Return Applicable Updates");
            // Response is read as soon as StartExecution returns and is cast to ArrayList; a null
            // response becomes an empty array through ArrayListToUpdate.
            ArrayList arrayResp = RemoveDownloadFailedUpdates((ArrayList)task.Response);
            Update[] upd = ArrayListToUpdate(arrayResp);
            SetNumberOfCriticalPending(upd);
            return upd;
        }

        /// <summary>
        /// Removes the updates from the list where the local files don't exist.
        /// </summary>
        /// <param name="list">List of updates where it existed corrupted files.</param>
        /// <returns>The updated list.</returns>
        private ArrayList RemoveDownloadFailedUpdates(ArrayList list)
        {
            // A null list skips filtering and is passed on to RemoveDuplicateIDs, which also
            // returns null for null.
            if (list != null)
            {
                // for each update
                for (int i = 0; i < list.Count; i++)
                {
                    // get the  update
                    Update upd = (Update)list[i];

                    // if the files don't exist, remove it
                    if (upd != null)
                    {
                        // One bad external file is enough to drop the whole update; the inner loop
                        // then breaks because the index already points to the next update.
                        foreach (FileToDownloadBean localFile in upd.GetExternalFiles())
                        {
                            // check if the file exists and that the CRC is correct
                            if (!File.Exists(localFile.LocalPath) || !StringUtil.CheckFileCRC(localFile.LocalPath, localFile.CRC))
                            {
                                // remove the update
                                list.RemoveAt(i);
                                // Stepping back after RemoveAt keeps the next element from being
                                // skipped: with [A,B,C] and B failing at i=1, i becomes 0, the
                                // loop moves it to 1, and that is now C.
                                i--;
                                tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Warning, String.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", upd.Title, upd.LocalPath));
                                // stop this iteration
                                break;
                            }
                        }
                    }
                }
            }
            return RemoveDuplicateIDs(list);
        }


        /// <summary>
        /// Removes the duplicated IDs from the visualization list, keeping the first occurrence.
        /// </summary>
        /// <param name="arr">The array with the updates.</param>
        /// <returns>The updated array with the unique Ids.</returns>
        private ArrayList RemoveDuplicateIDs(ArrayList arr)
        {
            // Compares every pair with a nested loop; IDs match case-insensitively through
            // ToLower, and the later entry is removed. For IDs ["x1","X1","y"], "X1" at index 1 is
            // dropped and the result is ["x1","y"].
            if (arr != null)
            {
                for (int i = 0; i < arr.Count; i++)
                {
                    Update u1 = (Update)arr[i];
                    for (int iCompare = i + 1; iCompare < arr.Count; iCompare++)
                    {
                        Update u2 = (Update)arr[iCompare];

                        // Null entries are never compared or removed, so they survive into the
                        // result.
                        if ((u1 != null) && (u2 != null))
                        {
                            if (u1.Id.ToLower() == u2.Id.ToLower())
                            {
                                arr.RemoveAt(iCompare);
                                // Step back after RemoveAt so the element that shifted into
                                // iCompare is still compared.
                                iCompare--;
                            }
                        }
                    }
                }
            }

            return arr;
        }

        /// <summary>
        /// Installs updatesInstall now and passes updatesDefer to the task as deferred; the reboot
        /// check must run first so the installed counter is accumulated or replaced correctly.
        /// </summary>
        public Update[] InstallUpdates(Update[] updatesInstall, Update[] updatesDefer, downloadingDelegate downDelegate)
        {
            tvsuLogger.Info("Install Updates");

            // checks if there is an update that will be install only after reboot
            CheckRebootStatus(updatesInstall);

            // The second constructor argument is true for both immediate and deferred installs;
            // InstallDeferred is what tells the two paths apart.
            task = new InstallUpdatesTask(downDelegate, true);
            ((InstallUpdatesTask)task).InstallDeferred = false;
            task.Deferred = updatesDefer;
            task.Request = updatesInstall;
            task.StartExecution();
            

            tvsuLogger.Info("Return install Updates");
            Update[] updResp = ArrayListToUpdate((ArrayList)task.Response);

            // Counters are updated only when something was requested; an empty or null request
            // leaves the stored counts unchanged.
            if (updatesInstall != null && updatesInstall.Length > 0)
            {
                SetLastNumberOfUpdatesInstalled(updResp);
            }

            // evaluate need of reboot
            if (ExitWindows.BNeedReboot)
            {
                ExitWindows.RestartSystem();
            }
            return updResp;
        }

        /// <summary>
        /// Deferred path: no download callback and no separate deferred list are given, and the
        /// counters are updated whatever the request length.
        /// </summary>
        public Update[] InstallDeferredUpdates(Update[] updatesInstall)
        {
            tvsuLogger.Info("Install Deferred Updates");

            // checks if there is an update that will be install only after reboot
            CheckRebootStatus(updatesInstall);

            task = new InstallUpdatesTask(null, true);
            ((InstallUpdatesTask)task).InstallDeferred = true;
            task.Request = updatesInstall;
            task.StartExecution();
            
            tvsuLogger.Info("Return Install Deferred Updates");
            Update[] updResp = ArrayListToUpdate((ArrayList)task.Response);
            SetLastNumberOfUpdatesInstalled(updResp);

            // evaluate need of reboot
            if (ExitWindows.BNeedReboot)
            {
                ExitWindows.RestartSystem();
            }
            return updResp;
        }

        /// <summary>
        /// Stops at the first update with INSTALL_AFTER_REBOOT; the flag is only ever set to true
        /// here.
        /// </summary>
        private void CheckRebootStatus(Update[] ups)
        {
            if (ups != null)
            {
                foreach (Update up in ups)
                {
                    if (up.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                    {
                        isInstallAfterReboot = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the number of the critical updates pending.
        /// </summary>
        /// <param name="ups">Array with the updates to be analized.</param>
        private void SetNumberOfCriticalPending(Update[] ups)
        {
            // A null array leaves both counters untouched; an empty array sets the pending count
            // to zero.
            if (ups != null)
            {
                int nCount = 0;
                foreach (Update up in ups)
                {
                    //since preloaded, checking for null
                    if (up.Status != UpdateStatus.DECLINED && up.Package != null)
                        if (up.Package.Severity.Type == SeverityType.Critical && !up.Package.Hide)
                        {
                            nCount++;
                        }
                }
                // Listing updates starts a new cycle, so the installed counter from the previous
                // install is reset here.
                env.NumberOfCriticalPending = nCount;
                //reset the last number of updates
                env.LastNumberOfUpdatesInstalled = 0;
            }
        }

        /// <summary>
        /// Sets the number of the updates installed.
        /// </summary>
        /// <param name="ups">The array with the updates installed.</param>
        private void SetLastNumberOfUpdatesInstalled(Update[] ups)
        {
            if ((ups != null) && (ups.Length > 0))
            {
                int numUpdatesInstalled = 0;
                int numCriticalUpdatesInstalled = 0;

                foreach (Update up in ups)
                {
                    // Since no notification when EGatherInventory failed
                    if ((up != null) && (up.Package != null) && up.Status == UpdateStatus.INSTALL_SUCCESSFUL && !up.Package.Hide)
                    {
                        numUpdatesInstalled++;
                        if (up.Package.Severity.Type == SeverityType.Critical)
                        {
                            numCriticalUpdatesInstalled++;
                        }

                    }
                }

                // if the installation needs a reboot, we need to store the installations to be installed after reboot
                if (isInstallAfterReboot)
                {
                    // With a reboot pending the counts add up across installs, e.g. 2 before
                    // reboot plus 3 after gives 5; otherwise this run's count replaces the old
                    // one.
                    env.LastNumberOfUpdatesInstalled += numUpdatesInstalled;
                }
                else
                {
                    env.LastNumberOfUpdatesInstalled = numUpdatesInstalled;
                }


                // Installed critical updates are taken from the pending count, e.g. 3 pending
                // minus 2 installed leaves 1; the clamp below keeps it from going negative.
                env.NumberOfCriticalPending -= numCriticalUpdatesInstalled;

                // if a bug was reported
                if (env.NumberOfCriticalPending < 0)
                    env.NumberOfCriticalPending = 0;
            }
        }

        /// <summary>
        /// Reads Progress of whichever task ran last; the task field is null until one operation
        /// has been started.
        /// </summary>
        public TaskEvent getCurrentTaskProgress()
        {
            return task.Progress;
        }

        public string GetReadme(Update update)
        {
            return GetLicenseOrReadme(update, true);
        }

        public string GetLicense(Update update)
        {
            return GetLicenseOrReadme(update, false);
        }


        /// <summary>
        /// Takes only the first readme or license bean of the update and returns its local path,
        /// downloading it first when the file is not on disk; null means no bean or the download
        /// did not produce the file.
        /// </summary>
        private string GetLicenseOrReadme(Update update, bool ReadmeFile)
        {
            tvsuLogger.Fine("Getting the license for update: " + update);
            tvsuLogger.Fine("Getting the Readme files: " + ReadmeFile);
            IList listUpdates = new ArrayList();
            FileToDownloadBean fileToDwnBean = null;
            string fileLocalPath = "";


            //since we will need to set the server in to lcalpath
            listUpdates.Add(update);
            // ReadmeFile picks readme versus license here and is passed on to DocsDownloadTask so
            // it fetches the same kind of file.
            if (ReadmeFile)
            {
                fileToDwnBean=(FileToDownloadBean)update.GetReadmeFiles()[0];
                if (fileToDwnBean == null)
                {
                    tvsuLogger.Fine("the readme file bean is null");
                    return null;
                }
                fileLocalPath = fileToDwnBean.LocalPath;
            }
            else
            {
                fileToDwnBean=(FileToDownloadBean)update.GetLicenseFiles()[0];
                if (fileToDwnBean == null)
                {
                    tvsuLogger.Fine("the readme file bean is null");
                    return null;
                }
                fileLocalPath = fileToDwnBean.LocalPath;
            }

            // checks if the file already exists, if it exists, open it.
            if (File.Exists(fileLocalPath))
            {
                // An existing file is returned as is; no CRC check is made on this path.
                return fileLocalPath;
            }

            // Need to download the readme
            task = new DocsDownloadTask(env.IgnoreRMLicCRCSize);
            ((DocsDownloadTask)task).Readme = ReadmeFile;
            task.Request = listUpdates;
            task.StartExecution();

            // Success is judged only by whether the file now exists at the expected local path.
            if (File.Exists(fileLocalPath))
            {
                return fileLocalPath;
            } 
            else
            {
                return null;
            }
 

        }

        /// <summary>
        /// Tells the database to reload its update data.
        /// </summary>
        public void ReloadUpdateData()
        {
            db.LoadUpdateData();
        }

        /// <summary>
        /// Queries the database for updates with the given status; a null result becomes an empty
        /// array.
        /// </summary>
        public Update[] GetUpdatesByStatus(UpdateStatus status)
        {
            return ArrayListToUpdate((ArrayList)db.GetUpdateWithStatus(status));
        }

        public SystemProperties GetSystemProperties()
        {
            tvsuLogger.Info("Get the System Properties");
            // HelloTask runs before the values are read, so the environment properties copied
            // below are those present after the task ran.
            task = new HelloTask();
            task.StartExecution();
            SystemProperties sysProp = new SystemProperties();
            sysProp.Os = env.QOS;
            sysProp.OsLanguage = env.QOSLang;
            sysProp.Mtm = env.MTM;
            tvsuLogger.Info("Return the System Properties");
            return sysProp;
        }

        /// <summary>
        /// Same properties as GetSystemProperties without running HelloTask, but first waits for a
        /// process named IA.
        /// </summary>
        public SystemProperties GetMTMProperties()
        {
            tvsuLogger.Info("Get the System Properties");
            try
            {
                Process[] prcs = Process.GetProcesses();
                foreach (Process p in prcs)
                {
                    if (StringUtilities.Compare(p.ProcessName, "IA", true))
                    {
                        // Waits at most 120000 ms, two minutes, for the first matching IA process,
                        // then returns whatever the environment holds.
                        p.WaitForExit(120000);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                tvsuLogger.Severe("An error occurred while checking if IA is running.");
            }
            SystemProperties sysProp = new SystemProperties();
            sysProp.Os = env.QOS;
            sysProp.OsLanguage = env.QOSLang;
            sysProp.Mtm = env.MTM;
            tvsuLogger.Info("Return the System Properties");
            return sysProp;
        }

        /// <summary>
        /// Reports false when no operation has been started yet; otherwise returns the Running flag
        /// of the latest task.
        /// </summary>
        public bool IsTaskRunning()
        {
            if (task == null)
            {
                tvsuLogger.Finest("The task is not running and is null");
                return false;
            }
            tvsuLogger.Finest("Is the task running? " + task.Running);
            return task.Running;
        }

        /// <summary>
        /// Does nothing when no task exists; cancels only the most recent task.
        /// </summary>
        public void CancelCurrentTask()
        {
            if (task == null)
                return;
            tvsuLogger.Info("Cancelling the current Task");
            task.Cancel();
        }

        public void DeclineUpdate(Update update)
        {
            tvsuLogger.Info("Decline update");
            try
            {
                // DECLINED updates are left out of the critical-pending count computed by
                // SetNumberOfCriticalPending.
                db.ChangeStatus(update, UpdateStatus.DECLINED);
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Unable to decline the update", e);
            }
            tvsuLogger.Info("Decline update success");
        }


        public void RestoreDeclinedUpdates(Update[] updates)
        {
            tvsuLogger.Info("Restore Declined updates");
            try
            {
                // Each update is moved back to PICK_LIST; an exception stops the loop, so updates
                // after the failing one keep their status.
                foreach (Update u in updates)
                {
                    db.ChangeStatus(u, UpdateStatus.PICK_LIST);
                }
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Unable to restore the declined update", e);
            }
            tvsuLogger.Info("Restore Declined updates success");
        }

        public void DeleteExpiredAndNotSupportedUpdates()
        {
            tvsuLogger.Info("Deleting expired and not supported");
            // Delegates the removal of expired and unsupported updates to the database.
            db.DeleteExpiredAndNotSupportedUpdates();
            tvsuLogger.Info("Deleting expired and not supported success");
        }

        #region RestartApplication
        private const string APPNAME = "Tvsu";
        /// <summary>
        /// Product key under HKEY_LOCAL_MACHINE holding the installation folder and the arguments
        /// of the last launch, both used by RestartApplication.
        /// </summary>
        private const string PRODUCT_KEY = "SOFTWARE\\Evritra\\System Update";
        private const string VALUE_DIRECTORY = "InstallationDir";
        private const string LAUNCHED = "LastLaunchedArgs";
        private const string keyname	= "disabled";

        /// <summary>
        /// Returns the text after the last backslash of the executable path, e.g.
        /// "C:\\App\\run.exe" gives "run.exe".
        /// </summary>
        private static string GetProcessName()
        {
            // this is for OS-independancy
            string appName = System.Windows.Forms.Application.ExecutablePath;
            char[] chars = new char[] { '\\' };
            string[] sa = appName.Split(chars);
            return sa[sa.Length - 1];
        }

        /// <summary>
        /// Relaunches the current executable from the registered installation folder with the
        /// stored launch arguments, hidden and without shell execution; it does not end the current
        /// process.
        /// </summary>
        public static void RestartApplication()
        {
            RegistryKey HKL = Registry.LocalMachine;
            // The installation folder and the file name are joined by plain concatenation, so the
            // registry value must end with a path separator.
            string installDir = HKL.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_DIRECTORY).ToString();
            string launchProcess = GetProcessName();

            try
            {
                // Working directory is set to the install directory before launch because
                // UseShellExecute is false and the child inherits it.
                System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;

                ProcessStartInfo start = new ProcessStartInfo(installDir + launchProcess);
                start.Arguments = HKL.OpenSubKey(PRODUCT_KEY).GetValue(LAUNCHED).ToString();
                start.CreateNoWindow = true;
                start.ErrorDialog = false;
                start.UseShellExecute = false;

                Process.Start(start);
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        #endregion

        /// <summary>
        /// Reads a value from the registry
        /// </summary>
        /// <param name="KeyName">The key that we want to read</param>
        /// <returns>The value associated to the key</returns>
        private string Read(string KeyName)
        {

            // Returns null when the subkey is missing or reading fails; a value that is not a
            // string makes the cast throw, which the catch also turns into null.
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey sk1 = rk.OpenSubKey(REGISTRY_SUBKEY);
            if ((sk1 == null))
            {
                //The Key doesn't exist
                return null;
            }
            else
            {
                try
                {
                    return (string)sk1.GetValue(KeyName.ToUpper());
                }
                catch (Exception e)
                {
                    //The exception was thrown when getting the value
                    tvsuLogger.Severe("Error reading from the registry: " + KeyName + " key", e);
                    return null;
                }

            }
        }

        /// <summary>
        /// Compares the configured share folder with the NetPath value stored in the registry and,
        /// when they differ and the folder is a UNC path, stores credentials for it.
        /// </summary>
        private void Unc_Connect()
        {
            UNCAuthenticator uncAuth = new UNCAuthenticator("TVSUAPPLICATION", "//build");
            string regUNC = "";
            string newFeedPath = "";

            //load the stores properties 
            newFeedPath = env.NetworkShareFolder;
            try
            {
                //Reads the Net Path from the registry
                regUNC = Read(UNC);
                //the key doesn't exist nothing is done
                if ((regUNC == null) || (newFeedPath == null))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Unable to read from the registry - ", e);
                //nothing is done the key doesn't exist
            }

            // One trailing backslash is removed from each side before comparing, so
            // "\\\\srv\\share\\" and "\\\\srv\\share" count as equal.
            if (newFeedPath.EndsWith("\\"))
                newFeedPath = newFeedPath.Substring(0, newFeedPath.Length - 1);

            if (regUNC.EndsWith("\\"))
                regUNC = regUNC.Substring(0, regUNC.Length - 1);

            // Comparison is case-sensitive; matching paths mean no change is needed.
            if (newFeedPath.Equals(regUNC))
            {
                return;
            }

            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;

            // Credentials are stored only for paths that begin with two backslashes, i.e. UNC
            // shares; local or mapped paths skip this.
            if (newFeedPath.StartsWith("\\\\"))
            {
                uncAuth.StoreCredentials("", "");
            }
        }


        #region Main

        /// <summary>
        /// Sample flow: start the SDK, read system properties, list applicable updates without
        /// callbacks, fetch the readme of the first update, then shut down.
        /// </summary>
        public static void Main()
        {
            SuSdk tvsuSDK = SuSdk.Instance;
            SystemProperties sp = tvsuSDK.GetSystemProperties();
            Update[] upArr;
            upArr = tvsuSDK.GetApplicableUpdates(null,null);

            Console.WriteLine(sp.Mtm);
            Console.WriteLine(sp.Os);
            Console.WriteLine(sp.OsLanguage);

            tvsuSDK.GetLicenseOrReadme(upArr[0],true);

            tvsuSDK.ShutDownApplication();
        }
        #endregion


        /// <summary>
        /// Passes the given updates to the database to reload.
        /// </summary>
        public void ReloadUpdates(Update[] updArr)
        {
            db.ReloadUpdates(updArr);
        }

        /// <summary>
        /// Asks the database to delete the paused updates.
        /// </summary>
        public void DeletePauseUpdates()
        {
            db.DeletePauseUpdates();        
        }

        /// <summary>
        /// Returns false when no task exists; otherwise passes the pause or resume request to the
        /// latest task and returns its result.
        /// </summary>
        public bool PauseCurrentTask(bool bPause)
        {
            if (task == null)
                return false;
            tvsuLogger.Info("Pausing the current Task");
            return task.Pause(bPause);
        }

    }
}
