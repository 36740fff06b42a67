using System;
using System.Collections.Specialized;
using Telrevex.XmlPackageProcessor;
using Tvsu.Egather;
using Tvsu.Util.Log;

using Level = Telrevex.Util.Log.Level;

namespace Tvsu.Gur
{
    /// <summary>
    /// Evaluates the detection methods of the rules: the element names and the values they hold (a value
    /// followed by * may stand more than once):
    /// <code>
    /// _OS            OS*                                  the eGather OS starts with one of them (* for any text)
    /// _PnPID         HardwareID*                          a Plug and Play id of the system matches one of the levels
    /// _Driver        Service, Version | Level             the version of an installed driver service
    /// _Bios          Level                                the BIOS version
    /// _EmbeddedController Level                           the embedded controller version
    /// _Software      ProductCode*                         a program of Add/Remove Programs
    /// _CPUAddressWidth AddressWidth                       32 or 64
    /// _FileExists    File*                                all the files exist
    /// _FileVersion   File, Version | Level                the version of a file
    /// _FileDate      File, Operator, Date*, TimeZone*     GT, LT, EQ or BT (between) YYYY-MM-DD dates
    /// _ExternalDetection Cmdline, RC                      the exit code of a command is in the RC list
    /// _FreeSpace     Operator, Size                       GT, LT or EQ nMB or nGB of the system drive
    /// _Memory        Operator, Size                       the same for the memory
    /// _Ioctl         Device elements                      the devices answer
    /// _OpticalDrive  Type*, Name*                         an optical drive of the types and names
    /// _Coreq         Name[, Version | Level]              the package of that name is a candidate too
    /// _RegistryKey   Key*                                 the keys (ROOT\sub\key) exist
    /// _RegistryKeyValue Key, KeyName, Version | Level | Value* [, Type]   REG_SZ (default), REG_MULTI_SZ, REG_DWORD, REG_BINARY (hex)
    /// </code>
    /// Versions are the patterns of Tvsu.Gur.Version, levels the ones of LevelVersionParser.parseLevel.
    /// </summary>
    public class DetectionMethodEvaluator
    {
        private static TvsuLogger logger = TvsuLogger.Instance;
        private EgatherParser parser;
        private RegistryDetectionMethods registry = new RegistryDetectionMethods();

        public DetectionMethodEvaluator(EgatherParser parser)
        {
            this.parser = parser;
        }

