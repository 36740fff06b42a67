/*
 * Reads registry keys and values through the ANSI Advapi32 calls, so that after
 * Wow64.DisableRedirection the queries reach the 64-bit registry view. Each static method maps the
 * root name to a predefined handle and picks the access mask from the redirection flag. It then
 * opens the subkey, queries into a 256-byte buffer, and closes the handle in a finally block.
 * QueryRegValue first asks GetRegValueType for the stored type and throws on a mismatch, then
 * reads the data, retrying with a larger buffer when the first one is too small. ExistsValueName
 * uses the managed Microsoft.Win32 classes instead and ignores the redirection flag.
 */
using Tvsu.Environment;
using Tvsu.Util.Log;
using Telrevex.Util.Log;
using System.Runtime.InteropServices;
using System;
using System.Text;
using System.Collections;

namespace Tvsu.Gur
{
    public class Wow64RegistryKey
    {
        /// <summary>
        /// Predefined root handles passed as hKey to RegOpenKeyExA; TransferKeyName chooses among
        /// them by name.
        /// </summary>
        private static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)0x80000000;
        private static UIntPtr HKEY_CURRENT_USER = (UIntPtr)0x80000001;
        private static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002;
        private static UIntPtr HKEY_USERS = (UIntPtr)0x80000003;
        private static UIntPtr HKEY_CURRENT_CONFIG = (UIntPtr)0x80000005;
        const int KEY_QUERY_VALUE = 0x00000001;
        /// <summary>
        /// Returned by RegQueryValueExA when the buffer is too small; the type and the needed byte
        /// count are still reported, so callers that only need those treat it as success.
        /// </summary>
        const uint ERROR_MORE_DATA = 234;

        private const int KEY_WOW64_64KEY = 0x0100;
        /// <summary>
        /// Query access combined with the 64-bit view flag (0x0100 | 0x0001 = 0x0101), used when
        /// redirection has been disabled.
        /// </summary>
        private const int KEY_ALL_WOW64 = 0x0101;
        private static TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Returns 0 on success; the handle it yields must be released with RegCloseKey, which
        /// every caller does.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern uint RegOpenKeyExA(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("Advapi32.dll")]
        private static extern uint RegCloseKey(IntPtr hKey);

