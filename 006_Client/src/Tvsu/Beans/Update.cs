/*
 * Wraps one update package descriptor loaded from an XML description file and turns it into the
 * values the rest of the client uses. Those values are the localized title, summary and URL, the
 * install and manual-install commands for the current language, the version detected on this
 * machine, and FileToDownloadBean lists for installers, readmes, licenses, extras and the
 * descriptor itself. The path constructor loads the XML through PackageProcessor, picks a schema
 * file by descriptor version and splits the path into LocalPath and FileName; callers set
 * ServerURL, RepositoryType and RepositoryLocation, which GetFiles then combines with each file
 * entry. Language choices prefer NlsResources.Instance.LanguageForReadmeAndLicense (or an
 * EnvironmentManager.Instance.NLSOSLang match for URL and Summary) and fall back to the element's
 * declared default. Persistence goes through a custom ISerializable pair that writes named entries
 * and reads them back by reflection.
 */
namespace Tvsu.Beans {
    using System;
    using System.IO;
    using System.Text;
    using System.Reflection;
    using System.Xml.Schema;
    using System.Collections;
    using Tvsu.Environment;
    using Tvsu.Gur;
    using Tvsu.Util;
    using Telrevex.XmlPackageProcessor;
    using Telrevex.FileDownloader;
    using System.Runtime.Serialization;
    using StringUtilities = Telrevex.Util.StringUtilities;
    using NlsResources = Tvsu.Nls.NlsResources;

     // VERSION 5.1.0.1 
    [Serializable]
    public class Update : ISerializable {
        #region Private Variables
        /// <summary>
        /// Assigned only by the path constructor; GetObjectData writes no entry for it, so after
        /// deserialization it keeps its null initializer.
        /// </summary>
        [NonSerialized]
        PackageProcessor packageProcessor = null;

        /// <summary>
        /// Created on demand by LoadUpdateDetector or LoadUpdateCoreqs, or assigned through
        /// Detector; it has no serialized entry, so a deserialized instance starts without one.
        /// </summary>
        [NonSerialized]
        UpdateDetector detector = null;


