using System;
using System.Collections;
using Tvsu.Environment;
using Tvsu.Gur;

namespace Tvsu.Helpers
{
    /// <summary>
    /// Remembers the registry level (EnvironmentManager.RegistryLevelTable) at which each setting was read,
    /// so that a setting held by a policy is not written to a level that is read after it.
    /// </summary>
    public class MatchingTable
    {
        /// <summary>
        /// Keyed by the lower-cased setting path with its level prefix removed, so one setting read
        /// at different levels shares one entry.
        /// </summary>
        private static Hashtable levels = new Hashtable();

        /// <summary>
        /// Gets the level of a value that has been read, and remembers it for its setting
        /// </summary>
        public static RegistryLevel GetLevel(string root, string key, string field)
        {
            // The level is recorded on every read, so a later read of the same setting overwrites
            // the level noted before.
            RegistryLevel level = Wow64RegistryKey.GetRegistryValueLevel(root, key);
            levels[SettingOf(root, key, field, level)] = level;
            return level;
        }

        /// <summary>
        /// Whether a value may be written: not when its setting was read from a level that is read before this one
        /// </summary>
        public static bool WriteOrNot(string root, string key, string field)
        {
            RegistryLevel level = Wow64RegistryKey.GetRegistryValueLevel(root, key);
            object read = levels[SettingOf(root, key, field, level)];
            // A setting that was never read may always be written; otherwise only when its read
            // level compares equal to or above this level.
            return read == null || (RegistryLevel)read >= level;
        }

        /// <summary>
        /// The path of a value below the prefix of its level, which is the same at every level
        /// </summary>
        private static string SettingOf(string root, string key, string field, RegistryLevel level)
        {
            string path = root + @"\" + key + @"\" + field;
            string prefix = EnvironmentManager.RegistryLevelTable[(int)level] as string;
            // Assumes the path begins with the level's prefix, since only the prefix's length is
            // used to cut it off.
            return (prefix == null ? path : path.Substring(prefix.Length)).ToLower();
        }
    }
}
