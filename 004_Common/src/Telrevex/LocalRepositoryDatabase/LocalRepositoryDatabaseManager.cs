using System;
using System.IO;
using Telrevex.XmlPackageProcessor;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;
using Microsoft.Win32;
using UNCRemoting;
using Telrevex.UNC_Authenticator;

namespace Telrevex.LocalRepositoryDatabase{
    /// <summary>
    /// Executes the initial gathering of descriptors from a repository folder, if
    /// an index database file is available, it retrieves the descriptors from such file,
    /// if no database file is found, it scans the folders (slow process)
    /// </summary>
    public class LocalRepositoryDatabaseManager{
        /// <summary>
        /// Relative names, so both copies are written, validated and deleted in the current working
        /// directory. The finally block in GetDescriptors removes them on every outcome.
        /// </summary>
        private const string DATABASE_FILE = "database.xml";
        private const string SCHEMA_FILE = "database.xsd";

        private static int totalDescriptors;
        private static int currentDescriptor;
        /// <summary>
        /// Shared by all calls and never null-checked. Set Logger before calling GetDescriptors,
        /// which logs in its first step.
        /// </summary>
        private static ILogger logger;

        #region Private methods

        /// <summary>
        /// Replaces every attribute with Archive alone, which clears ReadOnly, Hidden and System so
        /// the copy can be overwritten or deleted. A missing file is ignored and failures are only
        /// logged.
        /// </summary>
        private static void NormalizeFileAccess(string file) {
            try {
                if (!File.Exists(file))
                    return;
                FileInfo fileInfo = new FileInfo(file);
                fileInfo.Attributes = FileAttributes.Archive;

            } catch(Exception e) {
                logger.Log(Level.Severe, "Unable to modify the file: " + file, e);
            }
        }

        /// <summary>
        /// Attributes are reset first because File.Delete refuses a read-only file. Failures are
        /// logged, not thrown, so a stale copy may remain.
        /// </summary>
        private static void DeleteFile (string file) {
            try {
                if (!File.Exists (file))
                    return;

                NormalizeFileAccess(file);
                File.Delete (file);
            } catch (Exception e) {
                logger.Log(Level.Severe, "Unable to delete the file: " + file, e);
            }
        }

        #endregion private methods

        /// <summary>
        /// Retrieve the descriptors for a given share name. The search will be constrained according the given Mtm's and OS's
        /// </summary>
        /// <param name="shareName">The server and share name as an UNC -> <code>\\MyServer\MyShare</code></param>
        /// <param name="mtm">A list of mtm's to search for (the list is delimited by commans) -> <code>1234XXX,4567XXX,7890XXX</code></param>
        /// <param name="os">A list of OS's to filter by -> <code>Windows XP,Windows 2003,Windows Vista</code> </param>
        /// <param name="agent">The name of the agent</param>
        /// <returns>An array of packages</returns>
        public static Descriptor[] GetDescriptors(string shareName, string mtm, string os, string oslang, string agent) {
            return GetDescriptors(shareName, mtm, os, oslang, agent, false);
        }

        /// <summary>
        /// On the connector route (connector on, mapdrv off) the remote Connector answers.
        /// Otherwise the path is checked directly. With no connector available the file counts as
        /// absent.
        /// </summary>
        private static bool IsFileExist(string filePath)
        {

            bool exist = false;
            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
            {
                Connector conn = UNCAuthenticator.UNCConnector;

                if (conn != null)
                {
                    conn.DoEvent(UNCAction.IsFileExist, filePath);
                    UNCRemoting.GeneralStatus st;

                    st = (UNCRemoting.GeneralStatus)conn.Current;
                    exist = st.IsSuccess;
                }

            }
            else
            {
                exist = File.Exists(filePath);

            }
            logger.Log(Level.Info, "file: " + filePath + " exist: " + exist.ToString() + "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString() + "\n\rconnectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv.ToString());
            return exist;
        }
        /// <summary>
        /// Leaves the file under fileName in the working directory. On the connector route it first
        /// arrives in the bean's temporary path, is copied over any existing file, and the
        /// temporary copy is removed. Otherwise it is copied straight from the share. With no
        /// connector nothing is copied, and the later load fails.
        /// </summary>
        private static void DownloadDataBaseFile(string serverPath, string fileName)
        {
           
            if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
            {

                FileToDownloadBean fileToDownload;
                fileToDownload = new FileToDownloadBean();
                fileToDownload.ServerPath = serverPath;
                RegistryKey localRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update");
                string localSavePath = (string)localRegistry.GetValue("InstallationDir");
                fileToDownload.LocalPath = Path.Combine(localSavePath, fileName);
                Connector conn = UNCAuthenticator.UNCConnector;

                if (conn != null)
                {
                    conn.DoEvent(UNCAction.DownloadBean, fileToDownload);
                    UNCRemoting.DownloadStatus ds;

                    ds = (UNCRemoting.DownloadStatus)conn.Current;
                    long length = ds.DownloadSize;

                    File.Copy(fileToDownload.TempLocalPath, fileName, true);
                    if (File.Exists(fileToDownload.TempLocalPath))
                    {
                        File.Delete(fileToDownload.TempLocalPath);
                    }
                
                }

            }
            else
            {
                File.Copy(serverPath, fileName, true);
            
            }
            logger.Log(Level.Info, "download file:" + serverPath + "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector.ToString() + "\n\rconnectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv.ToString());

        }

