using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Telrevex.Util.Log;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Writes a PackageElement as a package descriptor, in the format that XmlPackageReader reads.
	/// </summary>
	public class XmlPackageWriter
	{
		/// <summary>
		/// Starts as a NullLogger so that Write can log before any logger is set. The setter
		/// replaces it for every caller in the process.
		/// </summary>
		private static ILogger logger = new NullLogger();

		/// <summary>
		/// Private, so the class is used only through its static methods.
		/// </summary>
		private XmlPackageWriter()
		{
		}

		public static ILogger Logger
		{
			get { return logger; }
			// Setting null makes the next Write throw on its logging call.
			set { logger = value; }
		}

		public static void Write(PackageElement package, string file)
		{
			// package.Id is read first, so a null package throws here before the file is opened.
			logger.Log(Level.Fine, "Writing the descriptor of " + package.Id + " to " + file);
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// The using block disposes the writer, which flushes and closes the file. An existing
			// file at that path is overwritten.
			using (XmlWriter writer = XmlWriter.Create(file, settings))
			{
				ToDocument(package).Save(writer);
			}
		}

		/// <summary>
		/// Builds the same document as Write, but returns it as text in memory instead of saving it
		/// to a file.
		/// </summary>
		public static string ToXml(PackageElement package)
		{
			StringWriter text = new StringWriter();
			ToDocument(package).Save(text);
			return text.ToString();
		}

		private static XmlDocument ToDocument(PackageElement package)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("Package");
			document.AppendChild(root);
			SetAttribute(root, "id", package.Id);
			SetAttribute(root, "name", package.Name);
			SetAttribute(root, "version", package.Version);
			SetAttribute(root, "descriptorVersion", package.PCDDescriptorVersion);
			// Hide is always written, as a lower-case literal. Null strings, by contrast, are
			// dropped by SetAttribute.
			SetAttribute(root, "hide", package.Hide ? "true" : "false");

			if (package.Title != null)
			{
				// Null text leaves Title without content: its data is the default attribute and
				// the Desc children.
				XmlElement title = Add(root, "Title", null);
				SetAttribute(title, "default", package.Title.Default.ToString());
				foreach (TitleDescElement desc in package.Title.Descs)
				{
					// Each Desc child holds its value as text and its id as an attribute.
					SetAttribute(Add(title, "Desc", desc.Value), "id", desc.Id.ToString());
				}
			}
			// AddDescription checks for null itself, so no guard is needed here.
			AddDescription(root, "Summary", package.Summary);
			AddDescription(root, "Url", package.Url);
			if (package.Vendor != null)
			{
				Add(root, "Vendor", package.Vendor.VendorValue);
			}
			if (package.ReleaseDate != null)
			{
				// Uses the reader's DATE_FORMAT with the invariant culture, so the date text does
				// not depend on the current culture and the reader can parse it back.
				Add(root, "ReleaseDate", package.ReleaseDate.Date.ToString(XmlPackageReader.DATE_FORMAT, CultureInfo.InvariantCulture));
			}
			if (package.DiskSpaceNeeded != null)
			{
				Add(root, "DiskSpaceNeeded", package.DiskSpaceNeeded.Space.ToString());
			}
			if (package.Severity != null)
			{
				SetAttribute(Add(root, "Severity", null), "type", package.Severity.Type.ToString());
			}
			if (package.SeverityOverride != null)
			{
				XmlElement severityOverride = Add(root, "SeverityOverride", null);
				SetAttribute(severityOverride, "type", package.SeverityOverride.Type.ToString());
				// AddRule adds nothing when Rule is null, which leaves SeverityOverride with only
				// its type.
				AddRule(severityOverride, package.SeverityOverride.Rule);
			}
			if (package.Reboot != null)
			{
				SetAttribute(Add(root, "Reboot", null), "type", package.Reboot.Type.ToString());
			}
			if (package.DetectVersion != null)
			{
				XmlElement detectVersion = Add(root, "DetectVersion", null);
				SetAttribute(detectVersion, "type", package.DetectVersion.Type.ToString());
				// Children are written grouped by kind: all File entries, then all Inf entries,
				// then all Registry entries.
				foreach (DetectFileVersionElement file in package.DetectVersion.DetectFileVersion)
				{
					XmlElement element = Add(detectVersion, "File", null);
					SetAttribute(element, "path", file.FilePath);
					SetAttribute(element, "version", file.Version);
				}
				foreach (DetectInfVersionElement inf in package.DetectVersion.DetectInfVersion)
				{
					XmlElement element = Add(detectVersion, "Inf", null);
					SetAttribute(element, "pnpId", inf.PnPID);
					SetAttribute(element, "version", inf.Version);
				}
				foreach (DetectRegistryVersionElement registry in package.DetectVersion.DetectRegistryVersion)
				{
					XmlElement element = Add(detectVersion, "Registry", null);
					SetAttribute(element, "key", registry.Key);
					SetAttribute(element, "valueName", registry.ValueName);
					SetAttribute(element, "version", registry.Version);
				}
			}
			if (package.DetectInstall != null)
			{
				AddRule(Add(root, "DetectInstall", null), package.DetectInstall.Rule);
			}
			if (package.Dependencies != null)
			{
				AddRule(Add(root, "Dependencies", null), package.Dependencies.Rule);
			}
			if (package.ExtractCommand != null)
			{
				Add(root, "ExtractCommand", package.ExtractCommand.Command);
			}
			if (package.Install != null)
			{
				XmlElement install = Add(root, "Install", null);
				SetAttribute(install, "type", package.Install.Type.ToString());
				SetAttribute(install, "returnType", package.Install.ReturnType.ToString());
				// RC and RCfailure are passed as they are; a null value leaves the attribute out.
				SetAttribute(install, "rc", package.Install.RC);
				SetAttribute(install, "rcFailure", package.Install.RCfailure);
				SetAttribute(install, "default", package.Install.Default.ToString());
				// Cmdline must not be null, because AddCmdlines enumerates it without a check.
				AddCmdlines(install, package.Install.Cmdline);
				foreach (INFCmdElement infCmd in package.Install.INFCmd)
				{
					XmlElement element = Add(install, "INFCmd", null);
					SetAttribute(element, "id", infCmd.Id.ToString());
					SetAttribute(element, "INFfile", infCmd.INFfile);
					SetAttribute(element, "MFG", infCmd.MFG);
					foreach (string device in infCmd.DeviceDesc)
					{
						Add(element, "DeviceDesc", device);
					}
				}
			}
			if (package.ManualInstall != null)
			{
				XmlElement manualInstall = Add(root, "ManualInstall", null);
				SetAttribute(manualInstall, "type", package.ManualInstall.Type.ToString());
				SetAttribute(manualInstall, "default", package.ManualInstall.Default.ToString());
				AddCmdlines(manualInstall, package.ManualInstall.Cmdline);
			}
			if (package.Files != null)
			{
				XmlElement files = Add(root, "Files", null);
				// AddFileList skips null lists, so Files can end up as an empty element.
				AddFileList(files, "Installer", package.Files.Installers);
				AddFileList(files, "Readme", package.Files.Readmes);
				AddFileList(files, "License", package.Files.Licenses);
				AddFileList(files, "External", package.Files.Externals);
			}
			if (package.ExtrasImages != null)
			{
				XmlElement extrasImages = Add(root, "ExtrasImages", null);
				SetAttribute(extrasImages, "default", package.ExtrasImages.Default.ToString());
				// Image files go directly under ExtrasImages, with no list element between them.
				foreach (FileElement file in package.ExtrasImages.ImageFiles)
				{
					AddFile(extrasImages, file);
				}
			}
			return document;
		}

		/// <summary>
		/// Writes nothing for a null description. Otherwise it adds an element named by name, with
		/// a default attribute and one Desc child per entry.
		/// </summary>
		private static void AddDescription(XmlElement parent, string name, DescriptionElement description)
		{
			if (description != null)
			{
				XmlElement element = Add(parent, name, null);
				SetAttribute(element, "default", description.Default.ToString());
				foreach (DescElement desc in description.Descs)
				{
					SetAttribute(Add(element, "Desc", desc.Desc), "id", desc.Id.ToString());
				}
			}
		}

		private static void AddCmdlines(XmlElement parent, CmdlineElement[] cmdlines)
		{
			foreach (CmdlineElement cmdline in cmdlines)
			{
				XmlElement element = Add(parent, "Cmdline", cmdline.Command);
				SetAttribute(element, "id", cmdline.Id.ToString());
				// Written as "true" or "false", because bool.ToString would give "True" or
				// "False".
				SetAttribute(element, "userContext", cmdline.UserContext ? "true" : "false");
			}
		}

		private static void AddFileList(XmlElement parent, string name, FileList list)
		{
			if (list != null)
			{
				XmlElement element = Add(parent, name, null);
				SetAttribute(element, "type", list.Type.ToString());
				SetAttribute(element, "default", list.Default.ToString());
				// The FileList itself is enumerated to get its FileElement items.
				foreach (FileElement file in list)
				{
					AddFile(element, file);
				}
			}
		}

		private static void AddFile(XmlElement parent, FileElement file)
		{
			XmlElement element = Add(parent, "File", null);
			SetAttribute(element, "id", file.Id.ToString());
			SetAttribute(element, "name", file.Name);
			SetAttribute(element, "crc", file.CRC);
			SetAttribute(element, "size", file.Size.ToString());
		}

		/// <summary>
		/// Writes a rule tree recursively, with each element named by rule.ElementName. A
		/// BooleanElement nests its child rules inside its own element. Any other rule is cast to
		/// DetectionMethodElement, so a different IRule type throws InvalidCastException.
		/// </summary>
		private static void AddRule(XmlElement parent, IRule rule)
		{
			if (rule == null)
			{
				return;
			}
			XmlElement element = Add(parent, rule.ElementName, null);
			if (rule is BooleanElement)
			{
				foreach (IRule child in ((BooleanElement)rule).Rules)
				{
					AddRule(element, child);
				}
				return;
			}
			DetectionMethodElement detectionMethod = (DetectionMethodElement)rule;
			// Each parameter name can have several values. Each value becomes its own sibling
			// element with that name, so a name with values "a" and "b" gives two elements.
			foreach (string name in detectionMethod.Parameters)
			{
				foreach (string value in detectionMethod.Parameters.GetValues(name))
				{
					Add(element, name, value);
				}
			}
			foreach (DeviceElement device in detectionMethod.Devices)
			{
				XmlElement deviceElement = Add(element, "Device", null);
				SetAttribute(deviceElement, "type", device.Type);
				SetAttribute(deviceElement, "index", device.Index.ToString());
				SetAttribute(deviceElement, "parameter", device.Parameter);
			}
		}

		/// <summary>
		/// Creates the element through the parent's OwnerDocument, so it belongs to the same
		/// document; appending an element from another document would throw. A null text leaves the
		/// element without content.
		/// </summary>
		private static XmlElement Add(XmlElement parent, string name, string text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			if (text != null)
			{
				element.InnerText = text;
			}
			parent.AppendChild(element);
			return element;
		}

		/// <summary>
		/// Only null is dropped, so an empty string is still written as an empty attribute.
		/// </summary>
		private static void SetAttribute(XmlElement element, string name, string value)
		{
			if (value != null)
			{
				element.SetAttribute(name, value);
			}
		}
	}
}
