/*
 * Builds a PackageElement tree from a package descriptor XML file. Read loads the whole document,
 * checks the root, then switches on the name of each child element of the root and hands most of
 * them to a private builder for that part. The builders share Children, Attribute and Enumeration.
 * With these, a missing attribute becomes null and a missing enumeration becomes its zero value,
 * so the object model holds nulls rather than failing. Rules are read recursively through Rule. An
 * unknown top-level element is only logged and skipped, but an unknown rule element makes Read
 * throw.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using Telrevex.Util.Log;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Reads a package descriptor file into a PackageElement. The format:
	/// <code>
	/// &lt;Package id="" name="" version="" descriptorVersion="230" hide="false"&gt;
	///   &lt;Title default="EN"&gt;&lt;Desc id="EN"&gt;title&lt;/Desc&gt;&lt;/Title&gt;   (Summary and Url alike)
	///   &lt;Vendor&gt;&lt;/Vendor&gt; &lt;ReleaseDate&gt;yyyy-MM-dd&lt;/ReleaseDate&gt; &lt;DiskSpaceNeeded&gt;bytes&lt;/DiskSpaceNeeded&gt;
	///   &lt;Severity type="Critical"/&gt; &lt;SeverityOverride type=""&gt;rule&lt;/SeverityOverride&gt; &lt;Reboot type="Default"/&gt;
	///   &lt;DetectVersion type="FILE"&gt;&lt;File path="" version=""/&gt;&lt;Inf pnpId="" version=""/&gt;&lt;Registry key="" valueName="" version=""/&gt;&lt;/DetectVersion&gt;
	///   &lt;DetectInstall&gt;rule&lt;/DetectInstall&gt; &lt;Dependencies&gt;rule&lt;/Dependencies&gt; &lt;ExtractCommand&gt;&lt;/ExtractCommand&gt;
	///   &lt;Install type="unattended" returnType="RC" rc="0" rcFailure="" default="EN"&gt;
	///     &lt;Cmdline id="EN" userContext="false"&gt;setup.exe&lt;/Cmdline&gt;
	///     &lt;INFCmd id="EN" INFfile="" MFG=""&gt;&lt;DeviceDesc&gt;&lt;/DeviceDesc&gt;&lt;/INFCmd&gt;&lt;/Install&gt;
	///   &lt;ManualInstall type="EXEecutable" default="EN"&gt;&lt;Cmdline id="EN"&gt;&lt;/Cmdline&gt;&lt;/ManualInstall&gt;
	///   &lt;Files&gt;&lt;Installer type="ALLFILES" default="EN"&gt;&lt;File id="EN" name="" crc="" size=""/&gt;&lt;/Installer&gt;
	///     &lt;Readme/&gt;&lt;License/&gt;&lt;External/&gt;&lt;/Files&gt;
	///   &lt;ExtrasImages default="EN"&gt;&lt;File/&gt;&lt;/ExtrasImages&gt;
	/// &lt;/Package&gt;
	/// </code>
	/// A rule is &lt;And&gt;, &lt;Or&gt; or &lt;Not&gt; holding rules, or a detection method &lt;_Name&gt; holding
	/// value elements (&lt;_Coreq&gt;&lt;Name&gt;package&lt;/Name&gt;&lt;/_Coreq&gt;) and &lt;Device type="" index="" parameter=""/&gt;.
	/// </summary>
	public class XmlPackageReader
	{
		/// <summary>
		/// The release date text must match this pattern exactly, with the invariant culture; any
		/// other layout makes Read throw a FormatException.
		/// </summary>
		public const string DATE_FORMAT = "yyyy-MM-dd";

		/// <summary>
		/// A single logger is shared by every Read call. The NullLogger default discards the
		/// warnings about unknown elements until a caller assigns a real logger.
		/// </summary>
		private static ILogger logger = new NullLogger();

		private XmlPackageReader()
		{
		}

		public static ILogger Logger
		{
			get { return logger; }
			// Replaces the logger for all later reads, in every caller.
			set { logger = value; }
		}

		/// <summary>
		/// Each known element overwrites its property, so if an element appears twice the last one
		/// wins. Elements that are absent leave their property null.
		/// </summary>
		public static PackageElement Read(string file)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities named in the file.
			document.XmlResolver = null;
			document.Load(file);
			XmlElement root = document.DocumentElement;
			// The root name is compared case-sensitively, so a root named "package" is rejected
			// with an XmlException.
			if (root.Name != "Package")
			{
				throw new XmlException(file + " is not a package descriptor: its root is " + root.Name);
			}

			PackageElement package = new PackageElement();
			package.Id = Attribute(root, "id");
			package.Name = Attribute(root, "name");
			package.Version = Attribute(root, "version");
			package.PCDDescriptorVersion = Attribute(root, "descriptorVersion");
			package.Hide = Attribute(root, "hide") == "true";
			// Only element children are visited; text and comments between them are skipped by
			// Children.
			foreach (XmlElement element in Children(root))
			{
				switch (element.Name)
				{
					case "Title":
						package.Title = new TitleElement();
						package.Title.Default = Enumeration<Language>(element, "default");
						ArrayList titles = new ArrayList();
						// Every child element is read as a Desc, whatever its name.
						foreach (XmlElement desc in Children(element))
						{
							TitleDescElement title = new TitleDescElement();
							title.Id = Enumeration<Language>(desc, "id");
							title.Value = desc.InnerText;
							titles.Add(title);
						}
						package.Title.Descs = (TitleDescElement[])titles.ToArray(typeof(TitleDescElement));
						break;
					case "Summary":
						package.Summary = Description(element);
						break;
					case "Url":
						package.Url = Description(element);
						break;
					case "Vendor":
						package.Vendor = new VendorElement();
						package.Vendor.VendorValue = element.InnerText;
						break;
					case "ReleaseDate":
						package.ReleaseDate = new ReleaseDateElement();
						package.ReleaseDate.Date = DateTime.ParseExact(element.InnerText, DATE_FORMAT, CultureInfo.InvariantCulture);
						break;
					case "DiskSpaceNeeded":
						package.DiskSpaceNeeded = new DiskSpaceNeededElement();
						package.DiskSpaceNeeded.Space = long.Parse(element.InnerText);
						break;
					case "Severity":
						package.Severity = new SeverityElement();
						package.Severity.Type = Enumeration<SeverityType>(element, "type");
						break;
					case "SeverityOverride":
						package.SeverityOverride = new SeverityOverrideElement();
						package.SeverityOverride.Type = Enumeration<SeverityType>(element, "type");
						package.SeverityOverride.Rule = FirstRule(element);
						break;
					case "Reboot":
						package.Reboot = new RebootElement();
						package.Reboot.Type = Enumeration<RebootType>(element, "type");
						break;
					case "DetectVersion":
						package.DetectVersion = DetectVersion(element);
						break;
					case "DetectInstall":
						package.DetectInstall = new DetectInstallElement();
						package.DetectInstall.Rule = FirstRule(element);
						break;
					case "Dependencies":
						package.Dependencies = new DependenciesElement();
						package.Dependencies.Rule = FirstRule(element);
						break;
					case "ExtractCommand":
						package.ExtractCommand = new ExtractCommandElement();
						package.ExtractCommand.Command = element.InnerText;
						break;
					case "Install":
						package.Install = Install(element);
						break;
					case "ManualInstall":
						package.ManualInstall = new ManualInstallElement();
						package.ManualInstall.Type = Enumeration<ManualInstallType>(element, "type");
						package.ManualInstall.Default = Enumeration<Language>(element, "default");
						package.ManualInstall.Cmdline = Cmdlines(element);
						break;
					case "Files":
						package.Files = Files(element);
						break;
					case "ExtrasImages":
						package.ExtrasImages = new ExtrasImagesElement();
						package.ExtrasImages.Default = Enumeration<Language>(element, "default");
						package.ExtrasImages.ImageFiles = FileElements(element);
						break;
					default:
						logger.Log(Level.Warning, "Unknown element in the descriptor: " + element.Name);
						break;
				}
			}
			return package;
		}

		private static DescriptionElement Description(XmlElement element)
		{
			DescriptionElement description = new DescriptionElement();
			description.Default = Enumeration<Language>(element, "default");
			ArrayList descs = new ArrayList();
			// As with Title, each child element becomes a DescElement regardless of its name, and
			// its id is parsed case-insensitively.
			foreach (XmlElement child in Children(element))
			{
				DescElement desc = new DescElement();
				desc.Id = Enumeration<Language>(child, "id");
				desc.Desc = child.InnerText;
				descs.Add(desc);
			}
			description.Descs = (DescElement[])descs.ToArray(typeof(DescElement));
			return description;
		}

		private static DetectVersionElement DetectVersion(XmlElement element)
		{
			DetectVersionElement detectVersion = new DetectVersionElement();
			detectVersion.Type = Enumeration<DetectVersionType>(element, "type");
			ArrayList files = new ArrayList(), infs = new ArrayList(), registries = new ArrayList();
			foreach (XmlElement child in Children(element))
			{
				if (child.Name == "File")
				{
					DetectFileVersionElement file = new DetectFileVersionElement();
					file.FilePath = Attribute(child, "path");
					file.Version = Attribute(child, "version");
					files.Add(file);
				}
				else if (child.Name == "Inf")
				{
					DetectInfVersionElement inf = new DetectInfVersionElement();
					inf.PnPID = Attribute(child, "pnpId");
					inf.Version = Attribute(child, "version");
					infs.Add(inf);
				}
				else
				{
					DetectRegistryVersionElement registry = new DetectRegistryVersionElement();
					registry.Key = Attribute(child, "key");
					registry.ValueName = Attribute(child, "valueName");
					registry.Version = Attribute(child, "version");
					registries.Add(registry);
				}
			}
			detectVersion.DetectFileVersion = (DetectFileVersionElement[])files.ToArray(typeof(DetectFileVersionElement));
			detectVersion.DetectInfVersion = (DetectInfVersionElement[])infs.ToArray(typeof(DetectInfVersionElement));
			detectVersion.DetectRegistryVersion = (DetectRegistryVersionElement[])registries.ToArray(typeof(DetectRegistryVersionElement));
			return detectVersion;
		}

		private static InstallElement Install(XmlElement element)
		{
			InstallElement install = new InstallElement();
			install.Type = Enumeration<InstallType>(element, "type");
			install.ReturnType = Enumeration<ReturnCodeType>(element, "returnType");
			install.RC = Attribute(element, "rc");
			install.RCfailure = Attribute(element, "rcFailure");
			install.Default = Enumeration<Language>(element, "default");
			// Cmdlines and the loop below scan the same children: Cmdline and INFCmd elements are
			// picked out separately, and other children are ignored.
			install.Cmdline = Cmdlines(element);
			ArrayList infCmds = new ArrayList();
			foreach (XmlElement child in Children(element))
			{
				if (child.Name == "INFCmd")
				{
					INFCmdElement infCmd = new INFCmdElement();
					infCmd.Id = Enumeration<Language>(child, "id");
					infCmd.INFfile = Attribute(child, "INFfile");
					infCmd.MFG = Attribute(child, "MFG");
					ArrayList devices = new ArrayList();
					// Each child's text becomes one device description, whatever the child is
					// named.
					foreach (XmlElement device in Children(child))
					{
						devices.Add(device.InnerText);
					}
					infCmd.DeviceDesc = (string[])devices.ToArray(typeof(string));
					infCmds.Add(infCmd);
				}
			}
			install.INFCmd = (INFCmdElement[])infCmds.ToArray(typeof(INFCmdElement));
			return install;
		}

		private static CmdlineElement[] Cmdlines(XmlElement element)
		{
			ArrayList cmdlines = new ArrayList();
			foreach (XmlElement child in Children(element))
			{
				if (child.Name == "Cmdline")
				{
					CmdlineElement cmdline = new CmdlineElement();
					cmdline.Id = Enumeration<Language>(child, "id");
					cmdline.Command = child.InnerText;
					cmdline.UserContext = Attribute(child, "userContext") == "true";
					cmdlines.Add(cmdline);
				}
			}
			return (CmdlineElement[])cmdlines.ToArray(typeof(CmdlineElement));
		}

		private static FilesElement Files(XmlElement element)
		{
			FilesElement files = new FilesElement();
			foreach (XmlElement child in Children(element))
			{
				// The list's type and default are parsed before the name is checked. An
				// unrecognized child still builds a FileList that is then dropped, and a bad type
				// value on it still throws. A missing type gives ALLFILES, the enumeration's zero
				// value.
				FileList list = new FileList(Enumeration<FileListType>(child, "type"), FileElements(child));
				list.Default = Enumeration<Language>(child, "default");
				switch (child.Name)
				{
					case "Installer":
						files.Installers = list;
						break;
					case "Readme":
						files.Readmes = list;
						break;
					case "License":
						files.Licenses = list;
						break;
					case "External":
						files.Externals = list;
						break;
				}
			}
			return files;
		}

		private static FileElement[] FileElements(XmlElement element)
		{
			ArrayList files = new ArrayList();
			foreach (XmlElement child in Children(element))
			{
				FileElement file = new FileElement();
				file.Id = Enumeration<Language>(child, "id");
				file.Name = Attribute(child, "name");
				file.CRC = Attribute(child, "crc");
				// A missing size becomes 0, but a size attribute that is present and empty throws
				// a FormatException.
				file.Size = Attribute(child, "size") == null ? 0 : long.Parse(Attribute(child, "size"));
				files.Add(file);
			}
			return (FileElement[])files.ToArray(typeof(FileElement));
		}

		private static IRule FirstRule(XmlElement element)
		{
			foreach (XmlElement child in Children(element))
			{
				// Returns on the first element child; an element with no child elements gives a
				// null rule.
				return Rule(child);
			}
			return null;
		}

		private static IRule Rule(XmlElement element)
		{
			BooleanElement booleanElement = null;
			switch (element.Name)
			{
				case "And":
					booleanElement = new AndElement();
					break;
				case "Or":
					booleanElement = new OrElement();
					break;
				case "Not":
					booleanElement = new NotElement();
					break;
			}
			if (booleanElement != null)
			{
				foreach (XmlElement child in Children(element))
				{
					// Recurses for every child, so nesting depth in the XML becomes recursion
					// depth here. Not keeps all its children, even though only its first is
					// described as used.
					booleanElement.Rules.Add(Rule(child));
				}
				return booleanElement;
			}
			// Any element that is neither a boolean operator nor named with a leading underscore
			// aborts the whole Read.
			if (!element.Name.StartsWith("_"))
			{
				throw new XmlException("Unknown rule in the descriptor: " + element.Name);
			}
			// _Coreq gets its own subclass so that its Name property reads and writes the "Name"
			// parameter collected below.
			DetectionMethodElement detectionMethod = element.Name == "_Coreq" ? new _CoreqElement() : new DetectionMethodElement(element.Name);
			ArrayList devices = new ArrayList();
			foreach (XmlElement child in Children(element))
			{
				if (child.Name == "Device")
				{
					DeviceElement device = new DeviceElement();
					device.Type = Attribute(child, "type");
					// The index attribute is required: if it is absent, Attribute returns null and
					// int.Parse throws.
					device.Index = int.Parse(Attribute(child, "index"));
					device.Parameter = Attribute(child, "parameter");
					devices.Add(device);
				}
				else
				{
					// NameValueCollection.Add appends, so repeated names are merged. For example,
					// two Name children holding a and b make Parameters["Name"] return "a,b".
					detectionMethod.Parameters.Add(child.Name, child.InnerText);
				}
			}
			detectionMethod.Devices = (DeviceElement[])devices.ToArray(typeof(DeviceElement));
			return detectionMethod;
		}

		/// <summary>
		/// The result is a snapshot, so callers iterate a plain list of elements rather than the
		/// live ChildNodes.
		/// </summary>
		private static ArrayList Children(XmlElement element)
		{
			ArrayList children = new ArrayList();
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node is XmlElement)
				{
					children.Add(node);
				}
			}
			return children;
		}

		private static string Attribute(XmlElement element, string name)
		{
			// Distinguishes an absent attribute (null) from an empty one (""), which GetAttribute
			// alone would not.
			return element.HasAttribute(name) ? element.GetAttribute(name) : null;
		}

		private static T Enumeration<T>(XmlElement element, string name) where T : struct
		{
			string value = Attribute(element, name);
			// Parsing ignores case, so "critical" gives Critical, and numeric text such as "9"
			// gives Extra. A missing attribute gives the value 0: AR for Language, Default for
			// RebootType, and a value with no named member for SeverityType, whose members start
			// at 1. An unknown name throws an ArgumentException.
			return value == null ? default(T) : (T)Enum.Parse(typeof(T), value, true);
		}
	}
}
