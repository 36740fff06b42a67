/*
 * Applies one registry change described by a space-separated command string. An add writes a typed
 * value under a subkey of one of five root hives, creating the subkey if needed, and a delete
 * removes the named value. ExecuteRegistryOperation splits the string into tokens; Execute
 * rebuilds the root, subkey, value name, data and type from the tokens between the /key, /value
 * and /type markers and calls WriteInRegistry or CleanRegistry. It returns 1 when the change
 * throws inside its try block and 0 on success or for an unrecognised operation.
 */
using Microsoft.Win32;

namespace Tvsu.Util
{
    public class RegistryUtil
    {
        /// <summary>
        /// Section markers: a token that starts with one of these ends the subkey, value-name or
        /// data section.
        /// </summary>
        private const string VALUE = "/value";
        private const string TYPE = "/type";
        private const string KEY = "/key";
        /// <summary>
        /// expand_sz, dword and qword, in any case, select those kinds and parse val as a 32- or
        /// 64-bit integer for the numeric ones; any other type writes val as a plain string. An
        /// unrecognised root writes nothing.
        /// </summary>
        private static void WriteInRegistry(string root, string subkey, string key, string val, string type)
        {
            object data = val;
            RegistryValueKind kind = RegistryValueKind.String;
            switch (type.ToLower())
            {
                case "expand_sz":
                    kind = RegistryValueKind.ExpandString;
                    break;
                case "dword":
                    data = int.Parse(val);
                    kind = RegistryValueKind.DWord;
                    break;
                case "qword":
                    data = long.Parse(val);
                    kind = RegistryValueKind.QWord;
                    break;
            }
            // Root names must match exactly, case included.
            if (root.CompareTo("HKEY_LOCAL_MACHINE") == 0)
            {
                RegistryKey rkey = Registry.LocalMachine.CreateSubKey(subkey);
                rkey.SetValue(key, data, kind);
            }
            else if (root.CompareTo("HKEY_CLASSES_ROOT") == 0)
            {
                RegistryKey rkey = Registry.ClassesRoot.CreateSubKey(subkey);
                rkey.SetValue(key, data, kind);
            }
            else if (root.CompareTo("HKEY_CURRENT_USER") == 0)
            {
                RegistryKey rkey = Registry.CurrentUser.CreateSubKey(subkey);
                rkey.SetValue(key, data, kind);
            }
            else if (root.CompareTo("HKEY_USERS") == 0)
            {
                RegistryKey rkey = Registry.Users.CreateSubKey(subkey);
                rkey.SetValue(key, data, kind);
            }
            else if (root.CompareTo("HKEY_CURRENT_CONFIG") == 0)
            {
                RegistryKey rkey = Registry.CurrentConfig.CreateSubKey(subkey);
                rkey.SetValue(key, data, kind);
            }
        }

        private static void CleanRegistry(string root, string subkey, string key)
        {
            if (root.CompareTo("HKEY_LOCAL_MACHINE") == 0)
            {
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(subkey, true);
                // Passing false ignores a missing value, but a missing subkey makes OpenSubKey
                // return null, so this call throws and Execute returns 1.
                rkey.DeleteValue(key, false);
            }
            else if (root.CompareTo("HKEY_CLASSES_ROOT") == 0)
            {
                RegistryKey rkey = Registry.ClassesRoot.OpenSubKey(subkey, true);
                rkey.DeleteValue(key, false);
            }
            else if (root.CompareTo("HKEY_CURRENT_USER") == 0)
            {
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(subkey, true);
                rkey.DeleteValue(key, false);
            }
            else if (root.CompareTo("HKEY_USERS") == 0)
            {
                RegistryKey rkey = Registry.Users.OpenSubKey(subkey, true);
                rkey.DeleteValue(key, false);
            }
            else if (root.CompareTo("HKEY_CURRENT_CONFIG") == 0)
            {
                RegistryKey rkey = Registry.CurrentConfig.OpenSubKey(subkey, true);
                rkey.DeleteValue(key, false);
            }
        }

        public static int ExecuteRegistryOperation(string command)
        {
            string[] args = command.Split(new char[] { ' ' });

            if (args == null)
            {
                return 1;
            }

            return Execute(args);
        }

        /// <summary>
        /// Expects the tokens in this order: operation, a second token that is not read,
        /// root\subkey (possibly over several tokens), /key, value-name tokens, /value, data
        /// tokens, /type and the type. Tokens in each section are rejoined with single spaces, so
        /// names and data may contain spaces; fewer than three tokens make args[2] throw before the
        /// try block.
        /// </summary>
        private static int Execute(string[] args)
        {
            string subkey = "";
            string valueName = "";
            string data = "";
            string operation = "";
            string regType = "";
            string hkey = "";

            operation = args[0];
            int index = 0;
            int valIndex = 0;
            int typeIndex = 0;
            // The root hive is the text of the third token up to its first backslash.
            char[] opt = args[2].ToCharArray();
            for (int j = 0; j < opt.Length; j++)
            {
                if (opt[j] == '\\')
                {
                    break;
                }
                hkey += opt[j];
            }
            // For example, tokens HKEY_CURRENT_USER\Software\A and B give
            // HKEY_CURRENT_USER\Software\A B plus a trailing space; removing the 17-character root
            // and its backslash leaves Software\A B.
            for (index = 2; index < args.Length; index++)
            {
                if (args[index].StartsWith(KEY))
                {
                    break;
                }
                else
                {
                    subkey = subkey + args[index] + " ";
                }
            }

            //remove root key
            subkey = subkey.Remove(0, hkey.Length + 1);

            for (valIndex = index + 1; valIndex < args.Length; valIndex++)
            {
                if (args[valIndex].StartsWith(VALUE))
                {
                    break;
                }
                else
                {
                    valueName = valueName + args[valIndex] + " ";
                }
            }
            for (typeIndex = valIndex + 1; typeIndex < args.Length; typeIndex++)
            {
                if (args[typeIndex].StartsWith(TYPE))
                {
                    break;
                }
                else
                {
                    data = data + args[typeIndex] + " ";
                }
            }
            try
            {
                // The token after /type is the type. Without a /type marker, typeIndex equals
                // args.Length and this throws, returning 1; delete reads it too, so it also needs
                // /type.
                regType = args[typeIndex + 1];

                if (operation.CompareTo("/add") == 0)
                {
                    data = data.Trim();
                    subkey = subkey.Trim();
                    valueName = valueName.Trim();
                    WriteInRegistry(hkey, subkey, valueName, data, regType);
                }
                else if (operation.CompareTo("/delete") == 0)
                {
                    data = data.Trim();
                    subkey = subkey.Trim();
                    valueName = valueName.Trim();
                    CleanRegistry(hkey, subkey, valueName);
                }
                else
                {
                    // Unknown operations change nothing and still return 0.
                    return 0;
                }
            }
            catch (System.Exception e)
            {
                Tvsu.Util.Log.TvsuLogger.Instance.Severe(
                      "Error occurred in registry operation, error message: " + e.Message);
                return 1;
            }
            return 0;
        }
    }
}
