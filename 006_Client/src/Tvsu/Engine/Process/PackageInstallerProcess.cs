/*
 * Runs the install stage of an update session. PreProcess takes the requested and deferred updates
 * from the session, keeps them in request order, sorts a copy for installing and marks them
 * pending. Start flags updates whose installer files are missing or fail the CRC check, installs
 * the rest one at a time and marks the deferred ones. PostProcess hands the results back to the
 * session. Before a forced-reboot or shutdown package that is not last, the remaining updates are
 * saved as INSTALL_AFTER_REBOOT and a Run value is written so the program restarts with
 * CONTINUEINSTALL.
 */
using System.Management;
using System.Diagnostics;
using System;
using System.Collections;
using System.Security;
using System.IO;

using System.Xml;




using System.Resources;
using System.Windows.Forms;

using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.Environment;
using Tvsu.Egather;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using Tvsu.Beans;
using Tvsu.Gur;

using Tvsu.Coreq;
using Tvsu.Sdk.Event;

using Tvsu.ETW;

namespace Tvsu.Engine.Process
{
    public class PackageInstallerProcess : AbstractProcess
    {
        private const bool FILE_DO_NOT_EXIST = false;
        /// <summary>
        /// Machine-wide Run key; a value under it makes Windows start the given command line at
        /// logon, which is how WriteInRegistry resumes the install.
        /// </summary>
        static readonly String RUN_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";
        static readonly String CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";
        /// <summary>
        /// Appended directly to InstallDirectory with no separator, so the resulting command line
        /// is only a valid path if InstallDirectory ends with a backslash.
        /// </summary>
        static readonly String TVSU = @"Tvsu.exe CONTINUEINSTALL";
        static readonly String SHOWGUI = " SHOWGUI";

        /// <summary>
        /// stores the progress of previous processes.
        /// </summary>
        private int progressBeforeInstalling;

        /// <summary>
        /// Set by Cancel and checked only at the start of each update in InstallNewUpdates, so an
        /// installer that is already running finishes before the cancel takes effect.
        /// </summary>
        private bool canceled = false;

        /// <summary>
        /// Stores the updates to install
        /// </summary>
        private ArrayList InstallUpdates;

        /// <summary>
        /// Stores the updates to defer
        /// </summary>
        private ArrayList DeferredUpdates;

        /// <summary>
        /// Shows the number of updates to install (used to show the information to the user)
        /// </summary>
        private int totalInstall = 0;

        /// <summary>
        /// reference to update database
        /// </summary>
        private DataBase database;

        /// <summary>
        /// Stores the update installing (first to install).
        /// </summary>
        private String currentUpdateName;

        /// <summary>
        /// abstract process name
        /// </summary>
        private string groupProcessName = "InstallerGroup";

        /// <summary>
        /// abstract process name
        /// </summary>
        private string ProcessName = "PackageInstallerProcess";

        /// <summary>
        /// Installer of the update now running; the progress getter reads its Progress, and
        /// InstallNewUpdates clears it in its finally block after each attempt.
        /// </summary>
        private Tvsu.GenericPackageInstaller.GenericPackageInstaller currentInstaller;

        /// <summary>
        /// Stores the requested updates in their original order
        /// </summary>
        private Update[] requestedUpdates;

        /// <summary>
        /// Shared logger singleton used for both the Finest trace messages and the Severe failures
        /// below.
        /// </summary>
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Constructor without parameter.
        /// </summary>
        public PackageInstallerProcess()
        {

        }