        private UpdateStatus status;
        private PackageElement packageElement;
        private long deferredDate;
        private string fileName = null;
        private string serverURL = null;
        private string localPath = null;
        /// <summary>
        /// Static, so a single value is shared by every Update instance; setting Language anywhere
        /// changes it for all of them.
        /// </summary>
        private static string language = null;
        private string title = null;
        /// <summary>
        /// Cache written by the InstalledVersion getter whenever a detection entry yields a
        /// version; if no entry does, the earlier value stays and is returned again.
        /// </summary>
        private String installedVersion = null;
        /// <summary>
        /// Schema file names that the path constructor appends to
        /// EnvironmentManager.InstallDirectory according to the descriptor version.
        /// </summary>
        private const String SCHEMA229 = "PCDSchema2_29.xsd";
        private const String SCHEMA230 = "PCDSchema2_30.xsd";
        private const String SCHEMA230X = "PCDSchema2_30X.xsd";
        /// <summary>
        /// Starts true; when set false, LicenseAvailable reports false whatever license files the
        /// package lists.
        /// </summary>
        private Boolean displayLicense = true;
        private long installDate;
        /// <summary>
        /// Size and SHA256 of the descriptor XML, copied by GetXmlDescriptorFile into the bean's
        /// Size and CRC slots.
        /// </summary>
        private long xMLFileSize;
        private String xMLSHA256;
        private RepositoryTypes repositoryType;
        /// <summary>
        /// Copied into every FileToDownloadBean built by GetFiles and GetXmlDescriptorFile.
        /// </summary>
        private String repositoryLocation = String.Empty;
        /// <summary>
        /// Excluded from serialization and has no entry in GetObjectData, so it reads false again
        /// after deserialization.
        /// </summary>
        [NonSerialized]
        private Boolean isSpecified = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Package null, so members that read Package (Id, Title, InstalledVersion's
        /// detection, the file lists) fail until Package is assigned.
        /// </summary>
        public Update() {
            this.Status = UpdateStatus.CANDIDATE;
        }
        /// <summary>
        /// Same as the default constructor, but also records the repository type, which decides
        /// whether extract commands and ALLFILES/BOTH downloads are produced.
        /// </summary>
        public Update(RepositoryTypes type) {
            this.Status = UpdateStatus.CANDIDATE;
            this.RepositoryType = type;
        }

        /// <param name="path">UpdateDescription.xml path</param>
        public Update(String path) {
            // File must be set before LoadFromFile, because the load reads the descriptor from
            // that path; Package is only available after the load.
            this.packageProcessor = new PackageProcessor();
            this.packageProcessor.File = path;
            this.packageProcessor.LoadFromFile();

            this.Status = UpdateStatus.CANDIDATE;
            String schema;
            // ToUpper lets a lowercase "230x" match the "230X" case; "200" and "229" share the
            // same schema, and any other version leaves an empty name, so Schema becomes the
            // install directory alone.
            switch (this.packageProcessor.Package.PCDDescriptorVersion.ToUpper()) {
                case "200":
                    schema = SCHEMA229;
                    break;
                case "229":
                    schema = SCHEMA229;
                    break;
                case "230":
                    schema = SCHEMA230;
                    break;
                case "230X":
                    schema = SCHEMA230X;
                    break;
                default:
                    schema = "";
                    break;
            }

            // Plain concatenation with no separator: with InstallDirectory "C:\App\" and version
            // "230", Schema becomes "C:\App\PCDSchema2_30.xsd".
            packageProcessor.Schema = EnvironmentManager.InstallDirectory + schema;
            this.Package = this.packageProcessor.Package;
            // LocalPath keeps the trailing backslash; for "C:\repo\pkg\desc.xml" it is
            // "C:\repo\pkg\" and FileName is "desc.xml". The path must contain a backslash, since
            // with none LastIndexOf returns -1 and the Substring(0, -1) call on the next line
            // throws.
            this.LocalPath = path.Substring(0, path.LastIndexOf("\\") + 1);
            // Length works out as path.Length minus the index of the last backslash minus one,
            // i.e. everything after that backslash.
            this.FileName = path.Substring(path.LastIndexOf("\\") + 1, ((path.Length) - (path.Substring(0, path.LastIndexOf("\\")).Length)) - 1);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Field initializers run before this body, so any field DeSerialize cannot fill keeps its
        /// initializer value (for example displayLicense true, repositoryLocation empty).
        /// </summary>
        public Update(SerializationInfo info, StreamingContext context) {
            this.DeSerialize(info, context, this);
        }

        /// <summary>
        /// Reads every public and non-public instance field of obj's runtime type and looks up an
        /// entry with the same name; a field with no entry, such as packageProcessor, detector or
        /// isSpecified, makes GetValue throw, and the empty catch skips it so it keeps its current
        /// value.
        /// </summary>
        public void DeSerialize(SerializationInfo info, StreamingContext context, Object obj) {
            FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo field in fields) {
                try {
                    String name = field.Name;
                    Object fieldValue = info.GetValue(name, field.FieldType);
                    field.SetValue(obj, fieldValue);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Entry keys match the field names exactly, which DeSerialize relies on; renaming a field
        /// without renaming its key here means its value is no longer restored.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("status", this.status);
            info.AddValue("packageElement", this.packageElement);
            info.AddValue("deferredDate", this.deferredDate);
            info.AddValue("fileName", this.fileName);
            info.AddValue("serverURL", this.serverURL);
            info.AddValue("localPath", this.localPath);
            info.AddValue("language", Update.language);
            info.AddValue("title", this.title);
            info.AddValue("installedVersion", this.installedVersion);
            info.AddValue("SCHEMA229", SCHEMA229);
            info.AddValue("SCHEMA230", SCHEMA230);
            info.AddValue("SCHEMA230X", SCHEMA230X);
            info.AddValue("displayLicense", this.displayLicense);
            info.AddValue("installDate", this.installDate);
            info.AddValue("xMLFileSize", this.xMLFileSize);
            info.AddValue("xMLSHA256", this.xMLSHA256);
            info.AddValue("repositoryType", this.repositoryType);
            info.AddValue("repositoryLocation", this.repositoryLocation);
        }
        #endregion

        #region Properties
        public Boolean IsSpecified {
            get { return this.isSpecified; }
            set { this.isSpecified = value; }
        }

        /// <summary>
        /// Read straight from the package element, so it throws NullReferenceException when Package
        /// has not been set.
        /// </summary>
        public String Id {
            get { return this.packageElement.Id; }
        }

        /// <summary>
        /// Normally filled lazily by LoadUpdateDetector or LoadUpdateCoreqs; the getter does not
        /// create one.
        /// </summary>
        public UpdateDetector Detector {
            get { return this.detector; }
            set { this.detector = value; }
        }

        public UpdateStatus Status {
            set { this.status = value; }
            get { return this.status; }
        }

        public PackageElement Package {
            get {
                return this.packageElement;
            }
            set {
                this.packageElement = value;
            }
        }

        public String RepositoryLocation {
            get { return repositoryLocation; }
            set { this.repositoryLocation = value; }
        }

        public long DeferredDate {
            get {
                return deferredDate;
            }
            set {
                deferredDate = value;
            }
        }

        public String FileName {
            get {
                return this.fileName;
            }
            set {
                this.fileName = value;
            }
        }

        public String ServerURL {
            get {
                return this.serverURL;
            }
            set {
                this.serverURL = value;
            }
        }

        public String LocalPath {
            get {
                return this.localPath;
            }
            set {
                this.localPath = value;
            }
        }

        public static String Language {
            get {
                return language;
            }
            set {
                language = value;
            }
        }

        /// <summary>
        /// Picks the detection list by DetectVersion.Type, tries each entry in order, writes any
        /// detected version back into that descriptor entry and stops at the first entry whose
        /// Version is non-empty. An entry whose descriptor already carried a Version also counts
        /// even if detection fails. Any exception, such as a missing DetectVersion, makes the
        /// getter return null.
        /// </summary>
        public String InstalledVersion {
            get {
                try {
                    DetectVersionElement detectVersion = this.Package.DetectVersion;
                    // These two flags are passed as the first and second attempt to the 64-bit
                    // file lookup and the registry lookup: false first, then true if the first
                    // call returns false.
                    Boolean is64Bit = false;
                    Boolean is32Bit = true;
                    switch ((int)this.Package.DetectVersion.Type) {
                        case (int)DetectVersionType.FILE:
                            // On a 64-bit OS both lookups are tried per file; otherwise only
                            // GetVersionByFile32 is called once.
                            if (Wow64.Is64bitOS) {
                                for (int i = 0; i < detectVersion.DetectFileVersion.Length; i++) {
                                    StringBuilder version = new StringBuilder();
                                    // FilePath may hold %TOKEN% fragments, so Substitute expands
                                    // them before the lookup.
                                    String filePath = Update.Substitute(detectVersion.DetectFileVersion[i].FilePath);
                                    if (VersionUtilities.GetVersionByFile64(is64Bit, filePath, version)) {
                                        detectVersion.DetectFileVersion[i].Version = version.ToString();
                                    } else if (VersionUtilities.GetVersionByFile64(is32Bit, filePath, version)) {
                                        detectVersion.DetectFileVersion[i].Version = version.ToString();
                                    }
                                    if (detectVersion.DetectFileVersion[i].Version != null && detectVersion.DetectFileVersion[i].Version.Length > 0) {
                                        this.installedVersion = this.Package.DetectVersion.DetectFileVersion[i].Version;
                                        break;
                                    }
                                }
                            } else {
                                for (int i = 0; i < detectVersion.DetectFileVersion.Length; i++) {
                                    StringBuilder version = new StringBuilder();
                                    String filePath = Update.Substitute(detectVersion.DetectFileVersion[i].FilePath);
                                    if (VersionUtilities.GetVersionByFile32(filePath, version)) {
                                        detectVersion.DetectFileVersion[i].Version = version.ToString();
                                    }
                                    if (detectVersion.DetectFileVersion[i].Version != null && detectVersion.DetectFileVersion[i].Version.Length > 0) {
                                        this.installedVersion = this.Package.DetectVersion.DetectFileVersion[i].Version;
                                        break;
                                    }
                                }
                            }
                            break;
                        case (int)DetectVersionType.INF:
                            // INF detection uses the entry's PnPID; there is no second attempt, so
                            // a failed lookup leaves the entry's existing Version in place.
                            for (int i = 0; i < detectVersion.DetectInfVersion.Length; i++) {
                                StringBuilder version = new StringBuilder();
                                String PnPID = detectVersion.DetectInfVersion[i].PnPID;
                                if (VersionUtilities.GetVersionByPnPID(PnPID, version)) {
                                    detectVersion.DetectInfVersion[i].Version = version.ToString();
                                }
                                if (detectVersion.DetectInfVersion[i].Version != null && detectVersion.DetectInfVersion[i].Version.Length > 0) {
                                    this.installedVersion = detectVersion.DetectInfVersion[i].Version;
                                    break;
                                }

                            }
                            break;
                        case (int)DetectVersionType.REGISTRY:
                            // Registry detection tries the key and value name with the false flag
                            // first and falls back to the true flag, as the file branch does on
                            // 64-bit systems.
                            for (int i = 0; i < detectVersion.DetectRegistryVersion.Length; i++) {
                                StringBuilder version = new StringBuilder();
                                String registryKey = detectVersion.DetectRegistryVersion[i].Key;
                                String valueName = detectVersion.DetectRegistryVersion[i].ValueName;
                                if (VersionUtilities.GetVersionByReg(registryKey, valueName, is64Bit, version)) {
                                    detectVersion.DetectRegistryVersion[i].Version = version.ToString();
                                } else if (VersionUtilities.GetVersionByReg(registryKey, valueName, is32Bit, version)) {
                                    detectVersion.DetectRegistryVersion[i].Version = version.ToString();
                                }
                                if (detectVersion.DetectRegistryVersion[i].Version != null && detectVersion.DetectRegistryVersion[i].Version.Length > 0) {
                                    this.installedVersion = detectVersion.DetectRegistryVersion[i].Version;
                                    break;
                                }
                            }
                            break;
                    }

                    // Returns the cached field, so a type that matches no case or lists with no
                    // usable entry return whatever an earlier call or deserialization left there.
                    return installedVersion;
                } catch (Exception) {
                    return null;
                }
            }
        }

        public long DiskSpaceNeeded {

            get {
                return this.Package.DiskSpaceNeeded.Space;
            }
        }

        /// <summary>
        /// Sums Size over every installer entry with no language, PRELOAD or path filtering;
        /// installers of 1000 and 2500 give 3500, and a missing list gives 0.
        /// </summary>
        public long DownloadSize {
            get {
                long downloadSize = 0;
                if (this.Package.Files.Installers != null) {
                    foreach (FileElement file in this.Package.Files.Installers) {
                        downloadSize += file.Size;
                    }
                }
                return downloadSize;
            }
        }

        /// <summary>
        /// An entry matching LanguageForReadmeAndLicense is returned at once; an entry matching
        /// Title.Default is only remembered and the scan goes on, so a later exact match still
        /// wins. If neither matches, the previously cached title, possibly null, is returned.
        /// </summary>
        public String Title {
            get {
                for (int i = 0; i < this.Package.Title.Descs.Length; i++) {
                    if (StringUtilities.Compare(NlsResources.Instance.LanguageForReadmeAndLicense,
                        this.Package.Title.Descs[i].Id + "", true)) {
                        // Assigns the cache and returns it in one step so later calls that find no
                        // match still return this value.
                        return this.title = this.Package.Title.Descs[i].Value;
                    } else if (StringUtilities.Compare(
                        this.Package.Title.Default + "", this.Package.Title.Descs[i].Id + "", true)) {
                        this.title = this.Package.Title.Descs[i].Value;
                    }
                }
                return this.title;
            }
        }

        /// <summary>
        /// Returns null when the package declares no manual install. The extract command is omitted
        /// for PRELOAD repositories, and both commands are passed through PathExpander before use.
        /// </summary>
        public ManualInstallCommands GetManualInstallCommands {
            get {
                ManualInstallCommands manualInstall = null;

                if (this.Package.ManualInstall != null) {

                    manualInstall = new ManualInstallCommands();

                    if (this.Package.ExtractCommand != null && this.RepositoryType != RepositoryTypes.PRELOAD) {
                        manualInstall.ExtractCommand = PathExpander.getExpandedPath(this.Package.ExtractCommand.Command, true);
                    }
                    manualInstall.Type = Package.ManualInstall.Type;
                    CmdlineElement cmdCommand = this.ManualCmdlineElement;
                    manualInstall.ManualInstallCommand = PathExpander.getExpandedPath(cmdCommand.Command, true);
                    manualInstall.UserContext = cmdCommand.UserContext;
                }

                return manualInstall;
            }
        }

        /// <summary>
        /// Returns the first Cmdline whose Id string equals LanguageForReadmeAndLicense; otherwise
        /// the last one whose Id equals ManualInstall.Default, or null. For language "EN", Ids [DE,
        /// EN] and default DE, the EN entry is returned.
        /// </summary>
        private CmdlineElement ManualCmdlineElement {
            // Automatic multilingual deployment is not supported for batch level
            // Instead the mono language Default is considered
            get {
                CmdlineElement targetCmd = null;
                Language bestLangMatch = this.packageElement.ManualInstall.Default;
                foreach (CmdlineElement cmd in this.packageElement.ManualInstall.Cmdline) {
                    if (cmd.Id + "" == NlsResources.Instance.LanguageForReadmeAndLicense) {
                        return cmd;
                    } else if (cmd.Id == bestLangMatch) {
                        targetCmd = cmd;
                    }
                }
                return targetCmd;
            }
        }

        /// <summary>
        /// Returns null when the package has no Install element. RC and RCfailure are set so that
        /// only the one matching ReturnType is filled; any other ReturnType leaves both at their
        /// defaults. INF installs fill the INF fields, every other type fills InstallCommand and
        /// UserContext.
        /// </summary>
        public InstallCommands GetInstallCommands {
            get {
                InstallCommands installCommands = null;

                if (this.Package.Install != null) {
                    installCommands = new InstallCommands();

                    if (this.Package.ExtractCommand != null && this.RepositoryType != RepositoryTypes.PRELOAD) {
                        installCommands.ExtractCommand = PathExpander.getExpandedPath(this.Package.ExtractCommand.Command, true);
                    }
                    installCommands.LocalPath = this.LocalPath;
                    installCommands.Type = Package.Install.Type;
                    installCommands.ReturnType = Package.Install.ReturnType;
                    if (Package.Install.ReturnType == ReturnCodeType.RC) {
                        installCommands.RC = Package.Install.RC;
                        installCommands.RCfailure = null;
                    } else if (Package.Install.ReturnType == ReturnCodeType.RCFAILURE) {
                        installCommands.RCfailure = Package.Install.RCfailure;
                        installCommands.RC = null;
                    }
                    if (Package.Install.Type == InstallType.INF) {
                        INFCmdElement infCommand = this.InfLineElement;
                        installCommands.InfFile = PathExpander.getExpandedPath(infCommand.INFfile); // INF metod have no parameters
                        installCommands.Manufacturer = infCommand.MFG;
                        installCommands.DeviceDescriptors = infCommand.DeviceDesc;
                    } else {
                        CmdlineElement cmdCommand = this.CmdlineElement;
                        installCommands.InstallCommand = PathExpander.getExpandedPath(cmdCommand.Command, true);
                        installCommands.UserContext = cmdCommand.UserContext;
                    }
                }
                return installCommands;
            }
        }

        /// <summary>
        /// Same selection as ManualCmdlineElement, but over Install.Cmdline and Install.Default: an
        /// exact language match returns immediately, else the last default match, else null.
        /// </summary>
        private CmdlineElement CmdlineElement {
            // Automatic multilingual deployment is not supported for batch level
            // Instead the mono language Default is considered
            get {
                CmdlineElement targetCmd = null;
                Language bestLangMatch = this.packageElement.Install.Default;
                foreach (CmdlineElement cmd in this.packageElement.Install.Cmdline) {
                    if (cmd.Id + "" == NlsResources.Instance.LanguageForReadmeAndLicense) {
                        return cmd;
                    } else if (cmd.Id == bestLangMatch) {
                        targetCmd = cmd;
                    }
                }
                return targetCmd;
            }
        }

        private INFCmdElement InfLineElement {
            // Automatic multilingual deployment is not supported for batch level.
            // Instead the mono language Default is considered
            get {
                // Packages without INFCmd entries give null here before the language scan.
                if (this.packageElement.Install.INFCmd == null) { return null; }
                INFCmdElement[] cmds = this.packageElement.Install.INFCmd;
                Language bestLangMatch = this.packageElement.Install.Default;
                INFCmdElement targetCmd = null;

                // Exact language match returns at once; otherwise the last entry whose Id equals
                // Install.Default is kept.
                foreach (INFCmdElement cmd in cmds) {
                    if (cmd.Id + "" == NlsResources.Instance.LanguageForReadmeAndLicense) {
                        return cmd;
                    } else if (cmd.Id == bestLangMatch) {
                        targetCmd = cmd;
                    }
                }
                return targetCmd;
            }
        }

        /// <summary>
        /// True only when DisplayLicense is on and GetFiles yields at least one bean, so PRELOAD
        /// repositories with a BOTH or ALLFILES license list, or lists whose names all fail
        /// IsRelativeFileName, report no license.
        /// </summary>
        public Boolean LicenseAvailable {
            get {
                if (DisplayLicense == false) {
                    return false;
                }
                if (GetFiles(this.Package.Files.Licenses).Count > 0) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks File.Exists on each bean's ServerPath, so it can be true only when ServerURL is a
        /// file-system path; an http address never exists as a file, giving false.
        /// </summary>
        public Boolean IsReadmeExist {
            get {
                IList readmesToCheck = GetFiles(this.Package.Files.Readmes);
                foreach (FileToDownloadBean readmeFile in readmesToCheck) {
                    if (File.Exists(readmeFile.ServerPath)) {
                        return true;
                    }
                }
                return false;
            }
        }

        public long InstallDate {
            get {
                return installDate;
            }
            set {
                installDate = value;
            }
        }

        public long XMLFileSize {
            get {
                return xMLFileSize;
            }
            set {
                xMLFileSize = value;
            }
        }

        public String XMLSHA256 {
            get {
                return xMLSHA256;
            }
            set {
                xMLSHA256 = value;
            }
        }

        /// <summary>
        /// Missing Url gives an empty string. An entry accepted by LevelVersionParser.parseOsLang
        /// against the OS language ends the scan; otherwise the last entry matching Url.Default is
        /// kept.
        /// </summary>
        public String URL {
            get {

                if (this.Package.Url == null) { return String.Empty; }

                String urlLang = String.Empty;
                String urlDefault = String.Empty;
                for (int i = 0; i < this.Package.Url.Descs.Length; i++) {
                    if (LevelVersionParser.parseOsLang(this.Package.Url.Descs[i].Id + "",
                        EnvironmentManager.Instance.NLSOSLang)) {
                        urlLang = this.Package.Url.Descs[i].Desc;
                        break;
                    } else if (StringUtilities.Compare(this.Package.Url.Descs[i].Id + "",
                        this.Package.Url.Default + "", true)) {
                        urlDefault = this.Package.Url.Descs[i].Desc;
                    }
                }

                // A language match with an empty description falls back to the default description
                // rather than returning empty.
                if(urlLang.Length > 0){
                    return urlLang;
                }
                return urlDefault;
            }
        }

        /// <summary>
        /// Same selection as URL, applied to the Summary descriptions.
        /// </summary>
        public String Summary {
            get {
                if (this.Package.Summary == null) { return String.Empty; }

                String summaryLang = String.Empty;
                String summaryDefault = String.Empty;
                for (int i = 0; i < this.Package.Summary.Descs.Length; i++) {
                    if (LevelVersionParser.parseOsLang(this.Package.Summary.Descs[i].Id + "",
                        EnvironmentManager.Instance.NLSOSLang)) {
                        summaryLang = this.Package.Summary.Descs[i].Desc;
                        break;
                    } else if (StringUtilities.Compare(this.Package.Summary.Descs[i].Id + "",
                        this.Package.Summary.Default + "", true)) {
                        summaryDefault = this.Package.Summary.Descs[i].Desc;
                    }
                }

                if (summaryLang.Length > 0) {
                    return summaryLang;
                }
                return summaryDefault;
            }
        }
        public RepositoryTypes RepositoryType {
            get {
                return (this.repositoryType);
            }
            set {
                this.repositoryType = value;
            }
        }

        public Boolean DisplayLicense {
            get {
                return this.displayLicense;
            }
            set {
                this.displayLicense = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Turns a FileList into FileToDownloadBean items, joining localPath and serverURL with
        /// each relative name and skipping names that IsRelativeFileName rejects. A null list or an
        /// unknown list type gives an empty list.
        /// </summary>
        private IList GetFiles(FileList fileType) {
            if (fileType == null) {
                return new ArrayList();
            }

            // Multiple type filter or no filter at all.
            if (fileType.Type == FileListType.BOTH || fileType.Type == FileListType.ALLFILES) {
                IList tempFiles = new ArrayList();
                for (int i = 0; i < fileType.Count; i++) {
                    // Do not downloads PRELOADED Updates
                    if (this.RepositoryType != RepositoryTypes.PRELOAD && IsRelativeFileName(fileType[i].Name)) {
                        FileToDownloadBean tempBean = new FileToDownloadBean();
                        // Direct concatenation: LocalPath "C:\repo\pkg\" and name "setup.exe" give
                        // "C:\repo\pkg\setup.exe"; a null serverURL leaves just the name as
                        // ServerPath.
                        tempBean.LocalPath = localPath + fileType[i].Name;
                        tempBean.ServerPath = serverURL + fileType[i].Name;
                        tempBean.CRC = fileType[i].CRC;
                        tempBean.Size = fileType[i].Size;
                        tempBean.RepositoryLocation = this.RepositoryLocation;
                        tempFiles.Add(tempBean);
                    }
                }
                return tempFiles;
            } else if (fileType.Type == FileListType.FILTERED || fileType.Type == FileListType.SIMPLE) {
                IList tempExactLangFiles = new ArrayList();
                IList tempDefaultFiles = new ArrayList();
                for (int i = 0; i < fileType.Count; i++) {
                    if (!IsRelativeFileName(fileType[i].Name)) {
                        continue;
                    }
                    if (StringUtilities.Compare(
                        Tvsu.Nls.NlsResources.Instance.LanguageForReadmeAndLicense,
                        fileType[i].Id + "", true)) {
                        FileToDownloadBean tempBean = new FileToDownloadBean();
                        tempBean.LocalPath = localPath + fileType[i].Name;
                        tempBean.ServerPath = serverURL + fileType[i].Name;
                        tempBean.CRC = fileType[i].CRC;
                        tempBean.Size = fileType[i].Size;
                        tempBean.RepositoryLocation = this.RepositoryLocation;
                        tempExactLangFiles.Add(tempBean);
                    } else if (StringUtilities.Compare(fileType[i].Id + "", fileType.Default + "", true)) {
                        FileToDownloadBean tempBean = new FileToDownloadBean();
                        tempBean.LocalPath = localPath + fileType[i].Name;
                        tempBean.ServerPath = serverURL + fileType[i].Name;
                        tempBean.CRC = fileType[i].CRC;
                        tempBean.Size = fileType[i].Size;
                        tempBean.RepositoryLocation = this.RepositoryLocation;
                        tempDefaultFiles.Add(tempBean);
                    }
                }
                // Exact-language files win over default files as a whole group: with entries EN
                // and DE, language EN and default DE, only the EN bean is returned; with language
                // FR, only the DE bean.
                return tempExactLangFiles.Count > 0 ? tempExactLangFiles : tempDefaultFiles;
            } else {
                return new ArrayList();
            }
        }

        /// <summary>
        /// Accepts a name only if it stays under the base directory: null or empty counts as
        /// relative, rooted names and names that IsPathRooted rejects with ArgumentException are
        /// refused, and so is any ".." segment. "docs/readme.txt" passes, "a\..\b" and "C:\x.exe"
        /// do not.
        /// </summary>
        private static Boolean IsRelativeFileName(String name) {
            if (String.IsNullOrEmpty(name)) {
                return true;
            }
            try {
                if (Path.IsPathRooted(name)) {
                    return false;
                }
            } catch (ArgumentException) {
                return false;
            }
            // Both separators are split on and each part is trimmed, so " .. " between slashes is
            // caught as well.
            foreach (String part in name.Split('\\', '/')) {
                if (part.Trim() == "..") {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a one-item list describing the descriptor XML itself, with XMLSHA256 placed in
        /// the CRC slot and XMLFileSize as the size.
        /// </summary>
        public IList GetXmlDescriptorFile() {
            FileToDownloadBean tempBean = new FileToDownloadBean();
            tempBean.LocalPath = this.LocalPath + "\\" + this.FileName;
            tempBean.ServerPath = this.ServerURL + this.FileName;
            tempBean.Size = this.XMLFileSize;
            tempBean.CRC = this.XMLSHA256;
            tempBean.RepositoryLocation = this.RepositoryLocation;
            IList xmlDescriptorFile = new ArrayList();
            xmlDescriptorFile.Add(tempBean);
            return xmlDescriptorFile;
        }

        /// <summary>
        /// Creates the detector bound to this update only if none exists yet, then has it load
        /// co-requisite dependencies.
        /// </summary>
        public void LoadUpdateDetector() {
            if (detector == null) {
                detector = new UpdateDetector(this);
            }
            this.Detector.LoadCoreqDependency();
        }

        /// <summary>
        /// Shares the same lazily created detector as LoadUpdateDetector and loads its
        /// co-requisites.
        /// </summary>
        public void LoadUpdateCoreqs() {
            if (detector == null) {
                detector = new UpdateDetector(this);
            }
            this.Detector.LoadCoreqs();
        }

        public IList GetInstallerFiles() {
            return this.GetFiles(this.Package.Files.Installers);
        }

        /// <summary>
        /// Merges image files from ExtrasImages with the external file list before filtering, so
        /// both arrive as one bean list.
        /// </summary>
        public IList GetExternalFiles() {
            FileList externalFiles = MergeExtrasImagesAndExternal(
                this.Package.ExtrasImages, this.Package.Files.Externals);
            return this.GetFiles(externalFiles);
        }

        /// <summary>
        /// Both null gives null, which GetFiles turns into an empty list; only externals returns
        /// that list unchanged with its own type. Otherwise the result is an ALLFILES list holding
        /// externals followed by image files, so GetFiles applies no language filter to it.
        /// </summary>
        private FileList MergeExtrasImagesAndExternal(
            ExtrasImagesElement extras, FileList external) {
            if (extras != null && external == null) {
                // An empty external list lets extras-only packages reach the merge below.
                external = new FileList(FileListType.ALLFILES);
            }
            if (extras == null && external == null) {
                return null;
            } else if (extras == null && external != null) {
                return external;
            }
            FileList merge = new FileList(FileListType.ALLFILES);
            ArrayList temp = new ArrayList();
            // Default is copied from the extras element even though the ALLFILES branch of
            // GetFiles does not read it.
            merge.Default = extras.Default;
            // get all external files from package update
            for (int i = 0; i < external.Count; i++) {
                temp.Add(external[i]);
            }
            // get all immge files from image tag
            foreach (FileElement file in extras.ImageFiles) {
                temp.Add(file);
            }
            // merge all external files with image files to only one FileList
            for (int i = 0; i < temp.Count; i++) {
                merge[i] = (FileElement)temp[i];
            }
            return merge;
        }

        public IList GetReadmeFiles() {
            return this.GetFiles(this.Package.Files.Readmes);
        }

        public IList GetLicenseFiles() {
            return this.GetFiles(this.Package.Files.Licenses);
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same package element and detector
        /// objects with this instance.
        /// </summary>
        public Update CloneUpdate() {
            return (Update)this.MemberwiseClone();
        }

        /// <summary>
        /// Reads Id, LicenseAvailable and Title, so Package must be set before calling it.
        /// </summary>
        public override String ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.FileName + Environment.NewLine);
            sb.Append(this.Id + Environment.NewLine);
            sb.Append(this.LicenseAvailable + Environment.NewLine);
            sb.Append(this.LocalPath + Environment.NewLine);
            sb.Append(this.ServerURL + Environment.NewLine);
            sb.Append(this.ServerURL + Environment.NewLine);
            sb.Append(this.Status + Environment.NewLine);
            sb.Append(this.Title + Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Expands %TOKEN% fragments in a backslash-separated path; paths without '%' are returned
        /// trimmed and otherwise unchanged. A fragment is replaced only when the whole fragment is
        /// a known token, and every fragment containing '%' is uppercased.
        /// </summary>
        private static String Substitute(String path) {
            // REMOVE LEADING AND TRAILING WHITESPACES FROM STRING
            path = path.Trim();
            if (path.IndexOf('%') > -1) {
                StringBuilder sb = new StringBuilder();
                String[] fragments = path.Split('\\');
                for (int i = 0; i < fragments.Length; i++) {

                    // Fragments without '%' keep their original case and are appended as they are.
                    if (fragments[i].IndexOf('%') > -1) {
                        String var = fragments[i].ToUpper();
                        String replacement = "";
                        // With windir "C:\Windows", "%windows%\System32\drv.sys" becomes
                        // "C:\WINDOWS\System32\drv.sys".
                        switch (var) {
                            case "%DESKTOP%":
                                try {
                                    replacement = System.Environment.GetFolderPath(
                                        Environment.SpecialFolder.Desktop);
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%MYDOCUMENTS%":
                                try {
                                    replacement = System.Environment.GetFolderPath(
                                        Environment.SpecialFolder.Personal);
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%PROGRAMS%":
                                try {
                                    replacement = System.Environment.GetFolderPath(
                                        Environment.SpecialFolder.Programs);
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%STARTUP%":
                                try {
                                    replacement = System.Environment.GetFolderPath(
                                        Environment.SpecialFolder.Startup);
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%TEMP%":
                                try {
                                    replacement = Path.GetTempPath();
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%WINDOWS%":
                                try {
                                    replacement = System.Environment.GetEnvironmentVariable("windir");
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%SYSTEM%":
                                try {
                                    replacement = System.Environment.GetFolderPath(
                                        Environment.SpecialFolder.System);
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%ALLUSERS%":
                                Environment.SpecialFolder allUsers = Environment.SpecialFolder.CommonApplicationData;
                                try {
                                    replacement = System.Environment.GetFolderPath(allUsers);
                                } catch (Exception e) {
                                    Console.WriteLine(e.StackTrace);
                                }
                                break;
                            case "%IBMTOOLS%":
                                // Dangerous hard coded
                                replacement = "C:\\IBMTOOLS";
                                break;
                            case "%PACKAGEPATH%":
                                // More dangerous
                                replacement = Environment.CurrentDirectory;
                                break;
                            case "%SWDISTAPP%":
                                replacement = EnvironmentManager.InstallDirectory;
                                break;
                            case "%MTM%":
                                replacement = EnvironmentManager.Instance.MTM;
                                break;
                            default:
                                // Unknown tokens stay in place, uppercased like any replaced
                                // fragment.
                                replacement = fragments[i];
                                break;
                        }
                        fragments[i] = replacement.ToUpper();
                    }
                    sb.Append(fragments[i]);
                    sb.Append("\\");
                }
                // Drops the separator appended after the last fragment.
                sb.Remove(sb.Length - 1, 1);

                // REDIRECT \SYSWOW64 to \System32
                if (sb.ToString().IndexOf("\\SYSWOW64") > -1) {

                    // StringBuilder.Replace is case-sensitive, so only an uppercase "\SYSWOW64" is
                    // rewritten, which is the form an expanded, uppercased fragment produces.
                    sb.Replace("\\SYSWOW64", "\\System32");

                }
                return sb.ToString();
            }// END IF CONTAINS WILDCARDS
            // ELSE RETURN THE STRING AS IS
            return path;
        }

        /// <summary>
        /// Console driver that loads a descriptor from a fixed path and prints its main properties
        /// and every file list; ServerURL is never set, so each printed server path is just the
        /// file name.
        /// </summary>
        public static void Main() {
            Update coreQ = new Update(@"C:\coreq.xml");
            Update.Language = "ES";
            Console.WriteLine(coreQ.CmdlineElement.Command.ToString());
            Console.WriteLine(coreQ.FileName);
            Console.WriteLine(coreQ.Id.ToString());
            Console.WriteLine(coreQ.InfLineElement);
            Console.WriteLine(coreQ.LicenseAvailable.ToString());
            Console.WriteLine(coreQ.LocalPath);
            Console.WriteLine(coreQ.Package.ToString());
            Console.WriteLine(coreQ.ServerURL);
            Console.WriteLine(coreQ.Status.ToString());
            Console.WriteLine(coreQ.Title.ToString());

            foreach (FileToDownloadBean f in coreQ.GetExternalFiles()) {
                coreQ.printFileToDownloadBean(f);
            }
            foreach (FileToDownloadBean f in coreQ.GetInstallerFiles()) {
                coreQ.printFileToDownloadBean(f);
            }
            foreach (FileToDownloadBean f in coreQ.GetLicenseFiles()) {
                coreQ.printFileToDownloadBean(f);
            }
            foreach (FileToDownloadBean f in coreQ.GetReadmeFiles()) {
                coreQ.printFileToDownloadBean(f);
            }
            foreach (FileToDownloadBean f in coreQ.GetXmlDescriptorFile()) {
                coreQ.printFileToDownloadBean(f);
            }
        }

        /// <summary>
        /// Prints one bean's CRC, local path, server path, size and status, each on its own line.
        /// </summary>
        private void printFileToDownloadBean(FileToDownloadBean file) {
            Console.WriteLine(file.CRC);
            Console.WriteLine(file.LocalPath);
            Console.WriteLine(file.ServerPath);
            Console.WriteLine(file.Size);
            Console.WriteLine(file.Status);
        }
        #endregion
    }
}
