// Stand-in for ia.exe, the maker's system inventory tool (eGather), which EgatherExecutor runs through
// TvsuCommandLauncher. It writes <filename>.XML in the layout EgatherParser reads
// (SECTION/TABLE/ROW/ASC|STR, by ID), from this machine's own facts: the DMI of /sys/class/dmi/id
// (vendor, model, BIOS), the OS, the PCI devices as Plug and Play ids, their drivers and the disks.
//   ia -filename<path> [-silent] [-local] [-section NAME ...] [-probes NAME ...] [-p ...]
// Only the sections named (underscores for spaces) are written, all of them when none is.
// Exits with 0, 1 when the output file can not be written, 2 without -filename.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace IA
{
    class IA
    {
        static ArrayList sections = new ArrayList();

        static int Main(string[] args)
        {
            string file = null;
            bool names = false;
            foreach (string arg in args)
            {
                if (arg.StartsWith("-filename"))
                {
                    file = arg.Substring("-filename".Length).Trim('"');
                }
                names = arg.StartsWith("-") ? arg == "-section" || arg == "-probes" : names;
                if (names && !arg.StartsWith("-"))
                {
                    sections.Add(arg.Replace('_', ' ').ToUpper());
                }
            }
            if (file == null)
            {
                Console.Error.WriteLine("Usage: ia -filename<path> [-section NAME ...]");
                return 2;
            }
            try
            {
                using (XmlTextWriter xml = new XmlTextWriter(file + ".XML", Encoding.UTF8))
                {
                    xml.Formatting = Formatting.Indented;
                    xml.WriteStartElement("EGATHER");
                    WriteSections(xml);
                    xml.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }

        static void WriteSections(XmlTextWriter xml)
        {
            string bits = System.Environment.Is64BitOperatingSystem ? "64" : "32";
            if (Start(xml, "SYSTEM SUMMARY"))
            {
                Table(xml, "System Summary", "", "ASC", "System Vendor", Dmi("sys_vendor"), "System Model", Dmi("product_name"));
                Table(xml, "Operating System", "", "ASC", "OS", System.Environment.OSVersion.Platform.ToString(),
                    "Name", System.Environment.OSVersion.VersionString, "Service Level", System.Environment.OSVersion.ServicePack,
                    "CPU Address Width", bits, "CPU Architecture", bits == "64" ? "x64" : "x86");
                xml.WriteEndElement();
            }
            if (Start(xml, "SMBIOS INFORMATION"))
            {
                Table(xml, "BIOS Information", "", "ASC", "Version", Dmi("bios_version"), "Release Date", Dmi("bios_date"));
                xml.WriteEndElement();
            }
            if (Start(xml, "Firmware Information"))
            {
                Table(xml, "Firmware Information", "EC", "STR", "Version", Dmi("ec_firmware_release"));
                xml.WriteEndElement();
            }
            if (Start(xml, "Installed Software"))
            {
                xml.WriteStartElement("TABLE");
                xml.WriteAttributeString("ID", "Software shown by Add/Remove Programs");
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            if (Start(xml, "DEVICE DRIVERS AND SERVICES"))
            {
                xml.WriteStartElement("TABLE");
                xml.WriteAttributeString("ID", "Device Drivers");
                foreach (string driver in Folders("/sys/bus/pci/drivers"))
                {
                    string name = Path.GetFileName(driver);
                    Row(xml, "STR", "Service", name, "Version", Read("/sys/module/" + name + "/version"), "Path", driver, "Timestamp", "");
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            if (Start(xml, "IDE DEVICE INFORMATION"))
            {
                xml.WriteStartElement("TABLE");
                xml.WriteAttributeString("ID", "IDE SMART Devices");
                foreach (string disk in Folders("/sys/block"))
                {
                    if (File.Exists(disk + "/device/model"))
                    {
                        Row(xml, "ASC", "Model", Read(disk + "/device/model"), "Firmware", Read(disk + "/device/firmware_rev"));
                    }
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            if (Start(xml, "DEVICE MANAGER SETTINGS"))
            {
                xml.WriteStartElement("TABLE");
                xml.WriteAttributeString("ID", "Device Manager Hardware IDs");
                foreach (string device in Folders("/sys/bus/pci/devices"))
                {
                    string id = "PCI\\VEN_" + Hex(device + "/vendor") + "&DEV_" + Hex(device + "/device");
                    Row(xml, "STR", "HardwareID", id + "&SUBSYS_" + Hex(device + "/subsystem_device") + Hex(device + "/subsystem_vendor")
                        + "&REV_" + Hex(device + "/revision") + "," + id, "CompatibleIDs", "PCI\\CC_" + Hex(device + "/class"));
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Starts a section if it is asked for
        /// </summary>
        static bool Start(XmlTextWriter xml, string section)
        {
            if (sections.Count > 0 && !sections.Contains(section.ToUpper()))
            {
                return false;
            }
            xml.WriteStartElement("SECTION");
            xml.WriteAttributeString("ID", section);
            return true;
        }

        static void Table(XmlTextWriter xml, string table, string row, string type, params string[] values)
        {
            xml.WriteStartElement("TABLE");
            xml.WriteAttributeString("ID", table);
            xml.WriteStartElement("ROW");
            xml.WriteAttributeString("ID", row);
            Values(xml, type, values);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        static void Row(XmlTextWriter xml, string type, params string[] values)
        {
            xml.WriteStartElement("ROW");
            Values(xml, type, values);
            xml.WriteEndElement();
        }

        static void Values(XmlTextWriter xml, string type, string[] values)
        {
            for (int i = 0; i < values.Length; i += 2)
            {
                xml.WriteStartElement(type);
                xml.WriteAttributeString("ID", values[i]);
                xml.WriteString(values[i + 1]);
                xml.WriteEndElement();
            }
        }

        static string Dmi(string name)
        {
            return Read("/sys/class/dmi/id/" + name);
        }

        static string Hex(string file)
        {
            string value = Read(file);
            return (value.StartsWith("0x") ? value.Substring(2) : value).ToUpper();
        }

        static string Read(string file)
        {
            try
            {
                return File.ReadAllText(file).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        static string[] Folders(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder) : new string[0];
        }
    }
}