        /// <summary>
        /// Progress information
        /// </summary>
        public override IEvent progress
        {
            // Builds a new event on each read from the shared counters. Example with 4 updates in
            // the list, the third visible one running (totalInstall 3) at package progress 50 and
            // 10 already done: 50/4 = 12, (3-1)*80/4 = 40, total 62.
            get
            {
                InstallProcessEvent evt = new InstallProcessEvent();
                evt.CurrentDescriptionInstalling = currentUpdateName;
                evt.CurrentUpdateInstalled = totalInstall;
                evt.TotalUpdatesToInstall = CountUpdateToShow(InstallUpdates);
                evt.ProcessName = ProcessName;
                evt.GroupProcessName = groupProcessName;

                // No installer between updates or before Start counts as zero progress for the
                // current package.
                int progress4Package = currentInstaller == null ? 0 : currentInstaller.Progress;


                if (InstallUpdates != null && InstallUpdates.Count > 0)
                {
                    int progress4Single = progress4Package / InstallUpdates.Count;
                    // totalInstall already includes the update now running, so one is taken off
                    // here and that update's share comes from progress4Single instead.
                    int progress4Done = totalInstall == 0 ? 0 : (int)((totalInstall - 1) * 80d / InstallUpdates.Count);
                    evt.Progress = progress4Done + progress4Single + progressBeforeInstalling;
                }
                else
                {
                    // With no updates to install the bar only shows the steps completed in
                    // PreProcess and Start.
                    evt.Progress = progressBeforeInstalling;
                }
                Console.WriteLine("+++++++++++++++++++++Progress: " + evt.Progress);
                return evt;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return groupProcessName;
            }
        }

        /// <summary>
        /// process name
        /// </summary>
        public override string processName
        {
            get
            {

                return ProcessName;
            }
        }