        /// <summary>
        /// Retrieve the descriptors for a given share name. The search will be constrained according the given Mtm's and OS's
        /// </summary>
        /// <param name="shareName">The server and share name as an UNC -> <code>\\MyServer\MyShare</code></param>
        /// <param name="mtm">A list of mtm's to search for (the list is delimited by commans) -> <code>1234XXX,4567XXX,7890XXX</code></param>
        /// <param name="os">A list of OS's to filter by -> <code>Windows XP,Windows 2003,Windows Vista</code> </param>
        /// <param name="agent">The name of the agent</param>
        /// <param name="bValidateLocalRepository">If true only the xmll and xsd are downloaded, false means full data retrieving and processing</param>
        /// <returns>An array of packages</returns>
        public static Descriptor[] GetDescriptors(string shareName, string mtm, string os, string oslang, string agent, bool bValidateLocalRepository) {
            if (bValidateLocalRepository)
                logger.Log(Level.Info, "Validating the local repository structure in " + shareName);
            else
                logger.Log(Level.Info, "Received data -> ShareName: " + shareName + ", OS: " + os + ", OSLang: " + oslang + ", Agent: " + agent);

            Descriptor[] descriptors = new Descriptor[0];

            try {
                // The counters are static, so each call restarts progress at 0.
                totalDescriptors = 0;
                currentDescriptor = 0;

                if (IsFileExist(shareName + "\\" + DATABASE_FILE)) {
                    logger.Log(Level.Info, "The database.xml file was found in " + shareName);
                    logger.Log(Level.Info, "Processing the data base xml file");

                    // Removing the previous copy first keeps a leftover file from being validated
                    // in place of the new one.
                    DeleteFile(DATABASE_FILE);

                    DownloadDataBaseFile(shareName + "\\" + DATABASE_FILE, DATABASE_FILE);
                    NormalizeFileAccess(DATABASE_FILE);

                    logger.Log(Level.Info, "Processing the data base schema file");
                    DeleteFile(SCHEMA_FILE);

                    DownloadDataBaseFile(shareName + "\\" + SCHEMA_FILE, SCHEMA_FILE);
                    NormalizeFileAccess(SCHEMA_FILE);

                    // The catch below rewraps any failure here or above, this one included.
                    // Callers therefore only ever see LocalRepositoryDatabaseException, with the
                    // cause as its inner exception.
                    if (!XmlEngine.Validate(LoadFile(DATABASE_FILE), SCHEMA_FILE)) {
                        logger.Log(Level.Severe, "The database.xml file is not valid against the database.xsd schema");
                        throw new LocalRepositoryDatabaseException("Invalid XML file");
                    }

                    // In validation mode the files are only fetched and checked, and the result
                    // stays the empty array.
                    if (!bValidateLocalRepository) {
                        // Removing before adding keeps a single subscription across repeated
                        // calls. Removing a handler that is not subscribed does nothing.
                        DatabaseProcessor.DataEvent -= new DatabaseEvent(_Progress);
                        DatabaseProcessor.DataEvent += new DatabaseEvent(_Progress);
                        descriptors = DatabaseProcessor.getDescriptors(DATABASE_FILE, mtm, os, oslang, agent);
                    }
                } else {
                    logger.Log(Level.Info, "No database.xml file found. The application will start searching folders for updates.");
                    // The folder scan reports two steps: 1 of 2 (50%), then 2 of 2. Progress shows
                    // the second as 100 while the scan is still running.
                    totalDescriptors = 2;
                    currentDescriptor = 1;

                    RepositoryFolderSearch.Logger = logger;
                    currentDescriptor = 2;
                    descriptors = RepositoryFolderSearch.GetPackagesFromFolder(shareName);
                }
            } catch (Exception e) {
                throw new LocalRepositoryDatabaseException("The database file wasn't found, or is not valid",e);
            } finally {
                if (File.Exists (DATABASE_FILE))
                    File.Delete(DATABASE_FILE);
                if (File.Exists (SCHEMA_FILE))
                    File.Delete(SCHEMA_FILE);
            }
            return descriptors;
        }

        /// <summary>
        /// The encoding comes from a byte order mark when one is present, and is UTF-8 otherwise.
        /// </summary>
        private static string LoadFile (string file) {
            TextReader reader = new StreamReader (file,true);
            string contents = reader.ReadToEnd ();
            reader.Close ();
            return contents;
        }

        public static ILogger Logger {
            get { return logger; }
            set { logger = value; }
        }

        /// <summary>
        /// Percent done, truncated: 3 of 8 gives 37. Returns 0 before anything is reported and 100
        /// once current reaches total.
        /// </summary>
        public static int Progress () {
            if (currentDescriptor == 0)
                return 0;
            if (totalDescriptors == currentDescriptor)
                return 100;

            return (int) (((double) currentDescriptor/ (double)totalDescriptors)*100);
        }

        /// <summary>
        /// Progress handler for DatabaseProcessor. It overwrites both counters with the processor's
        /// own figures.
        /// </summary>
        private static void _Progress(int total, int current) {
            Console.WriteLine ("*******************************************************");
            totalDescriptors = total;
            currentDescriptor = current;
            Console.WriteLine ("Progress: " + Progress () + " %");
        }

        /// <summary>
        /// Console run against a fixed share with an empty agent. It waits for Enter before
        /// exiting.
        /// </summary>
        private static void Main() {
            LocalRepositoryDatabaseManager.GetDescriptors("\\\\203.0.113.10\\shared\\samplePackages\\updated 728\\","2373MS1","Windows XP","EN","");
            Console.ReadLine();
        }
    }
}
