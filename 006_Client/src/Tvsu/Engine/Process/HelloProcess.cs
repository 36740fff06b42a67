/*
 * Runs the client's startup handshake with the Hello server and fills EnvironmentManager with
 * values later steps need. Start fetches a missing help file, then either applies a local
 * test.properties file and stops, or downloads the level descriptor (UDF) for the client level,
 * parses it, downloads its files and applies its properties by reflection. It then derives OS,
 * language, native language and MTM values from eGather and the mapping file. ParseUDF fills the
 * fields that DownloadFiles, UpdateProperties and Start read afterwards. Milestones drive
 * progress, and the cancel flag becomes a UserCancelException at fixed checkpoints.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using System.Collections;
using System.Globalization;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Text;


using Tvsu.Egather;
using Tvsu.Sdk.Event;
using Tvsu.Gur;
using Tvsu.Environment;
using System.Reflection;
using Tvsu.FileDownloader;
using Telrevex.Mapping;
using Telrevex.ConnectionSettings;
using Tvsu.ConnectionSettings;

using Telrevex.Util.Log;
using Tvsu.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.Util;
using System.Management;

namespace Tvsu.Engine.Process
{
    public class HelloProcess : AbstractProcess
    {
        #region Constants

        private const string PROCESS_NAME = "HelloProcess";
        private const string GROUP_PROCESS_NAME = "HelloGroup";

        /// <summary>
        /// XPath locations read by ParseUDF; each is absolute, so only children of a
        /// LevelDescriptor root element match.
        /// </summary>
        private const string UDF_DESCRIPTION_PATH = "/LevelDescriptor/Description";
        private const string UDF_CURRENT_VERSION_PATH = "/LevelDescriptor/CurrentVersion";
        private const string UDF_NEW_VERSION_PATH = "/LevelDescriptor/NewVersion";
        private const string UDF_FILE_PATH = "/LevelDescriptor/File";
        private const string UDF_PROPERTY_PATH = "/LevelDescriptor/Properties/Property";
        private const string UDF_RESTART_PATH = "/LevelDescriptor/Restart";
        private const string UDF_EXECUTE_AS_ADMIN = "/LevelDescriptor/ExecuteAsAdministrator";
        /// <summary>
        /// Compared with the node text exactly, so "yes" or " YES" does not count.
        /// </summary>
        private const string YES = "YES";

        /// <summary>
        /// Folder removed when a UDF file download fails.
        /// </summary>
        private static readonly string NEWCLIENT_FOLDER = EnvironmentManager.InstallDirectory + "NEWCLIENT";

        /// <summary>
        /// Registry Key to get the system default languages 
        /// For Windows XP,2003
        /// </summary>
        private const string INTERNATIONAL_KEY = @"Control Panel\International";
        /// <summary>
        /// Registry Value to get the system default languages 
        /// For Windows XP,2003 
        /// </summary>
        private const string SLANGUAGE_VALUE = "sLanguage";

        /// <summary>
        /// Denominator of progress; Start moves milestones from 0 up to this value, with fixed
        /// resets to 7 and 11 along the way.
        /// </summary>
        private const int TOTAL_MILESTONES = 13;

        /// <summary>
        /// EnvironmentManager property name queued when the UDF's NewVersion differs from the
        /// current level; it is applied like any other UDF property.
        /// </summary>
        private const string HELLOCLIENTLEVEL = "HelloClientLevel";

        /// <summary>
        /// Sent as the user agent by SetHttpsHelloSettings.
        /// </summary>
        private const string HTTP_HELLO_IDENTIFIER = "TVSUWeb/1";

        /// <summary>
        /// MTM text that, in any letter case, is treated as no MTM.
        /// </summary>
        private const string INVALID_MTM_TEXT = "INVALID";

        private const string UACProcessName = "UACExecuter"; 
        #endregion

        #region Fields
        
        /// <summary>
        /// Set by Cancel and read only by IsProcessCancelled.
        /// </summary>
        private bool cancel = false;

        /// <summary>
        /// Set by ParseUDF when any ExecuteAsAdministrator node reads YES; Start then requires an
        /// administrator before applying the UDF.
        /// </summary>
        private bool adminRightsRequired = false;

        private static EnvironmentManager em = EnvironmentManager.Instance;

        private TvsuLogger logger = TvsuLogger.Instance;
        // Number of Milestones (as in progressbar, not program milestones)
        private int milestones = 0;

        /// <summary>
        /// Set by ParseUDF from a Restart node; after files and properties are applied, Start
        /// throws RestartNeededException.
        /// </summary>
        private bool restartRequired = false;

        /// <summary>
        /// Files listed in the UDF with absolute local paths; stays null when the UDF has no File
        /// node, which DownloadFiles treats as success.
        /// </summary>
        private IList fileList = null;

        /// <summary>
        /// Property name to value pairs from the UDF, applied by UpdateProperties; null until the
        /// first entry. Hashtable.Add throws ArgumentException on a repeated key.
        /// </summary>
        private Hashtable propertiesHashTable = null;
        
        /// <summary>
        /// When this file exists and every line is valid, Start applies it instead of contacting
        /// the Hello server.
        /// </summary>
        private static readonly string PROPERTIES_FILE = EnvironmentManager.InstallDirectory + "test.properties";
        private static readonly char[] PROPERTIES_PAIR_DELIMITER = new char[] { '=' };

        /// <summary>
        /// Collapses a doubled separator when InstallDirectory already ends with one: "C:\App\"
        /// gives "C:\App\\MappingInterface.xml", which becomes "C:\App\MappingInterface.xml".
        /// </summary>
        private static readonly string MAPPING_INTERFACE_FILE = (EnvironmentManager.InstallDirectory + "\\MappingInterface.xml").Replace("\\\\", "\\");
        /// <summary>
        /// Built once when the type is initialised, using the language active then. em is declared
        /// above, and static initialisers run in textual order, so em is set before these lines
        /// read it.
        /// </summary>
        private static readonly string HELP_FILE = EnvironmentManager.InstallDirectory + "resources\\translated\\" + em.ActiveLanguage + "\\help\\" + em.HelpFileName;
        private static readonly string HELP_FILE_URL = em.HTTPSHelloServerName + "resources/translated/" + em.ActiveLanguage + "/help/" + em.HelpFileName;
        #endregion

        #region Properties Implementations

        /// <summary>
        /// Builds a new event on each read. At TOTAL_MILESTONES it reports exactly 100; otherwise
        /// the ratio is truncated, e.g. 7 of 13 gives 53.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                CommonProcessEvent progress = new CommonProcessEvent();
                progress.ProcessName = this.processName;
                progress.GroupProcessName = this.GroupProcessName;

                if (this.milestones == TOTAL_MILESTONES)
                {
                    progress.Progress = 100;
                    return progress;
                }
				
				progress.Progress = (int) (((double) this.milestones/TOTAL_MILESTONES) * 100);
                return progress;
            }
        }


        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }
        #endregion

        #region Methods Implementations
        /// <summary>
        /// No preparation is needed; Start does all the work.
        /// </summary>
        public override void PreProcess()
        {
            
        }

        public override void PostProcess()
        {
        }

        /// <summary>
        /// Returns normally, or throws UserCancelException on cancel, RestartNeededException when
        /// the UDF asks for a restart, or EgatherException or HelloProcessException when system
        /// values cannot be derived. UDF errors are logged and do not stop the run.
        /// </summary>
        public override void Start()
        {
            IsProcessCancelled();

            // Help download failures are logged inside the method and never stop the process.
            this.DownloadHelpFile();

            milestones++;
            IsProcessCancelled();
                     
            // A valid test.properties short-circuits the rest: progress jumps to 100 and no UDF,
            // eGather or mapping values are fetched.
            if (this.CheckForPropertiesFile())
            {
                this.milestones = HelloProcess.TOTAL_MILESTONES;
                logger.Logger.Log(Level.Info, "We will return the control since a properties file was found and loaded properly.");
                return;
            }

            logger.Logger.Log(Level.Info, "The test.properties file was not found, the normal Hello process will continue.");
            
            IsProcessCancelled();

            logger.Logger.Log(Level.Info, "HelloProcess Started");
            
            // Dots and slashes become underscores so the level can name a file: "1.2/3" becomes
            // "1_2_3".
            string clientLevel = em.HelloClientLevel.Replace(".","_").Replace("/","_");
            
            logger.Logger.Log(Level.Info, "Client level: " + clientLevel);
            
            milestones++;
            IsProcessCancelled();
            
            FileToDownloadBean udfFileDownloadInfo = DownloadUDF(clientLevel);
            
            logger.Logger.Log(Level.Info, "UDF download status is -> " + udfFileDownloadInfo.Status);
            
            milestones++;
            IsProcessCancelled();
			                       
            // Any status other than Downloaded skips the UDF stage and goes straight to the
            // eGather stage.
            if (udfFileDownloadInfo.Status == DownloadStatus.Downloaded)
            {
                
                try
                {
                    IsProcessCancelled();
				    // Fills adminRightsRequired, fileList, propertiesHashTable and
				    // restartRequired, which the following steps read.
				    ParseUDF(udfFileDownloadInfo.LocalPath);
		                
                    milestones++;
                    IsProcessCancelled();
				
                    if (this.adminRightsRequired)
                    {
                        logger.Logger.Log(Level.Severe, "The downloaded UDF requires the user to have administrative rights, validating...");
                        if (!EnvironmentUtilities.IsAdministrator)
                        {
                            // Caught by the general catch below and only logged, so this UDF's
                            // files and properties are not applied but the Hello process goes on.
                            throw new Exception("The downloaded UDF requires this user to be an Administrator, but the current user does not belong to this group, the UDF won't be applied");
                        }
                        else
                        {
                            logger.Logger.Log(Level.Severe, "The user has administrative rights, the UDF process will continue");
                        }
                    }
                    else
                    {
                        logger.Logger.Log(Level.Info, "No administrative rights required to apply this UDF, the UDF process will continue");
                    }

                    // Properties are applied only when every listed file downloaded; otherwise
                    // NEWCLIENT_FOLDER is deleted and no property is set.
                    if (DownloadFiles())
                    {
                        milestones++;
                        IsProcessCancelled();

                        UpdateProperties();

                        milestones++;

                        if (restartRequired)
                        {
                            // The mutex is released before the restart exception leaves Start; the
                            // general catch below rethrows this exception.
                            Telrevex.Singleton.ReleaseMutex();
                            throw new RestartNeededException();
                        }
                        else
                        {
                            milestones++;
                        }
                    }
                    else
                    {
                        // Adds the three milestones the success path would have counted, keeping
                        // the count at 7 either way.
                        milestones += 3;
                        DeleteFolder(NEWCLIENT_FOLDER);
                    }
				
                }
                catch (XmlException exc)
                {
                    logger.Logger.Log(Level.Severe, "Error reading " + udfFileDownloadInfo.LocalPath + ", this XML file is not well-formed", exc);
                }
                catch (FileNotFoundException exc)
                {
                    logger.Logger.Log(Level.Severe, "Error reading " + udfFileDownloadInfo.LocalPath + ", this XML file is not found", exc);
                }
                catch (Exception exc)
                {
                    // Cancel and restart pass through; every other UDF error is only logged.
                    if (exc is RestartNeededException || exc is UserCancelException)
                    {
                        throw exc;
                    }
                    
                    logger.Logger.Log(Level.Severe, "An error ocurred while processing the UDF, the application will continue", exc);
                }
            }
            else
            {              
                logger.Logger.Log(Level.Severe, "Could't connect to the HelloServer, no UDF file was downloaded");
            }

            //Establecer el milestone a 7 para que si falla el UDF, la capa ocupe lo que le corresponde
            this.milestones = 7;
            IsProcessCancelled();
                       
            EgatherParser minimalEgatherParserInterface = null;
            try
            {
                this.milestones++;
                // Unlike UDF errors, a failure here ends the Hello process with an
                // EgatherException.
                minimalEgatherParserInterface = EgatherManager.EgatherMinimal;
                IsProcessCancelled();
            }
            catch (Exception exc)
            {
                if (exc is UserCancelException)
                {
                    throw exc;
                }
                logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Error getting the Egather parser", exc);
                throw new EgatherException("Error getting the Egather parser", exc);
            }

            
            //Get MappingParser related values
            string mappingInterfaceQuest = null;
            string mappingLanguageQuest = null;
            
            //Get Osupdates and Langupdates related values
            string nlsosPCDPackSpec = null;
            string nlOSLanguage = null;
            string nativeLanguage = null;
            
            //eGather minimal interface related values
            string mtm = null;
                        
            // Inner failures are wrapped in MappingInterfaceException or EgatherException, then
            // wrapped again below in HelloProcessException, so callers see only the outer type
            // unless they inspect InnerException.
            try
            {
                IsProcessCancelled();
                
                //Get MappingInterface related values
                MappingParser parser = null;

                try
                {
                    // The mapping file must load; there is no fallback.
                    parser = new MappingParser(MAPPING_INTERFACE_FILE);
                    milestones++;
                }
                catch (Exception mpException)
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "A MappingInterface exception was generated", mpException);
                    throw new MappingInterfaceException("Error in the HelloProcess while using the MappingInteface", mpException);
                }

                OSeGatherer currentOs = new OSeGatherer();

                try
                {
                    //MappingInterface 50%
                    this.milestones++;
                    currentOs.OSTvtia = minimalEgatherParserInterface.OS;
                    mtm = minimalEgatherParserInterface.MTM;
                    logger.Logger.Log(Level.Info, "MTM received from eGather: " + (mtm == null ? "NULL" : mtm));
                    // Null, blank, or INVALID in any case becomes an empty MTM; anything else is
                    // trimmed and upper-cased, e.g. " abc1 " becomes "ABC1".
                    if (mtm == null || mtm.Trim() == String.Empty || mtm.ToUpper(CultureInfo.InvariantCulture).Trim() == INVALID_MTM_TEXT) 
                    {
                        mtm = String.Empty;
                    } 
                    else 
                    {
                        mtm = mtm.ToUpper(CultureInfo.InvariantCulture).Trim();
                    }

                }
                catch (Exception exc)
                {
                    logger.Logger.Log(Level.Severe, "An error ocurred while accessing the egather minimal parser", exc);
                    throw new EgatherException("An error ocurred while accessing the eGather minimal parser properties", exc);
                }

                try
                {
                    //MappingInterface 100%
                    this.milestones++;
                
                    // OS values come from the mapping entry keyed by the OS read from eGather;
                    // language values come from the entry keyed by the registry sLanguage value.
                    OS os = parser.OSs[currentOs];
                    mappingInterfaceQuest = os.OSQuest;
                    OS os2 = parser.OSs[currentOs];
                    nlsosPCDPackSpec = os2.OSPCDPackSpec;
                    Language aLanguage = parser.Languages[HelloProcess.InternationalValue];
                    mappingLanguageQuest = aLanguage.Quest;
                    Language aLanguage2 = parser.Languages[HelloProcess.InternationalValue];
                    nlOSLanguage = aLanguage2.LPS;
                
                    // Computed by the Windows API on each read of NativeValue.
                    nativeLanguage = HelloProcess.NativeValue;
                }
                catch (Exception exc)
                {
                    logger.Logger.Log(Level.Severe, "An error ocurred while using the MappingParser", exc);
                    throw new MappingInterfaceException("Error getting MappingParser properties", exc);
                }
            }
            catch (Exception exc)
            {
                if (exc is UserCancelException)
                {
                    throw exc;
                }
                logger.Logger.Log(Level.Severe, "A value could not be mapped when using the MappingParser or eGather execution failed", exc);
                throw new HelloProcessException("A fatal error ocurred while in the HelloProcess", exc);
            }

            
            //Hello Process 100%
            this.milestones = 11;
            IsProcessCancelled();
            
            logger.Logger.Log(Level.Info, "Data to be set in the Environment Manager to use with Quest: " + System.Environment.NewLine +
                                "QOS (Quest OS): " + mappingInterfaceQuest + System.Environment.NewLine +
                                "QOSLang (Quest language): " + mappingLanguageQuest + System.Environment.NewLine + 
                                "MTM: " + mtm);


            //Setting Quest Values
            try
            {
                // The six values are assigned in sequence; if one assignment throws, those before
                // it stay set and the rest keep their earlier values.
                this.milestones++;
                //Quest related values
                em.QOS = mappingInterfaceQuest;
                em.QOSLang = mappingLanguageQuest;
                em.MTM = mtm;
                //NonLanguageSpecific related values
                em.NLSOS = nlsosPCDPackSpec;
                em.NLSOSLang = nlOSLanguage;
                em.NLSOSNLang = nativeLanguage;
                //Everything went well
                IsProcessCancelled();
            }
            catch (Exception exc)
            {
                if (exc is UserCancelException)
                {
                    throw exc;
                }
                logger.Logger.Log(Level.Severe, "Can't set Quest values in the Environment Manager", exc);
                throw new HelloProcessException("An error ocurred while setting the Quest values in the Environment Manager", exc);
            }
            

            this.milestones = HelloProcess.TOTAL_MILESTONES;
            IsProcessCancelled();
        }

        /// <summary>
        /// Only raises the flag; Start stops at its next IsProcessCancelled call, so a download in
        /// progress finishes first.
        /// </summary>
        public override void Cancel()
        {
            this.cancel = true;            
        }

        /// <summary>
        /// Turns the cancel flag into a UserCancelException; Start's catch blocks rethrow it rather
        /// than logging it.
        /// </summary>
        private void IsProcessCancelled()
        {
            if (cancel)
            {
                logger.Logger.Log(Level.Fine, "The user cancelled the Hello Process. " + this.milestones);
                throw new UserCancelException();
            }
        }

		
        /// <summary>
        /// Downloads the help file for the active language only when it is missing locally; the
        /// outcome is only logged and any exception is swallowed.
        /// </summary>
        private void DownloadHelpFile()
        {
            try
            {
                if (!File.Exists(HELP_FILE))
                {
                    logger.Logger.Log(Level.Info, "The chm help file was not found, we'll try downloading this file.");

                    FileToDownloadBean helpFileBean = new FileToDownloadBean();
                    helpFileBean.ServerPath = HELP_FILE_URL;
                    logger.Logger.Log(Level.Info, "The Help file will be downloaded from: " + helpFileBean.ServerPath);

                    helpFileBean.LocalPath = HELP_FILE;
                    logger.Logger.Log(Level.Info, "The Help file will be downloaded to-> " + helpFileBean.LocalPath);

                    IList helpFiles = new ArrayList();
                    helpFiles.Add(helpFileBean);

                    HttpsFileDownloader fileDownloader = new HttpsFileDownloader();
                    fileDownloader.FileToDownloadBeanList = helpFiles;
                    // Applies block size, retry and certificate settings from EnvironmentManager
                    // before the download starts.
                    SetHttpsHelloSettings(fileDownloader);
                    logger.Logger.Log(Level.Info, "We will start downloading the Help file");
                    fileDownloader.StartDownloadProcess();

                    // The result status is read back from the first entry of the list handed to
                    // the downloader.
                    FileToDownloadBean helpResult = fileDownloader.FileToDownloadBeanList[0] as FileToDownloadBean;
                    logger.Logger.Log(Level.Info, "Status for the Help file download: " + helpResult.Status);
                }
                else
                {
                    logger.Logger.Log(Level.Info, "The chm help file is already present in the system");
                }
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Level.Severe, "An error occured while downloading the help file, the Hello process will continue", ex);
            }
        }

        /// <summary>
        /// Returns a bean whose Status tells Start whether the UDF is usable. Download errors
        /// become Failed instead of exceptions, except proxy and SOCKS errors when SUPPORTCENTER is
        /// the only local repository, which are rethrown.
        /// </summary>
        private FileToDownloadBean DownloadUDF(string helloClientLevel)
        {
            
            FileToDownloadBean udfFileDownloadInfo = new FileToDownloadBean();
            try
            {
                // Server and local names both come from the client level, e.g. "1_2" gives
                // "SSClientCommon/1_2.xml" on the server and
                // "session\system\SSClientCommon\1_2.xml" under the app-data folder.
                udfFileDownloadInfo.ServerPath = em.HTTPSHelloServerName + "SSClientCommon/" + helloClientLevel + ".xml";
                
                logger.Logger.Log(Level.Info, "The UDF will be downloaded from: " + udfFileDownloadInfo.ServerPath);
                
                udfFileDownloadInfo.LocalPath = EnvironmentManager.GetAppDataFolder() + @"session\system\SSClientCommon\" + helloClientLevel + ".xml";
                
                logger.Logger.Log(Level.Info, "The UDF will be downloaded to-> " + udfFileDownloadInfo.LocalPath);
                
                GeneralDownloader fileDownloader = new GeneralDownloader();
                fileDownloader.Download(udfFileDownloadInfo);
            } 
            catch (Exception exc)
            {
                if (exc is ProxyAuthenticationException || exc is ProxyAuthenticationCanceledException || exc is SocksConnectionException || exc is ProxyConnectionException)
                {
                    if (em.AryStrLocalRepositories.Length == 1 && em.AryStrLocalRepositories[0] == "SUPPORTCENTER")
                    {
                        throw exc;
                    }
                }

                udfFileDownloadInfo.Status = DownloadStatus.Failed;
                logger.Logger.Log(Level.Severe, "An exception ocurred while downloading the UDF file, the Hello process will continue.", exc);
            }

            return udfFileDownloadInfo;
           
        }


        /// <summary>
        /// Reads the UDF into instance state for the rest of Start; values accumulate rather than
        /// reset, so a flag already true stays true.
        /// </summary>
        private void ParseUDF(string udfPath)
        {
            logger.Logger.Log(Level.Info, "Parsing the UDF file");
            
            StreamReader udfFileReader = null;
            XPathDocument doc = null;
            XPathNavigator nav = null;

            // The StreamReader detects the encoding from a byte order mark.
            using (udfFileReader = new StreamReader(udfPath, true))
            {
                XmlReaderSettings udfReaderSettings = new XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so no external entity or document is
                // fetched while loading.
                udfReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                udfReaderSettings.XmlResolver = null;
                // XPathDocument reads the whole document here, so the navigator still works after
                // the reader is disposed.
                doc = new XPathDocument(XmlReader.Create(udfFileReader, udfReaderSettings));
            }
            nav = doc.CreateNavigator();

			                       
            XPathNodeIterator iterator = nav.Select(UDF_EXECUTE_AS_ADMIN);
            while (iterator.MoveNext())
            {
                logger.Logger.Log(Level.Info, iterator.Current.Name + " -> " + iterator.Current.Value);
				
                if (iterator.Current.Value == YES)
                {
                    adminRightsRequired = true;
                }
            }

            iterator = nav.Select(UDF_DESCRIPTION_PATH);
            while(iterator.MoveNext()) 
            {
                logger.Logger.Log(Level.Info, iterator.Current.Name + " -> " + iterator.Current.Value);
            }


            iterator = nav.Select(UDF_CURRENT_VERSION_PATH);
            while(iterator.MoveNext()) 
            {
                logger.Logger.Log(Level.Info, iterator.Current.Name + " -> " + iterator.Current.Value);
            }

            iterator = nav.Select(UDF_NEW_VERSION_PATH);
            // When NewVersion differs from the running level, the new level is queued as a
            // HelloClientLevel property; a second differing NewVersion node makes Hashtable.Add
            // throw, and Start logs it.
            while (iterator.MoveNext()) {
                logger.Logger.Log(Level.Info, iterator.Current.Name + " -> " + iterator.Current.Value);
                if (em.HelloClientLevel != iterator.Current.Value) {
                    if (this.propertiesHashTable == null)
                    {
                        this.propertiesHashTable = new Hashtable();
                    }
                    this.propertiesHashTable.Add(HelloProcess.HELLOCLIENTLEVEL, iterator.Current.Value);
                }
            }


            iterator = nav.Select(UDF_FILE_PATH);
            // Accepts only paths starting with a drive letter and colon: "C:\x" passes, while
            // "\\server\share" or "dir\file" is rejected.
            Regex absPathRegex = new Regex(@"^[a-zA-Z]:");
            while(iterator.MoveNext()) 
            {
                //We must add #Server and #LocalPath to the fileList

                if (fileList == null)
                {
                    // Created on the first File node even if every entry is later rejected; an
                    // empty list downloads nothing and counts as success.
                    fileList = new ArrayList();
                }


                XPathNavigator tempNav = iterator.Current.Clone();
                // The first child gives the server path relative to SSClientCommon; its next
                // sibling gives the local path, which PathExpander expands.
                if (tempNav.MoveToFirstChild())
                {
                    FileToDownloadBean aFileToDownload = new FileToDownloadBean();
                    
                    aFileToDownload.ServerPath = em.HTTPSHelloServerName + "SSClientCommon/" + tempNav.Value.Trim();
                    tempNav.MoveToNext();
                    aFileToDownload.LocalPath = PathExpander.getExpandedPath(tempNav.Value);

                    //We must verify that the path is an absolute path and not a relative path
                    if (absPathRegex.IsMatch(aFileToDownload.LocalPath))
                    {
                        logger.Logger.Log(Level.Info, "(DownloadInfo) Server-> " + aFileToDownload.ServerPath + "\nLocalPath-> " + aFileToDownload.LocalPath);

                        fileList.Add(aFileToDownload);
                    }
                    else
                    {
                        logger.Logger.Log(Level.Severe, aFileToDownload.LocalPath + " is not a valid absolute path, it won't be downloaded.");
                    }
                }
            }

			
            iterator = nav.Select(UDF_PROPERTY_PATH);
            while (iterator.MoveNext())
            {
                // Each Property node holds the name in its first child and the value in the next
                // sibling. A repeated name, including one equal to HelloClientLevel queued from
                // NewVersion, makes Hashtable.Add throw.
                XPathNavigator tempNav = iterator.Current.Clone();
                if (tempNav.MoveToFirstChild())
                {
                    string propertyName = null;
                    string propertyValue = null;

                    propertyName = tempNav.Value;
                    tempNav.MoveToNext();
                    propertyValue = tempNav.Value;

                    logger.Logger.Log(Level.Info, "Property found in the UDF-> " + propertyName + ", Value to set-> " + propertyValue);
                    if (this.propertiesHashTable == null)
                    {
                        this.propertiesHashTable = new Hashtable();
                    }
                    this.propertiesHashTable.Add(propertyName, propertyValue);
                }
            }

            iterator = nav.Select(UDF_RESTART_PATH);
            while(iterator.MoveNext()) 
            {
                logger.Logger.Log(Level.Info, iterator.Current.Name + " -> " + iterator.Current.Value);                
                if(iterator.Current.Value == YES)
                {
                    logger.Logger.Log(Level.Info, "RESTART NEEDED-> The application must be restarted when the Hello process finishes.");
                    restartRequired = true;
                }
            }
        }

        /// <summary>
        /// Returns true when there is nothing to download or every file downloaded. It stops at the
        /// first Failed file, leaving files fetched before it in place, and treats any exception as
        /// failure.
        /// </summary>
        private bool DownloadFiles()
        {
            bool allFilesDownloaded = true;

            try
            {
                if (fileList == null)
                {
                    return true;
                }

                GeneralDownloader fileDownloader = new GeneralDownloader();

                foreach(FileToDownloadBean aFile in fileList)
                {
                    fileDownloader.Download(aFile);

                    //We need to know if we were able to download all the files successfully
                    if (aFile.Status == DownloadStatus.Failed)
                    {
                        //We don't need to download the other files in the list
                        allFilesDownloaded = false;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Logger.Log(Level.Severe, "An exception ocurred while downloading the files defined in the UDF", exc);
                allFilesDownloaded = false;
            }

            return allFilesDownloaded;
        }


        /// <summary>
        /// A non-numeric value makes int.Parse throw and ends the method early: later settings are
        /// not applied, the error is only logged, and the caller still downloads.
        /// </summary>
        private void SetHttpsHelloSettings(HttpsFileDownloader fd)
        {
            try
            {
                fd.BlockSize = int.Parse(em.HTTPSHelloBlockSize);
                fd.Certificates = em.HTTPSHelloDomains;
                fd.RetryLimit = int.Parse(em.HTTPSHelloRetryLimit);
                fd.RetryWaitTime = int.Parse(em.HTTPSHelloRetryWaitTime);
                fd.ConnectionSettingsHandler = new Tvsu.ConnectionSettings.ConnectionSettings();
                fd.Logger = logger.Logger;
                fd.UserAgent = HTTP_HELLO_IDENTIFIER;
            }
            catch (Exception exc)
            {
                logger.Logger.Log(Level.Severe, "An exception ocurred while reading HTTPSHello setting from the Environment Manager", exc);
            }
        }

        /// <summary>
        /// Applies each UDF property through SetEnvironmentManagerProperty; one failure is logged
        /// and the rest are still applied. Hashtable order is not defined, so properties are set in
        /// no particular order.
        /// </summary>
        private void UpdateProperties()
        {
            //Key: Property
            //Value: Value to set
            if(this.propertiesHashTable != null) {
                IDictionaryEnumerator propertiesEnumerator = this.propertiesHashTable.GetEnumerator();
                while (propertiesEnumerator.MoveNext()) {
                    String key = (String) propertiesEnumerator.Key;
                    String value = (String) propertiesEnumerator.Value;
                    try {
                        this.SetEnvironmentManagerProperty(key, value);
                    }
                    catch (Exception ex) {
                        this.logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "It was not possible to set '" + key + "' to '" + value + ".", ex);
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only when the file exists and every non-comment line sets a property. Lines
        /// are trimmed; blank lines and lines starting with # are skipped. Each line must split on
        /// '=' into exactly two parts: "A=B" works, "A=B=C" or "A" returns false. Properties set
        /// before a bad line stay set.
        /// </summary>
        private bool CheckForPropertiesFile()
        {
            if (File.Exists(HelloProcess.PROPERTIES_FILE))
            {
                StreamReader propertiesFileReader = null;
                try
                {
                    propertiesFileReader = new StreamReader(HelloProcess.PROPERTIES_FILE, true);
                    while (propertiesFileReader.Peek() != -1)
                    {
                        String configLine = propertiesFileReader.ReadLine().Trim();

                        //We need to filter comments and empty lines
                        if (!configLine.StartsWith("#") && configLine.Length > 0)
                        {                           
                            String[] propertyDetails = configLine.Split(PROPERTIES_PAIR_DELIMITER);
                            if (propertyDetails.Length != 2)
                            {                                                                
                                return false;
                            }

                            try
                            {
                                // Key and value are not trimmed separately, so "A = B" looks up a
                                // property named "A ".
                                SetEnvironmentManagerProperty(propertyDetails[0], propertyDetails[1]);
                            }
                            catch (Exception exc)
                            {
                                logger.Logger.Log(Level.Severe, "An error ocurred while setting a property from the test.properties file", exc);
                                return false;
                            }
                        }
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (propertiesFileReader != null)
                    {
                        // Runs on every path out of the try, including the early returns.
                        propertiesFileReader.Close();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets a public EnvironmentManager property by name through reflection; the name is
        /// case-sensitive. Names ending in Domains receive the value split on single spaces, e.g.
        /// "a b" gives {"a","b"} and two spaces give an empty element; others receive the string.
        /// An unknown name makes GetProperty return null, so SetValue throws a
        /// NullReferenceException that callers catch and log.
        /// </summary>
        private void SetEnvironmentManagerProperty(string Key, string Value)
        {
            string[] valueElements = null;
            if (Key.EndsWith("Domains"))
            {
                //This is a special case.  The Value for Domains must be an array
                //We are going to try to split it to see if it's an array
                valueElements = Value.Split(' ');
            }
             
            Type t = typeof(EnvironmentManager);
            PropertyInfo pi = t.GetProperty(Key);
            
            if (valueElements != null)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.Info, "Property-> " + Key + " is going to be updated with the values->" + valueElements);
                pi.SetValue(em, valueElements, null);                    
            }
            else
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.Info, "Property-> " + Key + " is going to be updated with the value->" + Value);
                pi.SetValue(em, Value, null);
            }
		
        }

		#region ccp
        /// <summary>
        /// Gets the Multi UI Language string value from registry
        /// For Windows XP and 2003
        /// </summary>
        private static string InternationalValue
        {
            get
            {
                // Read on every access; the value is the key for the language entry in the mapping
                // file.
                return Telrevex.Util.RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_USERS, HelloProcess.INTERNATIONAL_KEY, HelloProcess.SLANGUAGE_VALUE);
            }
        }

        /// <summary>
        /// Get the native language id  
        /// </summary>
        private static String GetNativeLCID()
        {
            // Stays 0 when the lookup fails or throws, and 0 is what then gets converted to a
            // NativeLanguage name.
            int nativeLCID = 0;

			#region CCP import
			//Windows vista native language ID retrieval
			uint MUI_LANGUAGE_ID = 0x4;
			// Combined with OR in the call below; with MUI_LANGUAGE_ID the API returns language
			// IDs as hexadecimal strings, which is why the buffer is parsed in base 16.
			uint MUI_MACHINE_LANGUAGE_SETTINGS = 0x400;
			StringBuilder pwszLanguagesBuffer = new StringBuilder(1024);

			ulong pulNumLanguages = 0;
			ulong pcchLanguagesBuffer = 1024;
			String strLanguageID = String.Empty;
			#endregion
			
            //See if this is Window XP
            if( System.Environment.OSVersion.Version.Major < 6 )
            {
				#region CCP import
				// Major version below 6 takes this path. Masking keeps the low 16 bits, e.g.
				// 0x12345 becomes 0x2345, and the decimal text parses back to 9029.
				strLanguageID = (GetSystemDefaultUILanguage() & (0xFFFF)).ToString();

				nativeLCID = Int32.Parse(strLanguageID);
				Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.Fine,
						"Get Native Language ID successfully, the LCID is:" + strLanguageID);
				#endregion
            }
            else
            {
                try
                {
					#region CCP import
					if (GetSystemPreferredUILanguages(  MUI_LANGUAGE_ID | MUI_MACHINE_LANGUAGE_SETTINGS, 
						ref pulNumLanguages, 
						pwszLanguagesBuffer, 
						ref pcchLanguagesBuffer) == true)
					{
						// A StringBuilder receives the buffer up to its first null character, so
						// only the first language ID is read; e.g. "1A2B" parses in base 16 to
						// 6699.
						strLanguageID = pwszLanguagesBuffer.ToString();

						nativeLCID = Convert.ToInt32(strLanguageID, 16);
						Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.Fine, 
                            "Get Native Language ID successfully, the LCID is:" + pwszLanguagesBuffer.ToString());
					}
					else
					{
						// nativeLCID keeps 0; SetLastError on the import makes GetLastWin32Error
						// return this call's error code.
						Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.Severe,
							"Get Native Language ID failed, the error code is:" + Marshal.GetLastWin32Error());
					}
					#endregion
                }
                catch (Exception ex)
                {
                    Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.Severe,
                        "An exception is occured when get native lanuage ID, the exception message is: "
                        + ex.Message, ex);
                    nativeLCID = 0;
                }
            }           

            // Enum.ToString returns the member name when nativeLCID matches one, otherwise the
            // number as text.
            return ((Telrevex.XmlPackageProcessor.NativeLanguage) nativeLCID).ToString();
        }

        /// <summary>
        /// Gets the native LCID in String format
        /// </summary>
        private static string NativeValue
        {
            get
            {

                // Each read calls the Windows API again; nothing is cached.
                return HelloProcess.GetNativeLCID();
                
            }
        }
		#endregion
        /// <summary>
        /// Delete the specific folder. If the folder isn't exist, do nothing.
        /// If catch exception when delete the folder, log the exception.
        /// </summary>
        private bool DeleteFolder(string folder) 
        {
            // Returns true only if the folder existed and was removed with all its contents;
            // errors are logged and give false.
            bool folderDeleted = false;
            try 
            {
                if (Directory.Exists(folder)) 
                {
                    Directory.Delete(folder, true);
                    folderDeleted = true;
                }
            }
            catch (Exception e) 
            {
                logger.Logger.Log(Level.Severe, "It was not possible to delete the folder " + folder + " because of the following error->" + e.Message, e);
            }

            return folderDeleted;
        }
        #endregion

        #region Main

        /// <summary>
        /// Console driver: prints the registry and API language values, then runs PreProcess, Start
        /// and PostProcess in order.
        /// </summary>
        private static void Main()
        {
            System.Console.WriteLine(HelloProcess.InternationalValue);
            System.Console.WriteLine(HelloProcess.NativeValue);

            HelloProcess hello = new HelloProcess();
            hello.PreProcess();
            hello.Start();
	    hello.PostProcess();
        }

        #endregion

		#region ccp import

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error report why a call returned false; the counts
		/// pass by reference and the buffer is filled as Unicode.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true, CharSet = CharSet.Unicode)]
		public static extern bool GetSystemPreferredUILanguages(uint dwFlags, 
			ref ulong pulNumLanguages, StringBuilder pwszLanguagesBuffer, 
			ref ulong pcchLanguagesBuffer);
		[DllImport("Kernel32.dll", SetLastError=true, CharSet = CharSet.Auto)]
		public static extern int GetSystemDefaultUILanguage();

		#endregion

    }
}