        /// <summary>
        /// This method is called before the entire abstract process, Initialize the state information
        /// </summary>
        public override void PreProcess()
        {
            // Each PreProcess, Start and InstallNewUpdates step adds 2, so a single pass reaches
            // 10 before the first package starts.
            database = DataBase.Instance;
            progressBeforeInstalling += 2;
            //Select the updates to install
            if (session.UpdateRequest != null)
            {
                InstallUpdates = new ArrayList(session.UpdateRequest);
                // Keeps the request order before sorting; PostProcess reports results in this
                // order, not the install order.
                requestedUpdates = InstallUpdates.ToArray(typeof(Update)) as Update[];
                OrderOfInstallProcessor orderOfInstall = new OrderOfInstallProcessor();
                // InstallUpdates is replaced by the sorted array, so the indexes used in
                // InstallNewUpdates and SaveStatus follow the install order.
                Update[] sortedUp = orderOfInstall.ProcessUpdates(InstallUpdates.ToArray(typeof(Update)) as Update[]);
                InstallUpdates = new ArrayList(sortedUp);
            }
            else
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.Finest, "No updates to install");
            }
            progressBeforeInstalling += 2;
            //Select the updates deferred
            if (session.DeferredUpdates != null)
            {
                DeferredUpdates = new ArrayList(session.DeferredUpdates);
            }
            else
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.Finest, "No updates to defer");
            }

            //Change pending status
            ChangePendingStatus();
            progressBeforeInstalling += 2;

        }

        /// <summary>
        /// This method is called to end the process. Remove unnecessary files, if necessary re-establish 
        /// value of variables
        /// </summary>
        public override void PostProcess()
        {
            // The response lists the requested updates first, then the deferred ones.
            ArrayList updateResponse = new ArrayList();
            if (requestedUpdates != null)
            {
                if (requestedUpdates.Length > 0)
                {
                    foreach (Update upd in requestedUpdates)
                    {
                        // An update still in PICK_LIST after Start was never given a result, so it
                        // is reported as INSTALL_FAILED.
                        if (upd.Status == UpdateStatus.PICK_LIST)
                        {
                            upd.Status = UpdateStatus.INSTALL_FAILED;
                        }
                    }
                }

                updateResponse.AddRange(requestedUpdates);
            }
            if (DeferredUpdates != null)
            {
                updateResponse.AddRange(DeferredUpdates);
            }
            session.UpdateResponse = updateResponse;
        }

        /// <summary>
        /// Start the install process
        /// </summary>
        public override void Start()
        {
            progressBeforeInstalling += 2;


            // Runs before InstallNewUpdates so updates with bad downloads carry DOWNLOAD_FAILED
            // and are skipped by the loop there.
            ChangeDownloadFailedUpdates(InstallUpdates);
            ChangeDownloadFailedUpdates(DeferredUpdates);
            if (InstallUpdates != null)
            {
                InstallNewUpdates();
            }
            if (DeferredUpdates != null)
            {
                ChangeDeferredStatus();
            }


        }

        /// <summary>
        /// PRELOAD updates are not checked. For the others, the first installer file that is
        /// missing or fails its CRC marks the whole update DOWNLOAD_FAILED, both on the object and
        /// in the database, and the break stops further checks, so the status is written once per
        /// update.
        /// </summary>
        private void ChangeDownloadFailedUpdates(ArrayList list)
        {
            if (list != null)
            {
                foreach (Update update in list)
                {
                    if (update.RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        System.Collections.IList files = update.GetInstallerFiles();
                        foreach (FileToDownloadBean file in files)
                        {
                            if (!System.IO.File.Exists(file.LocalPath) || !StringUtil.CheckFileCRC(file.LocalPath, file.CRC))
                            {
                                update.Status = UpdateStatus.DOWNLOAD_FAILED;
                                update.InstallDate = System.DateTime.Now.Ticks;
                                database.ChangeStatus(update, UpdateStatus.DOWNLOAD_FAILED);
                                logger.Logger.Log(Telrevex.Util.Log.Level.Finest, String.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", update.Title, update.LocalPath));
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stop the install process
        /// </summary>
        public override void Cancel()
        {
            // Only sets the flag; cancellation happens at the next update boundary in
            // InstallNewUpdates.
            canceled = true;

        }

        /// <summary>
        /// Save the status of the updates not installed in order tp resume them later
        /// </summary>
        private void SaveStatus(int first)
        {
            logger.Info("Saving status of the updates for the reboot");
            // Marks every update from index first to the end of the sorted list, e.g. first 2 in a
            // list of 4 marks the third and fourth.
            for (int i = first; i < InstallUpdates.Count; i++)
            {
                Update upd = (Update)InstallUpdates[i];
                database.ChangeStatus(upd, UpdateStatus.INSTALL_AFTER_REBOOT);
            }

        }

        /// <summary>
        /// Changes the process working directory to the install folder and does not restore it. The
        /// SHOWGUI argument is added only when EnvironmentManager.PackageFromUser is set.
        /// </summary>
        private void WriteInRegistry()
        {
            System.Environment.CurrentDirectory = Tvsu.Environment.EnvironmentManager.InstallDirectory;
            logger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");
            if (EnvironmentManager.PackageFromUser)
                Tvsu.Util.RegistryUtil.ExecuteRegistryOperation("/add /path " + RUN_KEY + " /key " + CONTINUE_AFTER_REBOOT + " /value " + Tvsu.Environment.EnvironmentManager.InstallDirectory + TVSU + SHOWGUI + " /type sz");
            else
                Tvsu.Util.RegistryUtil.ExecuteRegistryOperation("/add /path " + RUN_KEY + " /key " + CONTINUE_AFTER_REBOOT + " /value " + Tvsu.Environment.EnvironmentManager.InstallDirectory + TVSU + " /type sz");

        }

        /// <summary>
        /// Removes the Run value again; called when an install fails so a resume registered for an
        /// earlier forced-reboot package is not left behind.
        /// </summary>
        private void CleanRegistry()
        {
            System.Environment.CurrentDirectory = Tvsu.Environment.EnvironmentManager.InstallDirectory;
            logger.Info("Cleaning the registry");
            Tvsu.Util.RegistryUtil.ExecuteRegistryOperation("/delete /path " + RUN_KEY + " /key " + CONTINUE_AFTER_REBOOT + " /value " + Tvsu.Environment.EnvironmentManager.InstallDirectory + TVSU + " /type sz");

        }

        /// <summary>
        /// Update the status of the updates to PENDING
        /// </summary>
        private void ChangePendingStatus()
        {
            if (InstallUpdates != null)
            {

                foreach (Update upd in InstallUpdates)
                {
                    // Already failed updates get their failure and a fresh install date stored;
                    // the rest, except declined or deferred ones, are stored as INSTALL_PENDING
                    // while the object's own Status is left unchanged.
                    if (upd.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        database.ChangeStatus(upd, UpdateStatus.INSTALL_FAILED);
                        upd.InstallDate = System.DateTime.Now.Ticks;
                        database.ChangeInstallDate(upd);
                    }
                    else if (upd.Status != UpdateStatus.DECLINED && upd.Status != UpdateStatus.DEFERRED)
                    {
                        database.ChangeStatus(upd, UpdateStatus.INSTALL_PENDING);
                    }
                }
            }
        }

        /// <summary>
        /// Update the status of the updates to DEFERRED
        /// </summary>
        private void ChangeDeferredStatus()
        {
            // Updates with DOWNLOAD_FAILED keep that status, and updates with a failed
            // co-requisite anywhere in their chain are not marked DEFERRED.
            foreach (Update upd in DeferredUpdates)
            {
                if (upd.Status != UpdateStatus.DOWNLOAD_FAILED)
                {
                    if (!(upd != null && upd.Detector != null && CoreqInstallFailed(upd.Detector.CoreqUpdates)))
                    {
                        database.ChangeStatus(upd, UpdateStatus.DEFERRED);
                        upd.DeferredDate = DateTime.Now.Ticks;
                        upd.Status = UpdateStatus.DEFERRED;
                    }
                }
            }

        }

        /// <summary>
        /// Returns true only when GUR2 evaluates the update's dependencies as met. Any exception
        /// counts as not applicable. The working directory is switched to LocalPath for the
        /// evaluation and restored in finally even on failure.
        /// </summary>
        private bool CheckDependencies(Update update)
        {
            String oldDir = System.Environment.CurrentDirectory;
            try
            {
                System.Environment.CurrentDirectory = update.LocalPath;
                // Invalidated before each evaluation, and again after each install, so the
                // gathered data handed to GUR2 is read again after the previous update ran.
                EgatherManager.InvalidateEgather();
                GUR2 gur = new GUR2();
                gur.SetXmlDescriptor(update);
                gur.EGatherParser = EgatherManager.Egather;
                if (gur.EvaluateDependencies(false))
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.Finest, "Update " + update.Id + " is applicable.");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ed)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.Finest, "Update " + update.Id + " is NOT applicable. Error->" + ed.Message);
                return false;
            }
            finally
            {
                System.Environment.CurrentDirectory = oldDir;
            }
        }

        /// <summary>
        /// Check if any update in the dependencies was installed incorrectly.
        /// </summary>
        private bool CoreqInstallFailed(Update[] up)
        {
            // Depth-first over the co-requisite tree: returns true at the first co-requisite at
            // any depth whose status is DOWNLOAD_FAILED or INSTALL_FAILED, and false if none is
            // found or the array is null.
            bool result = false;
            if (up != null)
            {
                foreach (Update coreq in up)
                {
                    if (coreq.Status == UpdateStatus.DOWNLOAD_FAILED || coreq.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        return true;
                    }
                    else
                    {
                        // Nested co-requisites are read through Detector without a null check, so
                        // every co-requisite here is expected to have a Detector.
                        if (coreq.Detector.CoreqUpdates != null)
                        {
                            result = CoreqInstallFailed(coreq.Detector.CoreqUpdates);
                            if (result)
                                return result;
                        }
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Install all the updates in the order set in the OrderOfInstallProcessor
        /// </summary>
        private void InstallNewUpdates()
        {
            // totalInstall counts only visible updates started so far, so it lags the loop index
            // when hidden packages are present.
            totalInstall = 0;
            progressBeforeInstalling += 2;

            for (int i = 0; i < InstallUpdates.Count; i++)
            {
                Update update = (Update)InstallUpdates[i];

                // Updates already marked DOWNLOAD_FAILED or INSTALL_FAILED are skipped without
                // touching counters or status.
                if (update == null || !(update.Status == UpdateStatus.DOWNLOAD_FAILED || update.Status == UpdateStatus.INSTALL_FAILED))
                {
                    if (canceled)
                    {
                        logger.Logger.Log(Telrevex.Util.Log.Level.Finest, "Canceling the intallation process ...");
                        // Marks the current update and every later one as INSTALL_FAILED with a
                        // fresh date, then leaves the loop for good.
                        for (; i < InstallUpdates.Count; i++)
                        {
                            Update upd = InstallUpdates[i] as Update;
                            if (upd != null)
                            {
                                upd.InstallDate = System.DateTime.Now.Ticks;
                                database.ChangeStatus(upd, UpdateStatus.INSTALL_FAILED);
                                database.ChangeInstallDate(upd);
                            }
                        }
                        EgatherManager.InvalidateEgather();
                        return;
                    }

                    Update upd2 = (Update)InstallUpdates[i];
                    // Hidden packages are installed but not counted or named, matching
                    // CountUpdateToShow.
                    if (!upd2.Package.Hide)
                    {
                        totalInstall++;
                        currentUpdateName = upd2.Title;
                    }
                    else
                    {
                        currentUpdateName = "";
                    }

                    upd2.InstallDate = System.DateTime.Now.Ticks;
                    // The installer is created and published to the progress getter before the
                    // dependency check, so an update that fails the check still showed up briefly
                    // as current.
                    Tvsu.GenericPackageInstaller.GenericPackageInstaller installer = Tvsu.GenericPackageInstaller.GenericPackageInstallerFactory.GetInstaller(upd2);
                    this.currentInstaller = installer;

                    // This check sits outside the try block, so a failure here skips the finally
                    // cleanup.
                    if (!CheckDependencies(upd2))
                    {
                        logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Update " + upd2.Id + " is not applicable");
                        database.ChangeStatus(upd2, UpdateStatus.INSTALL_FAILED);
                        continue;
                    }


                    if ((upd2.Package.Reboot != null))
                    {
                        if (upd2.Package.Reboot.Type == RebootType.RebootForced || upd2.Package.Reboot.Type == RebootType.Shutdown)
                        {
                            // If it is the last update, with the reboot type force or shutdown, 
                            // it don't necessary save the state
                            if (i + 1 < InstallUpdates.Count)
                            {
                                logger.Logger.Log(Telrevex.Util.Log.Level.Finest, String.Format("********The package has reboot type forced or shutdown********"));
                                SaveStatus(i + 1);
                                WriteInRegistry();
                            }

                        }

                    }
                    String oldDir = System.Environment.CurrentDirectory;
                    try
                    {
                        if (upd2.RepositoryType == RepositoryTypes.PRELOAD)
                        {
                            // PRELOAD updates run from ServerURL, others from their download
                            // folder; the finally block puts the old directory back.
                            System.Environment.CurrentDirectory = upd2.ServerURL;
                        }
                        else
                        {
                            System.Environment.CurrentDirectory = upd2.LocalPath;
                        }

                        // A failed co-requisite fails this update without running its installer,
                        // and the Run value is removed so no resume is scheduled.
                        if (upd2.Detector.CoreqUpdates != null && CoreqInstallFailed(upd2.Detector.CoreqUpdates))
                        {
                            // clean any reboot necessary for installing previous updates
                            CleanRegistry();

                            database.ChangeStatus(upd2, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(upd2);
                            logger.Logger.Log(Telrevex.Util.Log.Level.Finest, String.Format("Because coreq update installation failed, Update {0} installation failed", upd2.Title));
                            continue;
                        }

                        // Initializes the ExitWindows's variable that specify if it need restart.
                        ExitWindows.BNeedReboot = false;


                        // Fill an arraylist with the files wich shouldn't be cleaned up
                        // This list contains all download files and non download files like readme's and license's files.
                        ArrayList arrList = new ArrayList();
                        // Built before installing because CleanFolder keeps only the files in this
                        // list.
                        FillArrayList(arrList, upd2);
                        // update the critical updates list when package severity type is critical type
                        bool isCritical = upd2.Package.Severity.Type == SeverityType.Critical;
                        String title = upd2.Title;

                        if (installer.InstallUpdate())
                        {
                            if (isCritical)
                            {
                                // Done only on a successful install of a critical package.
                                UpdateXML(title);
                            }

                            database.ChangeStatus(upd2, UpdateStatus.INSTALL_SUCCESSFUL);
                            database.ChangeInstallDate(upd2);
                            logger.Logger.Log(Telrevex.Util.Log.Level.Finest, String.Format("Update {0} was installed successfully", upd2.Title));

                            // Clean up downloaded update files on the Repository
                            System.Environment.CurrentDirectory = oldDir;



                            // The working directory was reset first, so the update folder is no
                            // longer current while its contents are deleted.
                            CleanFolder(upd2.LocalPath, arrList);

                            if (upd2.Package.Reboot != null)
                            {
                                if (upd2.Package.Reboot.Type == RebootType.RebootForced || upd2.Package.Reboot.Type == RebootType.Shutdown)
                                {
                                    // After a forced-reboot or shutdown package installs, the loop
                                    // stops; the remaining updates were already saved as
                                    // INSTALL_AFTER_REBOOT above.
                                    break; // no more updates should be installed.
                                }
                            }


                        }
                        else
                        {
                            // A failed install clears the reboot flag and removes any resume
                            // entry, since the saved state would no longer apply.
                            Tvsu.Util.ExitWindows.BNeedReboot = false;
                            CleanRegistry();
                            database.ChangeStatus(upd2, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(upd2);
                            logger.Logger.Log(Telrevex.Util.Log.Level.Finest, String.Format("Update {0} installation failed", upd2.Title));
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        logger.Logger.Log(Telrevex.Util.Log.Level.Severe, String.Format("File not found"));
                        continue;
                    }
                    catch (Exception e)
                    {
                        // Logs currentUpdateName, which is empty for hidden packages. The continue
                        // still runs the finally block.
                        logger.Logger.Log(Telrevex.Util.Log.Level.Severe, String.Format("Unknown error ocurred while installing {0}", currentUpdateName), e);
                        continue;

                    }
                    finally
                    {
                        // Runs after every install attempt inside the try, including the continue
                        // paths, so the next update starts with fresh gather data, no current
                        // installer and the original directory.
                        EgatherManager.InvalidateEgather();
                        currentInstaller = null;
                        System.Environment.CurrentDirectory = oldDir;


                    }
                }

            }
        }


        /// <summary>
        /// Acts only on Windows version 6.2 or later and only when criticalupdates.xml exists in
        /// the session folder of the app-data directory.
        /// </summary>
        private static void UpdateXML(string title)
        {
            if (System.Environment.OSVersion.Version.Major > 6 || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2))
            {
                string filePath = EnvironmentManager.GetAppDataFolder() + "session\\criticalupdates.xml";
                if (!File.Exists(filePath))
                {
                    return;
                }
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities referenced
                    // by the file.
                    doc.XmlResolver = null;
                    doc.Load(filePath);

                    XmlNode node = null;
                    // Takes the first criticalupdate element that has a title child exactly equal
                    // to the installed title; the inner break stops at the first match and the
                    // outer one stops the scan.
                    foreach (XmlNode candidate in doc.DocumentElement.SelectNodes("//criticalupdates//criticalupdate"))
                    {
                        foreach (XmlNode titleNode in candidate.SelectNodes("title"))
                        {
                            if (titleNode.InnerText == title)
                            {
                                node = candidate;
                                break;
                            }
                        }
                        if (node != null)
                        {
                            break;
                        }
                    }
                    if (node != null)
                    {
                        doc.DocumentElement.RemoveChild(node);

                        string count = doc.DocumentElement.GetAttribute("count");
                        int countInt = 0;
                        // A missing or non-numeric count parses as 0, becomes -1 and is clamped to
                        // 0, so the stored count never goes negative.
                        int.TryParse(count, out countInt);
                        countInt--;
                        if (countInt < 0)
                        {
                            countInt = 0;
                        }
                        doc.DocumentElement.SetAttribute("count", countInt.ToString());
                        // set lastupdate date:
                        doc.DocumentElement.SetAttribute("lastUpdate", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString("00") + "-" + System.DateTime.Now.Day.ToString("00"));
                        doc.Save(filePath);
                        // Log message to ETW
                        ETWLib lib = new ETWLib();
                        // The ETW message is written only when an entry was actually removed.
                        lib.Init();
                        lib.LogMessage(string.Format("update install successful,title: {0}", title));
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }



        /// <summary>
        /// Fill an arraylist with the files of the specified update that must be kept
        /// when cleaning up the update files on the repository.
        /// Installer files are included only if KeepInstallerFile is YES.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="upd"></param>
        /// 
        private void FillArrayList(ArrayList list, Update upd)
        {

            // Each path is checked against the list before it is added, with doubled backslashes
            // collapsed when stored. External, license, readme and descriptor files are always
            // kept, while installer files are kept only when KeepInstallerFile reads YES in any
            // case.
            foreach (FileToDownloadBean bean in upd.GetExternalFiles())
            {
                if (!list.Contains(bean.LocalPath))
                {
                    list.Add(bean.LocalPath.Replace(@"\\", @"\"));
                }
            }

            if (EnvironmentManager.Instance.KeepInstallerFile.ToUpper() == "YES")
            {
                foreach (FileToDownloadBean bean in upd.GetInstallerFiles())
                {
                    if (!list.Contains(bean.LocalPath))
                    {
                        list.Add(bean.LocalPath.Replace(@"\\", @"\"));
                    }
                }
            }

            foreach (FileToDownloadBean bean in upd.GetLicenseFiles())
            {
                if (!list.Contains(bean.LocalPath))
                {
                    list.Add(bean.LocalPath.Replace(@"\\", @"\"));
                }
            }

            foreach (FileToDownloadBean bean in upd.GetReadmeFiles())
            {
                if (!list.Contains(bean.LocalPath))
                {
                    list.Add(bean.LocalPath.Replace(@"\\", @"\"));
                }
            }

            foreach (FileToDownloadBean bean in upd.GetXmlDescriptorFile())
            {
                if (!list.Contains(bean.LocalPath))
                {
                    list.Add(bean.LocalPath.Replace(@"\\", @"\"));
                }
            }

        }

        /// <summary>
        /// Only runs when the folder's last path segment sits under session\Repository. Example:
        /// dir C:\x\session\Repository\abc\ is trimmed to ...\abc, UID is abc, and the Contains
        /// check passes.
        /// </summary>
        private void CleanFolder(string dir, ArrayList arrList)
        {
            string auxDir = dir.Replace(@"\\", @"\");
            if (auxDir.EndsWith(@"\"))
            {
                auxDir = auxDir.Substring(0, auxDir.Length - 1);
            }


            String UID = auxDir.Substring(auxDir.LastIndexOf(@"\") + 1);
            if (!dir.Contains(@"session\Repository\" + UID))
            {
                return;
            }
            // Removes directories
            string[] dirs = Directory.GetDirectories(dir);
            foreach (string subDir in dirs)
            {
                try
                {
                    Directory.Delete(subDir, true);

                }
                catch { }
            }
            // Removes files

            string[] files = Directory.GetFiles(dir);
            foreach (string file in files)
            {
                // Top-level files are deleted only when their full path is not in the keep list
                // built by FillArrayList.
                if (!arrList.Contains(file))
                {

                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Count the updates on the wich we need to show in GUI
        /// </summary>
        /// <param name="updateList"></param>
        /// <returns></returns>
        private int CountUpdateToShow(ArrayList updateList)
        {

            // Counts entries whose package is not hidden, e.g. five updates with two hidden gives
            // 3; a null list gives 0.
            int count = 0;
            if (updateList != null)
            {

                foreach (Update upd in updateList)
                {
                    if (!upd.Package.Hide)

                    {
                        count++;
                    }
                }
            }

            return count;


        }

        /// <summary>
        /// Static entry point that writes and removes the Run value twice in a row through the same
        /// private methods.
        /// </summary>
        public static void Main()
        {
            PackageInstallerProcess proc = new PackageInstallerProcess();
            proc.WriteInRegistry();
            proc.CleanRegistry();
            proc.WriteInRegistry();
            proc.CleanRegistry();
        }
    }
}