        /// <summary>
        /// lpcbData is in/out: the buffer size on entry, then the data size (or the size needed) on
        /// return; lpType receives the stored type code.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern uint RegQueryValueExA(IntPtr hKey, string lpValueName, uint lpReserved, ref uint lpType, byte[] lpData, ref int lpcbData);
        public Wow64RegistryKey()
        {
            
        }
        /// <summary>
        /// Matching ignores case through ToUpper; any unrecognised name falls back to
        /// HKEY_CLASSES_ROOT rather than failing, and a null name throws.
        /// </summary>
        private static UIntPtr TransferKeyName(string keyName)
        {
            switch (keyName.ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return HKEY_USERS;
                case "HKEY_CURRENT_CONFIG":
                    return HKEY_CURRENT_CONFIG;
                default:
                    return HKEY_CLASSES_ROOT;
            }

        }
        /// <summary>
        /// Builds "root\subkey" and tests it against the RegistryLevelTable entries stored under
        /// integer keys 1 to Count, in that order; the first entry that is a case-sensitive prefix
        /// wins, and its key becomes the enum value. Example: if entry 2 is
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\A" and the path is "HKEY_LOCAL_MACHINE\SOFTWARE\A\B", the
        /// result is the RegistryLevel with value 2.
        /// </summary>
        internal static RegistryLevel GetRegistryValueLevel(string keyName, string subKeyName)
        {
            Hashtable table = EnvironmentManager.RegistryLevelTable;
            StringBuilder path = new StringBuilder();
            path.Append(keyName).Append(@"\").Append(subKeyName);

            for (int i = 1; i <= table.Count; i++)
            {
                string item = table[i] as string;
                if (path.ToString().StartsWith(item))
                {
                    return (RegistryLevel)Enum.ToObject(typeof(RegistryLevel), i);
                }
            }

            return RegistryLevel.InvalidLevel;
        }

        /// <summary>
        /// Returns the stored type when the value can be read; otherwise it falls back on the
        /// path's level: UNKNOWN for ComputerPreferences and STRING for every other level.
        /// </summary>
        private static RegType GetRegValueType(string keyName, string subKeyName, string valueName)
        {
            // Only the type is wanted here, so a value larger than 256 bytes still succeeds
            // through ERROR_MORE_DATA.
            byte[] buf = new byte[0x0100];
            uint vType = 0u;
            int length = buf.Length;

            UIntPtr rootKey = TransferKeyName(keyName);
            IntPtr hKey = IntPtr.Zero;

            int wow64Mode = KEY_QUERY_VALUE;

            RegistryLevel level = GetRegistryValueLevel(keyName, subKeyName);

            // The 64-bit view is requested only on a 64-bit OS after redirection was turned off
            // through Wow64.DisableRedirection.
            if (Wow64.Is64bitOS && !Wow64.IsWow64RedirectionEnabled) // this is where we are dealing with 32bit app on x64, when wow64 mode is disabled
            {
                wow64Mode = KEY_ALL_WOW64;
            }

            if (RegOpenKeyExA(rootKey, subKeyName, 0, wow64Mode, out hKey) == 0)
            {
                try
                {
                    try
                    {
                        uint result = RegQueryValueExA(hKey, valueName, 0, ref vType, buf, ref length);
                        if (result == 0 || result == ERROR_MORE_DATA)
                        {
                            // Enum.Parse receives the decimal text of the type code; for example,
                            // code 1 becomes "1" and then the RegType whose value is 1.
                            return (RegType)Enum.Parse(typeof(RegType), vType.ToString(), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged at Fine level and swallowed, so the level-based default below is
                        // returned.
                        logger.Logger.Log(Level.Fine, "RegQueryValueExA exception: " + ex.Message);
                    }

                }
                finally
                {
                    // Runs on every path, including the return inside the try, so the handle is
                    // always released once opened.
                    RegCloseKey(hKey);
                }
            }

            if (level == RegistryLevel.ComputerPreferences)
            {
                return RegType.UNKNOWN;
            }
            else
            {
                return RegType.STRING;
            }
        }

        /// <summary>
        /// Managed counterpart of TransferKeyName, with the same fallback to ClassesRoot.
        /// </summary>
        private Microsoft.Win32.RegistryKey GetRegistryKeyObject(string keyName)
        {
            switch (keyName.ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "HKEY_CURRENT_USER":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "HKEY_USERS":
                    return Microsoft.Win32.Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Microsoft.Win32.Registry.CurrentConfig;
                default:
                    return Microsoft.Win32.Registry.ClassesRoot;
            }

        }

        /// <summary>
        /// Only checks that the subkey can be opened for query access; the handle is closed at
        /// once.
        /// </summary>
        public static bool OpenRegKey(string keyName, string subKeyName)
        {

            UIntPtr rootKey = TransferKeyName(keyName);
            IntPtr hKey = IntPtr.Zero;

            int wow64Mode = KEY_QUERY_VALUE;

            if (Wow64.Is64bitOS && !Wow64.IsWow64RedirectionEnabled) 
            {
                wow64Mode = KEY_ALL_WOW64;
            }

            if (RegOpenKeyExA(rootKey, subKeyName, 0, wow64Mode, out hKey) == 0)
            {
                RegCloseKey(hKey);
                return true;
            }
            else
            {
                int errCode = Marshal.GetLastWin32Error();

                return false;
            }
        }

        /// <summary>
        /// True only when the subkey opens and the named value exists; a value larger than the
        /// buffer still counts as present through ERROR_MORE_DATA.
        /// </summary>
        public static bool OpenRegKey(string keyName, string subKeyName, string valueName)
        {

            UIntPtr rootKey = TransferKeyName(keyName);
            IntPtr hKey = IntPtr.Zero;

            int wow64Mode = KEY_QUERY_VALUE;

            byte[] buf = new byte[0x0100];
            // Overwritten by the query with the actual type code.
            uint dataType = (uint)RegType.ALL;
            int length = buf.Length;

            if (Wow64.Is64bitOS && !Wow64.IsWow64RedirectionEnabled)
            {
                wow64Mode = KEY_ALL_WOW64;
            }

            if (RegOpenKeyExA(rootKey, subKeyName, 0, wow64Mode, out hKey) == 0)
            {

                try
                {
                    uint result = RegQueryValueExA(hKey, valueName, 0, ref dataType, buf, ref length);
                    if (result == 0 || result == ERROR_MORE_DATA)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    logger.Logger.Log(Level.Fine, "RegQueryValueExA exception: " + ex.Message);
                }
                finally
                {
                    RegCloseKey(hKey);
                }

            }
            else
            {
                int errCode = Marshal.GetLastWin32Error();
            }
            // Reached when the subkey cannot be opened or the query threw.
            return false;
        }

        /// <summary>
        /// Throws when the type from GetRegValueType, including its fallback, differs from
        /// expectedType. It returns an empty array when the subkey cannot be opened or the query
        /// throws, null when the query returns any other error code, and otherwise exactly the
        /// value's bytes.
        /// </summary>
        public static byte[] QueryRegValue(string keyName, string subKeyName, string valueName, RegType expectedType)
        {
            byte[] RegValueBytes = new byte[0];

            byte[] buf = new byte[0x0100];
            uint dataType = (uint)RegType.ALL;
            int length = buf.Length;

            UIntPtr rootKey = TransferKeyName(keyName);
            IntPtr hKey = IntPtr.Zero;

            int wow64Mode = KEY_QUERY_VALUE;

            if (Wow64.Is64bitOS && !Wow64.IsWow64RedirectionEnabled) // this is where we are dealing with 32bit app on x64, when wow64 mode is disabled
            {
                wow64Mode = KEY_ALL_WOW64;
            }

            RegType type = GetRegValueType(keyName, subKeyName, valueName);
            

            if (expectedType != type)
            {
                throw new Exception("The type is not matched");
            }

            if (RegOpenKeyExA(rootKey, subKeyName, 0, wow64Mode, out hKey) == 0)
            {
                try
                {
                    try
                    {
                        uint result = RegQueryValueExA(hKey, valueName, 0, ref dataType, buf, ref length);
                        // Example: for a 300-byte value, the first call returns 234 with length
                        // set to 300, and the second call reads all 300 bytes into the new buffer.
                        if (result == ERROR_MORE_DATA)
                        {
                            buf = new byte[length];
                            result = RegQueryValueExA(hKey, valueName, 0, ref dataType, buf, ref length);
                        }
                        if (result == 0)
                        {
                            // Copies only length bytes, because the buffer can be larger than the
                            // data; 10 bytes in the 256-byte buffer give a 10-byte result.
                            RegValueBytes = new byte[length];
                            Array.Copy(buf, 0, RegValueBytes, 0, length);

                        }
                        else
                        {

                            RegValueBytes = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Logger.Log(Level.Fine, "RegQueryValueExA exception: " + ex.Message);
                    }

                }
                finally
                {
                    RegCloseKey(hKey);
                }
            }

            return RegValueBytes;

        }

        /// <summary>
        /// Maps the stored type code to a .NET type name; it returns "" for any other type, and
        /// also when the key or value cannot be read.
        /// </summary>
        public static string QueryRegValueType(string keyName, string subKeyName, string valueName)
        {
            string valueType = "";
            byte[] buf = new byte[0x0100];
            uint dataType = (uint)RegType.ALL;
            int length = buf.Length;

            UIntPtr rootKey = TransferKeyName(keyName);
            IntPtr hKey = IntPtr.Zero;

            int wow64Mode = KEY_QUERY_VALUE;


            if (Wow64.Is64bitOS && !Wow64.IsWow64RedirectionEnabled) // this is where we are dealing with 32bit app on x64, when wow64 mode is disabled
            {
                wow64Mode = KEY_ALL_WOW64;
            }

            if (RegOpenKeyExA(rootKey, subKeyName, 0, wow64Mode, out hKey) == 0)
            {
                try
                {
                    try
                    {
                        uint result = RegQueryValueExA(hKey, valueName, 0, ref dataType, buf, ref length);
                        if (result == 0 || result == ERROR_MORE_DATA)
                        {
                            switch (dataType)
                            {
                                case (uint)RegType.STRING:
                                    valueType = "String";
                                    break;
                                case (uint)RegType.BYTEARRAY:
                                    valueType = "Byte[]";
                                    break;
                                case (uint)RegType.INT32:
                                    valueType = "Int32";
                                    break;
                                case (uint)RegType.STRINGARRAY:
                                    valueType = "String[]";
                                    break;
                                default:
                                    valueType = "";
                                    break;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Logger.Log(Level.Fine, "RegQueryValueExA exception: " + ex.Message);
                    }

                }
                finally
                {
                    RegCloseKey(hKey);
                }
            }

            return valueType;

        }

        /// <summary>
        /// Value names are compared ignoring case through ToLower; a missing subkey gives false.
        /// </summary>
        public bool ExistsValueName(string root, string key, string name)
        {
            Microsoft.Win32.RegistryKey r = GetRegistryKeyObject(root);

            Microsoft.Win32.RegistryKey subKey = r.OpenSubKey(key);
            string[] names = subKey == null ? null : subKey.GetValueNames();

            if (names != null)
            {
                foreach (string valueName in names)
                {
                    if (valueName.ToLower() == name.ToLower())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

    }

}
