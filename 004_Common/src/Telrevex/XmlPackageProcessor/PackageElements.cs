using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// An element of a package descriptor that rules and file lists hold.
	/// </summary>
	public interface IElement
	{
		/// <summary>
		/// The name of the element in the descriptor XML.
		/// </summary>
		string ElementName { get; }
	}

	/// <summary>
	/// A rule of the DetectInstall, Dependencies or SeverityOverride sections:
	/// a boolean operator (And, Or, Not) or a detection method (_Coreq, ...).
	/// </summary>
	public interface IRule : IElement
	{
		/// <summary>
		/// Boolean for And, Or and Not, DetectionMethod for the elements whose name starts with
		/// "_". The reader builds only these two kinds of rule.
		/// </summary>
		RuleType RuleType { get; }
	}

	/// <summary>
	/// A package descriptor: the update, its texts, files, rules and install commands.
	/// ToString() gives its descriptor XML.
	/// </summary>
	[Serializable]
	public class PackageElement
	{
		/// <summary>
		/// PackageProcessor copies this object by binary serialization. Every type reachable from
		/// these fields must therefore stay [Serializable], or reading and setting
		/// PackageProcessor.Package throw.
		/// </summary>
		private string id;
		private string name;
		private string version;
		private string pcdDescriptorVersion;
		private bool hide;
		private bool compatible;
		private TitleElement title;
		private DescriptionElement summary;
		private DescriptionElement url;
		private VendorElement vendor;
		private ReleaseDateElement releaseDate;
		private DiskSpaceNeededElement diskSpaceNeeded;
		private SeverityElement severity;
		private SeverityOverrideElement severityOverride;
		private RebootElement reboot;
		private DetectVersionElement detectVersion;
		private DetectInstallElement detectInstall;
		private DependenciesElement dependencies;
		private ExtractCommandElement extractCommand;
		private InstallElement install;
		private ManualInstallElement manualInstall;
		private FilesElement files;
		private ExtrasImagesElement extrasImages;

		/// <summary>
		/// Id, Name and Version are null when the descriptor has no such attribute. The reader maps
		/// a missing attribute to null.
		/// </summary>
		public string Id { get { return id; } set { id = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string Version { get { return version; } set { version = value; } }
		/// <summary>
		/// The version of the descriptor format: 200, 229, 230 or 230X.
		/// </summary>
		public string PCDDescriptorVersion { get { return pcdDescriptorVersion; } set { pcdDescriptorVersion = value; } }
		/// <summary>
		/// True only when the attribute text is exactly "true". "True", any other text or a missing
		/// attribute all give false.
		/// </summary>
		public bool Hide { get { return hide; } set { hide = value; } }
		/// <summary>
		/// Whether the descriptor was found valid against the schema of its version (not part of the XML).
		/// </summary>
		public bool compatiblePackage { get { return compatible; } set { compatible = value; } }
		public TitleElement Title { get { return title; } set { title = value; } }
		public DescriptionElement Summary { get { return summary; } set { summary = value; } }
		public DescriptionElement Url { get { return url; } set { url = value; } }
		public VendorElement Vendor { get { return vendor; } set { vendor = value; } }
		public ReleaseDateElement ReleaseDate { get { return releaseDate; } set { releaseDate = value; } }
		public DiskSpaceNeededElement DiskSpaceNeeded { get { return diskSpaceNeeded; } set { diskSpaceNeeded = value; } }
		public SeverityElement Severity { get { return severity; } set { severity = value; } }
		public SeverityOverrideElement SeverityOverride { get { return severityOverride; } set { severityOverride = value; } }
		public RebootElement Reboot { get { return reboot; } set { reboot = value; } }
		public DetectVersionElement DetectVersion { get { return detectVersion; } set { detectVersion = value; } }
		public DetectInstallElement DetectInstall { get { return detectInstall; } set { detectInstall = value; } }
		public DependenciesElement Dependencies { get { return dependencies; } set { dependencies = value; } }
		public ExtractCommandElement ExtractCommand { get { return extractCommand; } set { extractCommand = value; } }
		public InstallElement Install { get { return install; } set { install = value; } }
		public ManualInstallElement ManualInstall { get { return manualInstall; } set { manualInstall = value; } }
		public FilesElement Files { get { return files; } set { files = value; } }
		public ExtrasImagesElement ExtrasImages { get { return extrasImages; } set { extrasImages = value; } }

		public override string ToString()
		{
			// PackageProcessor validates this generated text, not the file on disk. What is
			// checked is the state held in memory.
			return XmlPackageWriter.ToXml(this);
		}
	}

	[Serializable]
	public class TitleElement
	{
		/// <summary>
		/// The arrays start empty rather than null, so a package built in code can be looped over
		/// at once. A setter can still store null.
		/// </summary>
		private TitleDescElement[] descs = new TitleDescElement[0];
		private Language defaultLanguage;

		public TitleDescElement[] Descs { get { return descs; } set { descs = value; } }
		/// <summary>
		/// A missing default attribute gives the Language value 0.
		/// </summary>
		public Language Default { get { return defaultLanguage; } set { defaultLanguage = value; } }
	}

	[Serializable]
	public class TitleDescElement
	{
		private Language id;
		private string value;

		public Language Id { get { return id; } set { id = value; } }
		public string Value { get { return this.value; } set { this.value = value; } }
	}

	/// <summary>
	/// The summary or the URL of a package, in several languages.
	/// </summary>
	[Serializable]
	public class DescriptionElement
	{
		private DescElement[] descs = new DescElement[0];
		private Language defaultLanguage;

		public DescElement[] Descs { get { return descs; } set { descs = value; } }
		public Language Default { get { return defaultLanguage; } set { defaultLanguage = value; } }
	}

	[Serializable]
	public class DescElement
	{
		private Language id;
		private string desc;

		public Language Id { get { return id; } set { id = value; } }
		public string Desc { get { return desc; } set { desc = value; } }
	}

	[Serializable]
	public class VendorElement
	{
		private string vendorValue;

		public string VendorValue { get { return vendorValue; } set { vendorValue = value; } }
	}

	[Serializable]
	public class ReleaseDateElement
	{
		/// <summary>
		/// Read with DATE_FORMAT in the invariant culture, so the time is midnight and the Kind is
		/// unspecified.
		/// </summary>
		private DateTime date;

		public DateTime Date { get { return date; } set { date = value; } }
	}

	[Serializable]
	public class DiskSpaceNeededElement
	{
		/// <summary>
		/// Filled by long.Parse of the element text. Text that is not a number, or is out of range,
		/// makes the whole load throw.
		/// </summary>
		private long space;

		/// <summary>
		/// In bytes.
		/// </summary>
		public long Space { get { return space; } set { space = value; } }
	}

	[Serializable]
	public class SeverityElement
	{
		private SeverityType type;

		public SeverityType Type { get { return type; } set { type = value; } }
	}

	[Serializable]
	public class RebootElement
	{
		private RebootType type;

		public RebootType Type { get { return type; } set { type = value; } }
	}

	[Serializable]
	public class ExtractCommandElement
	{
		private string command;

		public string Command { get { return command; } set { command = value; } }
	}

	[Serializable]
	public class InstallElement
	{
		/// <summary>
		/// A missing attribute leaves each enum at its value 0 and each string at null.
		/// </summary>
		private InstallType type;
		private ReturnCodeType returnType;
		private string rc;
		private string rcFailure;
		private Language defaultLanguage;
		private CmdlineElement[] cmdline = new CmdlineElement[0];
		private INFCmdElement[] infCmd = new INFCmdElement[0];

		public InstallType Type { get { return type; } set { type = value; } }
		/// <summary>
		/// Whether RC lists the successful return codes or RCfailure the failing ones.
		/// </summary>
		public ReturnCodeType ReturnType { get { return returnType; } set { returnType = value; } }
		/// <summary>
		/// The return codes of a successful install, separated by commas.
		/// </summary>
		public string RC { get { return rc; } set { rc = value; } }
		/// <summary>
		/// The return codes of a failed install, separated by commas.
		/// </summary>
		public string RCfailure { get { return rcFailure; } set { rcFailure = value; } }
		public Language Default { get { return defaultLanguage; } set { defaultLanguage = value; } }
		public CmdlineElement[] Cmdline { get { return cmdline; } set { cmdline = value; } }
		public INFCmdElement[] INFCmd { get { return infCmd; } set { infCmd = value; } }
	}

	[Serializable]
	public class ManualInstallElement
	{
		private ManualInstallType type;
		private Language defaultLanguage;
		private CmdlineElement[] cmdline = new CmdlineElement[0];

		public ManualInstallType Type { get { return type; } set { type = value; } }
		public Language Default { get { return defaultLanguage; } set { defaultLanguage = value; } }
		public CmdlineElement[] Cmdline { get { return cmdline; } set { cmdline = value; } }
	}

	/// <summary>
	/// A command line for one language.
	/// </summary>
	[Serializable]
	public class CmdlineElement
	{
		private Language id;
		private string command;
		/// <summary>
		/// True only for the attribute text "true", exactly as for Hide.
		/// </summary>
		private bool userContext;

		public Language Id { get { return id; } set { id = value; } }
		public string Command { get { return command; } set { command = value; } }
		/// <summary>
		/// Whether the command runs as the user instead of as the administrator.
		/// </summary>
		public bool UserContext { get { return userContext; } set { userContext = value; } }
	}

	/// <summary>
	/// A driver install from an INF file, for one language.
	/// </summary>
	[Serializable]
	public class INFCmdElement
	{
		private Language id;
		private string infFile;
		private string mfg;
		/// <summary>
		/// Holds the inner text of every child element of INFCmd, whatever the child is named.
		/// </summary>
		private string[] deviceDesc = new string[0];

		public Language Id { get { return id; } set { id = value; } }
		public string INFfile { get { return infFile; } set { infFile = value; } }
		public string MFG { get { return mfg; } set { mfg = value; } }
		public string[] DeviceDesc { get { return deviceDesc; } set { deviceDesc = value; } }
	}

	/// <summary>
	/// How to find the installed version of the package.
	/// </summary>
	[Serializable]
	public class DetectVersionElement
	{
		private DetectVersionType type;
		/// <summary>
		/// The reader sorts each child by its name. Any child that is not File or Inf lands in the
		/// registry array.
		/// </summary>
		private DetectFileVersionElement[] detectFileVersion = new DetectFileVersionElement[0];
		private DetectInfVersionElement[] detectInfVersion = new DetectInfVersionElement[0];
		private DetectRegistryVersionElement[] detectRegistryVersion = new DetectRegistryVersionElement[0];

		public DetectVersionType Type { get { return type; } set { type = value; } }
		public DetectFileVersionElement[] DetectFileVersion { get { return detectFileVersion; } set { detectFileVersion = value; } }
		public DetectInfVersionElement[] DetectInfVersion { get { return detectInfVersion; } set { detectInfVersion = value; } }
		public DetectRegistryVersionElement[] DetectRegistryVersion { get { return detectRegistryVersion; } set { detectRegistryVersion = value; } }
	}

	[Serializable]
	public class DetectFileVersionElement
	{
		private string filePath;
		private string version;

		public string FilePath { get { return filePath; } set { filePath = value; } }
		public string Version { get { return version; } set { version = value; } }
	}

	[Serializable]
	public class DetectInfVersionElement
	{
		private string pnpId;
		private string version;

		public string PnPID { get { return pnpId; } set { pnpId = value; } }
		public string Version { get { return version; } set { version = value; } }
	}

	[Serializable]
	public class DetectRegistryVersionElement
	{
		private string key;
		private string valueName;
		private string version;

		public string Key { get { return key; } set { key = value; } }
		public string ValueName { get { return valueName; } set { valueName = value; } }
		public string Version { get { return version; } set { version = value; } }
	}

	/// <summary>
	/// The files of the package: installers, readmes, licenses and external files.
	/// </summary>
	[Serializable]
	public class FilesElement
	{
		/// <summary>
		/// A list stays null when its element is absent. If an element appears twice, the later one
		/// replaces the earlier.
		/// </summary>
		private FileList installers;
		private FileList readmes;
		private FileList licenses;
		private FileList externals;

		public FileList Installers { get { return installers; } set { installers = value; } }
		public FileList Readmes { get { return readmes; } set { readmes = value; } }
		public FileList Licenses { get { return licenses; } set { licenses = value; } }
		public FileList Externals { get { return externals; } set { externals = value; } }
	}

	[Serializable]
	public class FileElement : IElement
	{
		private Language id;
		private string name;
		/// <summary>
		/// PackageProcessor.FillFileInfo overwrites CRC and Size with values taken from the file on
		/// disk.
		/// </summary>
		private string crc;
		/// <summary>
		/// 0 when the size attribute is missing. A present size that is not a number makes the load
		/// throw.
		/// </summary>
		private long size;

		public string ElementName { get { return "File"; } }
		/// <summary>
		/// The language of the file, in the lists that are filtered by language.
		/// </summary>
		public Language Id { get { return id; } set { id = value; } }
		/// <summary>
		/// The file name, relative to the folder of the descriptor.
		/// </summary>
		public string Name { get { return name; } set { name = value; } }
		/// <summary>
		/// The SHA-1 of the file.
		/// </summary>
		public string CRC { get { return crc; } set { crc = value; } }
		public long Size { get { return size; } set { size = value; } }
	}

	[Serializable]
	public class ExtrasImagesElement
	{
		private Language defaultLanguage;
		/// <summary>
		/// Filled from every child of ExtrasImages, whatever the child is named.
		/// </summary>
		private FileElement[] imageFiles = new FileElement[0];

		public Language Default { get { return defaultLanguage; } set { defaultLanguage = value; } }
		public FileElement[] ImageFiles { get { return imageFiles; } set { imageFiles = value; } }
	}
}
