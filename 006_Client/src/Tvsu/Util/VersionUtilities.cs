using System;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using Tvsu.Gur;

namespace Tvsu.Util
{
    /// <summary>
    /// Reads the installed version of what a package updates: a file, a driver or a registry value
    /// </summary>
    public class VersionUtilities
    {
        private const string ENUM_KEY = @"SYSTEM\CurrentControlSet\Enum\";
        private const string CLASS_KEY = @"SYSTEM\CurrentControlSet\Control\Class\";

        private VersionUtilities()
        {
        }

        /// <summary>
        /// The version of a file as a 64 bit process sees it (without the WOW64 redirection) or as a 32 bit one
        /// </summary>
        public static bool GetVersionByFile64(bool is32Bit, string filePath, StringBuilder version)
        {
            // Redirection is turned off only for the 64 bit view, but the finally block turns it
            // back on in both cases, also when reading fails.
            if (!is32Bit)
            {
                Wow64.DisableRedirection();
            }
            try
            {
                return GetVersionByFile32(filePath, version);
            }
            finally
            {
                Wow64.EnableRedirection();
            }
        }

        public static bool GetVersionByFile32(string filePath, StringBuilder version)
        {
            try
            {
                string fileVersion = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                // A missing or blank FileVersion counts as no version. The builder is only
                // appended to, so the caller passes an empty one to get just this value.
                if (fileVersion != null && fileVersion.Trim().Length > 0)
                {
                    version.Append(fileVersion.Trim());
                    return true;
                }
            }
            catch (Exception)
            {
                // no such file
            }
            return false;
        }

        /// <summary>
        /// The version of the driver of the devices of a Plug and Play id (the DriverVersion of their driver's class key)
        /// </summary>
        public static bool GetVersionByPnPID(string pnpID, StringBuilder version)
        {
            RegistryKey devices = Registry.LocalMachine.OpenSubKey(ENUM_KEY + pnpID);
            if (devices == null)
            {
                return false;
            }
            // The first instance whose Driver value leads to a class key with a DriverVersion
            // wins. Instances that lack any link in that chain are skipped.
            foreach (string instance in devices.GetSubKeyNames())
            {
                RegistryKey device = devices.OpenSubKey(instance);
                // Driver holds a path relative to CLASS_KEY: a device class GUID followed by an
                // instance number.
                object driver = device == null ? null : device.GetValue("Driver");
                RegistryKey driverKey = driver == null ? null : Registry.LocalMachine.OpenSubKey(CLASS_KEY + driver);
                object driverVersion = driverKey == null ? null : driverKey.GetValue("DriverVersion");
                if (driverVersion != null)
                {
                    version.Append(driverVersion.ToString());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The value of a registry key (ROOT\sub\key) in the 64 bit or the 32 bit view of the registry
        /// </summary>
        public static bool GetVersionByReg(string registryKey, string valueName, bool is32Bit, StringBuilder version)
        {
            int separator = registryKey.IndexOf('\\');
            RegistryHive hive;
            // The hive prefix is matched case-insensitively after HKEY_ and the underscores are
            // dropped, so HKEY_LOCAL_MACHINE becomes LOCALMACHINE, that is
            // RegistryHive.LocalMachine. A key without a backslash, or with a prefix that names no
            // hive, gives false.
            if (separator < 0 || !Enum.TryParse(registryKey.Substring(0, separator).Replace("HKEY_", "").Replace("_", ""), true, out hive))
            {
                return false;
            }
            object value;
            // The view is named explicitly, so the result does not depend on the bitness of this
            // process.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, is32Bit ? RegistryView.Registry32 : RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(registryKey.Substring(separator + 1)))
            {
                value = key == null ? null : key.GetValue(valueName);
            }
            if (value == null)
            {
                return false;
            }
            version.Append(value.ToString());
            return true;
        }
    }
}
