/*
 * Runs one help-center repository check as a process. PreProcess rejects scheduler launches, an
 * undefined vendor, a disabled quest setting and malformed selection or package server URLs. Start
 * runs the egather lookup and the catalog work on two threads, then polls until the catalog thread
 * ends. The catalog thread downloads a descriptor XML named from the mtm and OS, but only when the
 * server reports it newer or it is missing locally. It reads the catalog location and SHA-256
 * checksum from that descriptor, downloads and verifies the catalog, keeps packages matching the
 * OS language and adds them to the session as Update objects. Failures are not thrown out of the
 * thread; they set exFlag and gex, which PostProcess rethrows, and otherwise PostProcess marks the
 * session CANDIDATE.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Remoting.Lifetime;
using System.Globalization;

using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.FileDownloader;
using Tvsu.Egather;

using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.Quest;
using Telrevex.ProxyAuthentication;

using Tvsu.Sdk.Event;
using Tvsu.Beans;
using Telrevex.Helpcenter.LocalRepository;
using System.Net.Sockets;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// The worker thread fills the fields in order: descriptor paths, then catalog paths and
    /// checksum, then descriptors, then updates. Each later step reads what an earlier one wrote,
    /// so the call order in LaunchHelpCenterProcess matters.
    /// </summary>
    public class HelpCenterQuestProcess : AbstractProcess
    {
        // ----------------------------- logger and environment -----------------
        private EnvironmentManager environment = EnvironmentManager.Instance;
        private TvsuLogger rendavanLogger = TvsuLogger.Instance;
        /// <summary>
        /// SetUpdates uses this base folder to build temporary download paths, keeping only their
        /// file name parts before it builds the final repository folder.
        /// </summary>
        private string sessionTemp = EnvironmentManager.GetAppDataFolder() + "session\\Repository\\";
        // -------
        private string mtm;
        /// <summary>
        /// GetCatalogDescriptorFileName fills these from the environment, so oslanguage stays null
        /// until the descriptor download step has run.
        /// </summary>
        private string os;
        private string oslanguage;
        private string clientLevel;
        private string[] certificates;
        // -------
        private ConnectionSettingsBean connection;


        //---- name of the process
        private readonly string ProcessName = "HelpCenterQuestProcess";
        /// <summary>
        /// Group name reported in every progress event and through GroupProcessName.
        /// </summary>
        private readonly string GROUPPROCESSNAME = "HelpCenterGroup";
        /// <summary>
        /// Display label passed to the folder delegate in PreProcess.
        /// </summary>
        private readonly string EVRITRA_HELP_CENTER = "Evritra Help Center";



        // process to launch the HelpCenter process
        private Thread launchHCP;
        //thread to contact egather server
        private Thread egatherThread;


        // url of catalog descritor file
        private string urlOfCatalogDescriptorFile;
        // local path of catalog descritor file
        private string localCatalogDescriptorFile;
        // url of catalog file
        private string urlOfCatalogFile;
        // local path of catalog file
        private string localCatalogFile;
        // crc of catalog file
        private string crcOfCatalogFile;

        // stores descriptors
        private SortedList descriptors;

        //stores the array of update fleshed upto its minimum capacity to be
        //made avaialbe as required
        private Update[] updates;
        /// <summary>
        /// Set by the egather thread; Start does not wait for that thread, so parser may still be
        /// null while the catalog thread runs.
        /// </summary>
        private EgatherParser parser;

        // exception to be thrown once we are done with our process
        private Exception gex;
        /// <summary>
        /// Set together with gex; PostProcess checks only this flag before rethrowing gex.
        /// </summary>
        private bool exFlag = false;

        /// <summary>
        /// The -1 defaults remain when the parameterless constructor is used; these values only
        /// feed the progress label.
        /// </summary>
        private int indexRep = -1;
        private int totalReps = -1;
        /// <summary>
        /// Stays null with the parameterless constructor, in which case PreProcess reports nothing.
        /// </summary>
        private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate;

        public HelpCenterQuestProcess()
        {

        }

        /// <summary>
        /// Used when several repositories are checked in turn; nIndex 2 and nTotal 5 give the label
        /// "&lt;name&gt; (2 of 5)".
        /// </summary>
        public HelpCenterQuestProcess(int nIndex, int nTotal, searchingFolderDelegate sfDelegate)
        {
            indexRep = nIndex;
            totalReps = nTotal;
            sfolderDelegate = sfDelegate;
        }

        /// <summary>
        /// Each check throws instead of returning, so the first failing condition decides the
        /// exception type. The disabled cases give HelpCenterServiceDisableException, and bad
        /// server URLs give their own exceptions.
        /// </summary>
        public override void PreProcess()
        {
            // Reports which repository is being searched before any check, so the label appears
            // even when the process is then disabled.
            if (sfolderDelegate != null)
                sfolderDelegate.Invoke(string.Format("{0} ({1} of {2})", EVRITRA_HELP_CENTER, indexRep, totalReps));

            //if the previous mode of execution is scheduler we do not launch the
            //HelpCenter(ApplicationLauncher) process
            string lastLaunchedArg = environment.LastLaunchedArgs.ToUpper(CultureInfo.InvariantCulture);
            // The arguments are upper-cased first, so an argument ending in "scheduler" in any
            // letter case disables the quest.
            if (lastLaunchedArg != null && lastLaunchedArg.EndsWith("SCHEDULER"))
            {
                rendavanLogger.Info("Quest to SUPPORTCENTER has been disabled with scheduler mode.");
                throw new HelpCenterServiceDisableException("Quest has been disable.");
            }

            //we do nothing if the vendor is not "Evritra"
            if (string.CompareOrdinal(environment.Vendor, "UNDEFINED") == 0)
            {
                // An ordinal match on "UNDEFINED" is the only vendor value rejected here; any
                // other value passes.
                throw new HelpCenterServiceDisableException("Quest is denied for non-Evritra systems.");
            }

            //we do nothing if there is no HelpCenter configured
            if (!(environment.ContactQuest.Equals("YES") == true))
            {
                // Equals is case-sensitive, so only the exact value "YES" lets the quest continue;
                // "yes" disables it.
                throw new HelpCenterServiceDisableException("Quest has been disabled.");
            }
            //we first validate the selection server
            try
            {
                // A URL is accepted only when "://" appears after at least one character and the
                // Uri constructor accepts it with a trailing slash. A value with no scheme is
                // turned into UriFormatException so both failures map to
                // HelpCenterInvalidServerException.
                if (environment.SelectionServer.IndexOf(Uri.SchemeDelimiter) > 0)
                {
                    Uri d = new Uri(environment.SelectionServer + "/");
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (UriFormatException)
            {
                throw new HelpCenterInvalidServerException();
            }
            //we then validate the HTTPpackage server

            try
            {
                // Same two-step validation for the package server, which SetUpdates later uses as
                // the base for every package URL.
                if (environment.HTTPSPackageServerName.IndexOf(Uri.SchemeDelimiter) > 0)
                {
                    Uri d = new Uri(environment.HTTPSPackageServerName + "/");
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (UriFormatException)
            {
                throw new PackageContentServerProtocolException();
            }

        }

        /// <summary>
        /// Blocks the caller, polling every 300 ms, until the catalog thread ends. The egather
        /// thread is started first but not waited on.
        /// </summary>
        public override void Start()
        {
            egatherThread = new Thread(new ThreadStart(LaunchEgather));
            egatherThread.Start();



            launchHCP = new Thread(new ThreadStart(LaunchHelpCenterProcess));
            launchHCP.Start();

            while (launchHCP.IsAlive)
            {
                System.Threading.Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Aborts both threads and records UserCancelException so the next PostProcess throws it.
        /// This overwrites any error the threads had already stored.
        /// </summary>
        public override void Cancel()
        {
            rendavanLogger.Info("Begin threads aborting, because of a cancel command at HelpCenterQuestProcess");

            if(launchHCP != null)
            {
                launchHCP.Abort();
            }
            if(egatherThread != null)
            {
                egatherThread.Abort();
            }

            rendavanLogger.Info("Threads aborted, because of a cancel command at HelpCenterQuestProcess");
            gex = new UserCancelException();
            exFlag = true;
        }

        public override void PostProcess()
        {
            if (exFlag)
            {
                throw gex;
            }

            // Reached only without an error flag; the session is marked CANDIDATE with whatever
            // UpdateResponse the catalog thread left.
            session.SessionState = Session.State.CANDIDATE;
        }

        override public IEvent progress
        {
            get
            {
                // A new event is built on each read. Progress is 0 until GetDescriptors finishes
                // its package loop and then 100, with nothing in between.
                CommonProcessEvent commonProcessEvent = new CommonProcessEvent();
                commonProcessEvent.Progress = Percentage;
                commonProcessEvent.ProcessName = processName;
                commonProcessEvent.GroupProcessName = GROUPPROCESSNAME;

                return commonProcessEvent;
            }
        }

        /// <summary>
        /// Written only by GetDescriptors, so it holds either 0 or 100.
        /// </summary>
        private int percentage = 0;
        private int Percentage
        {
            get
            {
                return percentage;
            }
            set
            {
                percentage = value;
            }
        }

        override public string processName
        {
            get
            {
                return ProcessName;
            }
        }

        override public string GroupProcessName
        {
            get
            {
                return GROUPPROCESSNAME;
            }
        }
        
        //-------------------------- Private methods -----------------------------
        private void LaunchHelpCenterProcess()
        {
            // The steps run in a fixed order because each one fills fields the next reads. The
            // descriptor download sets localCatalogDescriptorFile and oslanguage, the catalog
            // download sets localCatalogFile, parsing fills descriptors and SetUpdates fills
            // updates.
            try
            {
                rendavanLogger.Logger.Log(Level.Fine, "Launching HelpCenter");

                DownloadCatalogDescriptorFile();
				
                DownloadCatalogFile();

                //the catalog file does not exist, failure, do not need to check other
                if (localCatalogFile == null || !File.Exists(localCatalogFile))
                {
                    exFlag = true;
                    if (localCatalogFile == null)
                        rendavanLogger.Logger.Log(Level.Severe, "Debug Log: localCatalogFile is null");
                    else
                        rendavanLogger.Logger.Log(Level.Severe, "Debug Log: localCatalogFile doesn't exist");
                    gex = new CatalogNotFoundException();
                    // This Exception only carries control to the outer catch. Since gex is already
                    // set, that handler keeps CatalogNotFoundException instead of replacing it
                    // with DownloadException.
                    throw new Exception("Failed to download Catalog file.");
                }

                try
                {
                    //if oslanguage is null, then no available language pack
                    GetDescriptors(oslanguage);
                }
                catch (Exception ex)
                {
                    rendavanLogger.Logger.Log(Level.Severe, "Parse catalog file error: ", ex);
                    exFlag = true;
                    gex = new CatalogErrorException();
                    throw new Exception("Parse catalog descritor file failed!");
                }

                //adding the update to the session
                session.UpdateResponse = new ArrayList();
                // UpdateResponse has just been reset to an empty list, so a catalog with no
                // matching packages leaves an empty list in the session.
                if (descriptors != null && descriptors.Count > 0)
                {
                    SetUpdates(descriptors);

                    if (!exFlag)
                    {
                        foreach (Update u in updates)
                        {
                            session.UpdateResponse.Add(u);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the download and parse steps end here, so the thread never
                // ends with an unhandled exception from them.
                rendavanLogger.Severe("An error ocurred while contacting the help center", e);
                
                //Add the repository to failed repository list in order to aviod repeatedly waiting for failed reps (Proxy related)
                if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException || e is ProxyConnectionException)
                {
                    // A proxy failure marks SUPPORTCENTER in the shared failed-repository map,
                    // checking first so the key is added only once. The original proxy exception
                    // is kept as gex so the caller sees it unchanged.
                    if(!EnvironmentUtilities.FailedRepository.ContainsKey("SUPPORTCENTER"))
                        EnvironmentUtilities.FailedRepository.Add("SUPPORTCENTER", "SUPPORTCENTER");
                    exFlag = true;
                    gex = e;
                }
                else
                {
                    // For other failures, any more specific gex set by the failing step is kept;
                    // DownloadException is used only when nothing was stored.
                    if (gex == null)
                    {
                        exFlag = true;
                        gex = new DownloadException();
                    }
                }
            }
        }

        /// <summary>
        /// Only fetches the shared egather parser from EgatherManager into the parser field, on its
        /// own thread.
        /// </summary>
        private void LaunchEgather()
        {
            rendavanLogger.Logger.Log(Level.Fine, "Launching Egather");
            parser = EgatherManager.Egather;
        }

        /// <summary>
        /// Downloads the descriptor only when IfModifiedSince reports a newer server copy or no
        /// local copy exists. The server's last-modified time is stored in an HKLM registry value
        /// so the next run can compare against it. Failures set gex and exFlag and then throw.
        /// </summary>
        private void DownloadCatalogDescriptorFile()
        {
            // which catalog descriptor file are we interested in ??
            string catalogDescriptorFile = GetCatalogDescriptorFileName();
            Uri uri = new Uri(environment.SelectionServer + "/" + catalogDescriptorFile);
            urlOfCatalogDescriptorFile = uri.ToString();
            localCatalogDescriptorFile = System.IO.Path.Combine(EnvironmentManager.GetAppDataFolder(), "session\\" + catalogDescriptorFile);

            //downloader
            DownloadStatus downloadStatus;
            // A dtSince of MinValue makes any server time count as newer. dtActual stays MinValue
            // when no HEAD response was read, and then nothing is written back to the registry.
            DateTime dtSince = DateTime.MinValue;
            DateTime dtActual = DateTime.MinValue;
            string registryKey = @"SOFTWARE\Evritra\System Update\Preferences\UCSettings\Connection\";
            string registryName = "LastModifiedOfCatalog";

            string valueFromRegistry = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, registryKey, registryName);
            // If the stored value cannot be parsed it is ignored, and dtSince stays MinValue,
            // which forces a download.
            if (valueFromRegistry != null && valueFromRegistry != String.Empty)
            {
                try { dtSince = DateTime.Parse(valueFromRegistry); }
                catch { }
            }

            // IfModifiedSince is evaluated first so dtActual is filled even when the local file is
            // missing. The file check runs only when the server copy is not newer.
            if (IfModifiedSince(urlOfCatalogDescriptorFile, dtSince, ref dtActual) || !File.Exists(localCatalogDescriptorFile))
            {
                //we pull down the fresh catalog file..
                FileToDownloadBean fileBean = new FileToDownloadBean();
                fileBean.ServerPath = urlOfCatalogDescriptorFile;
                fileBean.LocalPath = localCatalogDescriptorFile;

                GeneralDownloader downloader = new GeneralDownloader();
                if (!downloader.Download(fileBean) || fileBean.Status == DownloadStatus.Failed)
                {
                    // On a DNS failure, a lookup of a fixed host name decides the error. A failed
                    // lookup means the machine seems offline (UnknownException); otherwise the
                    // server just could not be reached (DownloadException).
                    if (downloader.DnsResolveErrorFlag)
                    {
                        bool isDisconnect = false;
                        try
                        {
                            System.Net.Dns.GetHostByName("download.vendor.example");
                        }
                        catch (SocketException) 
                        {
                            isDisconnect = true;
                        }
                        catch (Exception) 
                        {
                            isDisconnect = true;
                        }
                        if (isDisconnect)
                        {
                            gex = new UnknownException("Seems it is disconnected from network.");
                        }
                        else
                        {
                            gex = new DownloadException();
                        }
                    }
                    else
                    {
                        rendavanLogger.Logger.Log(Level.Severe, "Debug Log: failed to download catalog descriptor file");
                        gex = new CatalogNotFoundException();
                    }
                    exFlag = true;
                    throw new Exception("Failed to download catalog descriptor file.");
                }
                // The timestamp is stored only after a successful download, because failures throw
                // above. A failed download therefore keeps the old value and is retried on the
                // next run.
                if (dtActual != DateTime.MinValue)
                {
                    RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, registryKey, registryName, dtActual);
                }
            }
        }

        /// <summary>
        /// Returns true or throws; no path returns false. A local catalog whose SHA-256 matches the
        /// descriptor checksum (compared case-insensitively) is reused without a download.
        /// Otherwise the catalog is downloaded and the hash is checked again.
        /// </summary>
        private bool DownloadCatalogFile()
        {
            if (!GetCatalogFileLocation(localCatalogDescriptorFile))
            {
                exFlag = true;
                rendavanLogger.Logger.Log(Level.Severe, "Debug Log: failed to GetCatalogFileLocation");
                gex = new CatalogNotFoundException();
                throw new Exception("Parse catalog descritor file failed!");
            }

            //if CRC check passed, no need to pull down the catalog again
            if (File.Exists(localCatalogFile)
                && String.Compare(CrcGenerator.GetSHA256Hash(localCatalogFile), crcOfCatalogFile, true) == 0)
            {
                return true;
            }

            FileToDownloadBean downloadBean = new FileToDownloadBean();
            downloadBean.ServerPath = urlOfCatalogFile;
            downloadBean.LocalPath = localCatalogFile;

            GeneralDownloader downloader = new GeneralDownloader();
            if (!downloader.Download(downloadBean) || downloadBean.Status == DownloadStatus.Failed)
            {
                exFlag = true;
                rendavanLogger.Logger.Log(Level.Severe, "Debug Log: failed to download catalog file, fileBean.Status:" + downloadBean.Status.ToString());
                gex = new CatalogNotFoundException();
                throw new Exception("Failed to download catalog file.");
            }

            //check crc
            if (String.Compare(CrcGenerator.GetSHA256Hash(localCatalogFile), crcOfCatalogFile, true) == 0)
            {
                return true;
            }
            else
            {
                // A descriptor with no checksum element leaves crcOfCatalogFile null. The
                // comparison then does not return 0 for a non-null hash, so such a run downloads
                // the catalog and still ends here.
                exFlag = true;
                gex = new CatalogErrorException("CRC Match Failed");
                throw new Exception("The downloaded Catalog file did not pass checksum validation.");
            }
        }

        /// <summary>
        /// Maps QOS to a short platform tag, with unknown OS names becoming "Undefined". As a side
        /// effect it copies mtm, OS language, client level and domains from the environment into
        /// fields used by later steps.
        /// </summary>
        private string GetCatalogDescriptorFileName()
        {
            // ------------------- determine the os -------------------
            string platformStr = null;

            switch (environment.QOS)
            {
                case "Windows XP":
                    platformStr = "WinXP";
                    break;

                case "Windows Vista":
                    platformStr = "WinVista";
                    break;

                case "Windows 7":
                    platformStr = "Win7";
                    break;

                case "Windows 8":
                    platformStr = "Win8";
                    break;

                default:
                    platformStr = "Undefined";
                    break;
            }
            // ------------------- determine the os -------------------
            mtm = environment.MTM;
            oslanguage = environment.QOSLang;
            clientLevel = environment.ClientLevel;
            certificates = environment.Domains;

            // A 5-character mtm is used trimmed in full; otherwise the first 4 characters after
            // trimming are used. For example, mtm "1234XYZ" on Windows 7 gives
            // "1234_Win7_DESC.xml", and a trimmed mtm shorter than 4 characters makes Substring
            // throw.
            if (mtm.Length == 5)
            {
                return string.Format("{0}_{1}_DESC.xml", mtm.Trim(), platformStr);
            }
            return string.Format("{0}_{1}_DESC.xml", mtm.Trim().Substring(0, 4), platformStr);
        }

        /// <summary>
        /// Scans the whole descriptor for "location" and "checksum" elements; if several appear,
        /// the last of each wins. On any error it clears the three catalog fields and returns
        /// false. That includes a descriptor with no location, where IndexOf on the null value
        /// throws.
        /// </summary>
        private bool GetCatalogFileLocation(string catalogDescriptorFile)
        {
            try
            {
                string catalogFileLocation = null;
                string crc = null;

                using (XmlTextReader reader = new XmlTextReader(catalogDescriptorFile))
                {
                    // With no resolver, external entities and DTDs referenced by the descriptor
                    // are not fetched.
                    reader.XmlResolver = null;
                    // readfirst child..
                    while (reader.Read())
                    {
                        if (reader.Name == "location")
                        {
                            catalogFileLocation = reader.ReadString().Trim();
                        }
                        if (reader.Name == "checksum")
                        {
                            crc = reader.ReadString().Trim();
                        }
                    }
                }

                crcOfCatalogFile = crc;

                // The location can take three forms: a file URI, an absolute URL with another
                // scheme, or a relative path.
                if (catalogFileLocation.IndexOf(Uri.SchemeDelimiter) > -1)
                {
                    Uri uri = new Uri(catalogFileLocation);
                    if (uri.Scheme == Uri.UriSchemeFile)
                    {
                        string rmFile = catalogFileLocation.Substring("file://".Length).TrimStart('/');
                        string rmFileName = Path.GetFileName(rmFile.Replace("/", @"\"));
                        urlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + "/"), rmFile).ToString();
                        localCatalogFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), "session\\" + rmFileName);
                    }
                    else
                    {
                        // A URL with any other scheme is downloaded as given; only its last path
                        // segment names the local copy.
                        urlOfCatalogFile = catalogFileLocation;
                        localCatalogFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), "session\\" + Path.GetFileName(catalogFileLocation));
                    }
                }
                else
                {
                    if (catalogFileLocation.StartsWith("/"))
                    {
                        catalogFileLocation = catalogFileLocation.TrimStart('/');
                    }
                    urlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + "/"), catalogFileLocation).ToString();
                    localCatalogFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), "session\\" + Path.GetFileName(catalogFileLocation));
                }

                rendavanLogger.Info(string.Format("Catalog file server path = {0}, local path = {1}, CRC = {2}", urlOfCatalogFile, localCatalogFile, crcOfCatalogFile));

                return true;
            }
            catch (Exception e)
            {
                localCatalogFile = null;
                urlOfCatalogFile = null;
                crcOfCatalogFile = null;
                rendavanLogger.Severe("Failed to parse the Catalog Descriptor file.", e);
            }

            return false;
        }

        /// <summary>
        /// Sends a HEAD request through the default proxy, adding the stored proxy credentials when
        /// a proxy user is set. It records the server Last-Modified in UTC and returns whether that
        /// time is later than dtSince. Exceptions other than WebException are not caught here; they
        /// reach the outer handler in LaunchHelpCenterProcess.
        /// </summary>
        private bool IfModifiedSince(string url, DateTime dtSince, ref DateTime dtActual)
        {
            bool isModified = true;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                WebProxy myProxy = WebProxy.GetDefaultProxy();
                if (ProxyAuthenticator.Proxy_user != string.Empty)
                {
                    myProxy.Credentials = new NetworkCredential(ProxyAuthenticator.Proxy_user, ProxyAuthenticator.Proxy_password);
                }
                request.Proxy = myProxy;
                request.AllowAutoRedirect = true;
                request.UserAgent = environment.HTTPCustomHeader;
                request.Method = "HEAD";
                request.KeepAlive = false;
                response = (HttpWebResponse)request.GetResponse();
                if (response != null)
                {
                    dtActual = response.LastModified.ToUniversalTime();
                    // The comparison is strict, so a dtSince of 10:00 UTC and a Last-Modified of
                    // 10:00 UTC count as not modified.
                    isModified = DateTime.Compare(response.LastModified.ToUniversalTime(), dtSince) > 0;
                }
            }
            catch (WebException ex)
            {
                rendavanLogger.Logger.Log(Level.Severe, "Debug Log: exception in IfModifiedSince message:" + ex.Message);
                if (ex.StackTrace != null) rendavanLogger.Logger.Log(Level.Severe, "Debug Log: exception in IfModifiedSince:" + ex.StackTrace + " exception:" + ex.Message);
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.StackTrace != null) rendavanLogger.Logger.Log(Level.Severe, "Debug Log: exception in IfModifiedSince interexception stacktrace:" + ex.InnerException.StackTrace);
                    rendavanLogger.Logger.Log(Level.Severe, "Debug Log: exception in IfModifiedSince:" + ex.InnerException);
                }
                // A 304 reported through the exception means not modified. Any other WebException
                // is only logged and falls through with isModified still true, so the caller
                // downloads.
                HttpWebResponse webResp = (HttpWebResponse)ex.Response;
                if (webResp != null && webResp.StatusCode == HttpStatusCode.NotModified)
                {
                    return false;
                }
            }
            finally
            {
                if (response != null) response.Close();
            }
            return isModified;
        }

        /// <summary>
        /// Expects a fixed catalog layout. The first top-level node carries the package count in
        /// its first attribute, and its next sibling holds the packages. Each package has children
        /// location, category, oslangs and checksum in that order, and any other order throws
        /// CatalogErrorException.
        /// </summary>
        private void GetDescriptors(string osLang)
        {
            descriptors = new SortedList();

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = null;
            XPathDocument doc;
            using (XmlReader catalogReader = XmlReader.Create(localCatalogFile, settings))
            {
                doc = new XPathDocument(catalogReader);
            }
            XPathNavigator nav = doc.CreateNavigator();

            nav.MoveToFirstChild();//entitlement
            XPathNavigator newNav1 = nav.Clone();
            newNav1.MoveToFirstAttribute();//attribute
            // Int32.Parse throws on a non-numeric attribute, which the caller reports as
            // CatalogErrorException. Beyond the early return for 0, the count does not limit the
            // loop, which walks every package node.
            int count = Int32.Parse(newNav1.Value);
            rendavanLogger.Logger.Log(Level.Fine, "Package count: " + count.ToString());
            // With zero packages, descriptors stays empty and Percentage stays 0.
            if (count == 0)
            {
                return;
            }
            nav.MoveToNext();//next node catalog
            nav.MoveToFirstChild();//first child package

            // index counts every package node, including skipped ones, so keys can have gaps, e.g.
            // 0, 2, 3 when package 1 lacks the language. SetUpdates reads by position, so the gaps
            // only affect the order.
            int index = -1;
            descriptors.Clear();

            do
            {
                index++;
                XPathNavigator newNav = nav.Clone();
                Descriptor descriptor = new Descriptor();

                newNav.MoveToFirstChild();
                if (newNav.Name != "location")
                {
                    throw new CatalogErrorException();
                }
                descriptor.Url = newNav.Value.Trim();

                //skip category info
                newNav.MoveToNext();
                if (newNav.Name != "category")
                {
                    throw new CatalogErrorException();
                }

                //processing OSLanguage
                newNav.MoveToNext();
                if (newNav.Name != "oslangs")
                {
                    throw new CatalogErrorException();
                }
                //The OS language may support multiple language.
                if (newNav.HasChildren)
                {
                    bool findIt = false;
                    if (newNav.MoveToFirstChild())
                    {
                        do
                        {
                            // Languages match case-insensitively, and a package listing "JA" also
                            // matches an OS language of "JP".
                            if (String.Compare(newNav.Value.Trim(), osLang, true) == 0
                                || newNav.Value.Trim().ToUpper() == "JA" && osLang.ToUpper() == "JP")
                            {
                                findIt = true;
                                // Moving back to the oslangs element lets the next MoveToNext
                                // reach checksum. When nothing matches, the navigator is left on
                                // the last child, but that package is skipped anyway.
                                newNav.MoveToParent();
                                break;
                            }

                        } while (newNav.MoveToNext());
                    }
                    if (!findIt)//not find, continue next package
                    {
                        // In a do-while, continue jumps to the loop condition, so nav.MoveToNext
                        // still advances to the next package.
                        continue;
                    }
                }//end

                //processing checksum
                newNav.MoveToNext();
                if (newNav.Name != "checksum")
                {
                    throw new CatalogErrorException();
                }
                descriptor.SHA256 = newNav.Value.Trim();

                //These items are meaningless for helpcenter, we create a placeholder
                descriptor.FileName = "PlaceHolder";
                descriptor.FileDescription = "PlaceHolder";
                descriptor.Version = "1.0.0.0";
                descriptor.ReleaseDate = "2011-1-1";
                // SetUpdates copies this size into XMLFileSize, so every update reports 4096.
                descriptor.Size = 4096;
                descriptor.Mode = "ASCII";

                descriptors.Add(index, descriptor);
            } while (nav.MoveToNext());//end while

            Percentage = 100;

            rendavanLogger.Logger.Log(Level.Fine, "Finish Processing the catalog file.");
        }


        /// <summary>
        /// Builds one Update per descriptor, in list order. Each update gets a server folder URL, a
        /// local folder under session\Repository named after the package file with "_2_.xml"
        /// removed, the package server as repository and the descriptor's SHA-256.
        /// </summary>
        private void SetUpdates(SortedList list)
        {
            updates = new Update[list.Count];

            string repository = environment.HTTPSPackageServerName;
            string packRepLocation = string.Empty;

            for (int i = 0; i < list.Count; i++)
            {
                Update up = new Update();

                Descriptor aDescriptor = (Descriptor)list.GetByIndex(i);

                try
                {
                    // The three URL forms mirror GetCatalogFileLocation, but relative and file
                    // forms resolve against the package server, not the selection server.
                    if (aDescriptor.Url.IndexOf(Uri.SchemeDelimiter) > -1)
                    {
                        Uri uri = new Uri(aDescriptor.Url);
                        if (uri.Scheme == Uri.UriSchemeFile)
                        {
                            // its an absolute file uri...

                            string downLoadPath = sessionTemp + aDescriptor.Url.Substring("file://".Length).TrimStart('/').Replace("/", @"\");
                            up.FileName = Path.GetFileName(downLoadPath);

                            packRepLocation = downLoadPath.Substring(downLoadPath.LastIndexOf(@"\") + 1);
                            packRepLocation = packRepLocation.Replace("_2_.xml", "");
                            packRepLocation = EnvironmentManager.GetAppDataFolder() + @"session\Repository\" + packRepLocation + @"\";
                            packRepLocation = packRepLocation.Replace(@"\\", @"\");
                            up.LocalPath = packRepLocation;

                            string descriptorUrl = new Uri(new Uri(repository + "/"), aDescriptor.Url.Substring("file://".Length).TrimStart('/')).ToString();
                            up.ServerURL = descriptorUrl.Substring(0, descriptorUrl.LastIndexOf("/") + 1);


                        }
                        else
                        {
                            // full qualified url
                            string downLoadPath = sessionTemp + uri.AbsolutePath.Replace("/", @"\");

                            up.FileName = Path.GetFileName(downLoadPath);

                            packRepLocation = downLoadPath.Substring(downLoadPath.LastIndexOf(@"\") + 1);
                            packRepLocation = packRepLocation.Replace("_2_.xml", "");
                            packRepLocation = EnvironmentManager.GetAppDataFolder() + @"session\Repository\" + packRepLocation + @"\";
                            packRepLocation = packRepLocation.Replace(@"\\", @"\");
                            up.LocalPath = packRepLocation;

                            // An absolute URL keeps its own host; only its folder part, up to the
                            // last "/", becomes ServerURL.
                            up.ServerURL = uri.ToString().Substring(0, uri.ToString().LastIndexOf("/") + 1);
                        }
                    }
                    else
                    {
                        // a partial url...

                        // remove Leading
                        if (aDescriptor.Url.StartsWith("/"))
                        {
                            // Leading slashes are removed so the combine keeps the package server
                            // path. This also rewrites the Url of the descriptor held in the list.
                            aDescriptor.Url = aDescriptor.Url.TrimStart('/');
                        }

                        string downLoadPath = sessionTemp + aDescriptor.Url.Replace("/", @"\");


                        up.FileName = Path.GetFileName(downLoadPath);
                        up.LocalPath = downLoadPath.Substring(0, downLoadPath.LastIndexOf(@"\") + 1);

                        packRepLocation = downLoadPath.Substring(downLoadPath.LastIndexOf(@"\") + 1);
                        packRepLocation = packRepLocation.Replace("_2_.xml", "");
                        packRepLocation = EnvironmentManager.GetAppDataFolder() + @"session\Repository\" + packRepLocation + @"\";
                        packRepLocation = packRepLocation.Replace(@"\\", @"\");
                        up.LocalPath = packRepLocation;

                        // For "p/q/abc_2_.xml", the folder "p/q/" is resolved against the package
                        // server. A Url with no "/" gives an empty relative part, so ServerURL
                        // becomes the package server root with a trailing slash.
                        up.ServerURL = new Uri(new Uri(repository + "/"), aDescriptor.Url.Substring(0, aDescriptor.Url.LastIndexOf("/") + 1)).ToString();
                    }
                }
                catch (Exception)
                {
                    // If building paths fails for one descriptor, that update gets placeholder
                    // values instead of aborting the loop. This keeps every slot of updates
                    // filled, since LaunchHelpCenterProcess copies all of them.
                    up.FileName = "NonExist.foo";
                    up.LocalPath = sessionTemp + @"NonExist\";
                    up.ServerURL = repository + "/";
                }

                up.XMLFileSize = aDescriptor.Size;
                up.RepositoryLocation = repository;
                up.XMLSHA256 = aDescriptor.SHA256;
                updates[i] = up;
                rendavanLogger.Info(i + ".- " + updates[i].FileName + "Path: " + updates[i].LocalPath);
            }
        }

    }
}