        /// <summary>
        /// A rule that is not a detection method, or an unknown element name, is logged and
        /// evaluates false.
        /// </summary>
        public bool EvalDetectionMethod(IRule rule)
        {
            DetectionMethodElement method = rule as DetectionMethodElement;
            if (method == null)
            {
                logger.Logger.Log(Level.Warning, "Not a detection method: " + rule.ElementName);
                return false;
            }
            NameValueCollection values = method.Parameters;
            switch (method.ElementName)
            {
                case "_OS":
                    // The single OS string is wrapped in an array, and its patterns match as
                    // supported systems, not as levels.
                    return AnyMatches(values.GetValues("OS"), new string[] { parser.OS }, false);
                case "_PnPID":
                    return AnyMatches(values.GetValues("HardwareID"), parser.PnPIDs, true);
                case "_Driver":
                    // True when any driver whose service name matches case-insensitively passes
                    // the version or level check. With neither given, the name alone is enough.
                    foreach (EgatherParser.DriverInformation driver in parser.DriverInfo)
                    {
                        if (string.Compare(driver.ServiceName, values["Service"], true) == 0 && VersionOrLevel(values, driver.ServiceVersion))
                        {
                            return true;
                        }
                    }
                    return false;
                case "_Bios":
                    return LevelVersionParser.parseLevel(values["Level"], parser.Bios);
                case "_EmbeddedController":
                    return LevelVersionParser.parseLevel(values["Level"], parser.EmbeddedControllerVersion);
                case "_Software":
                    return AnyMatches(values.GetValues("ProductCode"), parser.AddRemoveProgramsProductCodes, true);
                case "_CPUAddressWidth":
                    // Exact, case-sensitive string comparison with the eGather value.
                    return values["AddressWidth"] == parser.CPUAddressWidth;
                case "_FileExists":
                    return NoEgatherDetectionMethods.evalFileExists(values.GetValues("File"));
                case "_FileVersion":
                    // Version takes precedence over Level when both are given.
                    return values["Version"] != null
                        ? NoEgatherDetectionMethods.evalFileVersionByVersion(values["File"], values["Version"])
                        : NoEgatherDetectionMethods.evalFileVersionByLevel(values["File"], values["Level"]);
                case "_FileDate":
                    // TimeZone is optional, and each value must be an integer. Example: ["-5",
                    // "1"] gives {-5, 1}. A non-integer makes Int32.Parse throw, and that
                    // exception leaves this method.
                    string[] zones = values.GetValues("TimeZone");
                    int[] timeZones = new int[zones == null ? 0 : zones.Length];
                    for (int i = 0; i < timeZones.Length; i++)
                    {
                        timeZones[i] = Int32.Parse(zones[i]);
                    }
                    return NoEgatherDetectionMethods.evalFileDate(values["File"], values["Operator"], values.GetValues("Date"), timeZones);
                case "_ExternalDetection":
                    return NoEgatherDetectionMethods.evalExternalDetection(values["Cmdline"], values["RC"]);
                case "_FreeSpace":
                    return NoEgatherDetectionMethods.evalFreeSpace(values["Operator"], values["Size"]);
                case "_Memory":
                    return NoEgatherDetectionMethods.evalMemDetect(values["Operator"], values["Size"]);
                case "_Ioctl":
                    return NoEgatherDetectionMethods.evalIoctl(method.Devices);
                case "_OpticalDrive":
                    return NoEgatherDetectionMethods.evalOpticalDrive(values.GetValues("Type"), values.GetValues("Name"));
                case "_Coreq":
                    // Version takes precedence; a missing Level is passed as "*".
                    return values["Version"] != null
                        ? NoEgatherDetectionMethods.evalCoreqByVersion(values["Name"], values["Version"])
                        : NoEgatherDetectionMethods.evalCoreqByLevel(values["Name"], values["Level"] == null ? "*" : values["Level"]);
                case "_RegistryKey":
                    return registry.EvalRegistryKey(values.GetValues("Key"));
                case "_RegistryKeyValue":
                    return EvalRegistryKeyValue(values);
                default:
                    logger.Logger.Log(Level.Warning, "Unknown detection method: " + method.ElementName);
                    return false;
            }
        }

        /// <summary>
        /// Precedence is Version, then Level, then Value read by Type. A missing or unknown Type
        /// compares Value as a string.
        /// </summary>
        private bool EvalRegistryKeyValue(NameValueCollection values)
        {
            string key = values["Key"];
            string name = values["KeyName"];
            if (values["Version"] != null)
            {
                return registry.EvalRegistryValueByVersion(key, name, values["Version"]);
            }
            if (values["Level"] != null)
            {
                return registry.EvalRegistryValueByLevel(key, name, values["Level"]);
            }
            switch (values["Type"])
            {
                case "REG_MULTI_SZ":
                    return registry.EvalRegistryKeyValueByValue(key, name, values.GetValues("Value"));
                case "REG_DWORD":
                    // REG_DWORD values are decimal text, and a non-integer throws.
                    return registry.EvalRegistryKeyValueByValue(key, name, Int32.Parse(values["Value"]));
                case "REG_BINARY":
                    // Hex pairs become bytes: "0A1F" gives {0x0A, 0x1F}. An odd final digit is
                    // dropped, and a missing Value throws.
                    string hex = values["Value"];
                    byte[] bytes = new byte[hex.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                    }
                    return registry.EvalRegistryKeyValueByValue(key, name, bytes);
                default:
                    return registry.EvalRegistryKeyValueByValue(key, name, values["Value"]);
            }
        }

        /// <summary>
        /// Whether one of the patterns matches one of the values, as a level or as a system
        /// </summary>
        private static bool AnyMatches(string[] patterns, string[] values, bool asLevel)
        {
            // A missing list on either side is false, and null values are skipped. Each pattern is
            // tried against every value, and the first match wins.
            if (patterns == null || values == null)
            {
                return false;
            }
            foreach (string pattern in patterns)
            {
                foreach (string value in values)
                {
                    if (value != null && (asLevel ? LevelVersionParser.parseLevel(pattern, value) : LevelVersionParser.parseSupportedSystems(pattern, value)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Version takes precedence. With neither Version nor Level given, any version matches.
        /// </summary>
        private static bool VersionOrLevel(NameValueCollection values, string version)
        {
            if (values["Version"] != null)
            {
                return LevelVersionParser.parseVersion(values["Version"], version);
            }
            return values["Level"] == null || LevelVersionParser.parseLevel(values["Level"], version);
        }
    }
}
