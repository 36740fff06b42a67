/*
 * Keeps one settings object for the process that resolves each named setting across six registry
 * locations and caches what it finds. A property getter goes through Get, GetArray or GetInt to
 * Read. Read returns the cached value, or searches the levels of RegistryLevelTable in order,
 * falls back to DefaultOf and caches the result. A setter goes through Write, which updates the
 * cache before it writes to the HKLM preferences key. KeyOf and ValueOf turn a setting name into
 * its subkey below Preferences and its value name. Construction checks the installation and can
 * throw instead of producing an instance, and closeEM drops the instance so the next Instance
 * starts with an empty cache.
 */
using System;
using System.Collections;
using System.IO;

using Microsoft.Win32;
using Tvsu.Util.Log;

namespace Tvsu.Environment
{
    /// <summary>
    /// The settings of the application. Each EnvironmentSettingName is a property of the same name, read
    /// through Settings from the first level of RegistryLevelTable that holds it (the policies before
    /// the preferences) and written to the preferences of the computer (HKLM).
    /// </summary>
    public class EnvironmentManager
    {
        /// <summary>
        /// Hive name passed to the Settings setters by Write; it has the same form as the prefix
        /// Read splits off each RegistryLevelTable path.
        /// </summary>
        private const string ROOT = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Relative to HKLM when opened through Registry.LocalMachine, and appended to a hive name
        /// for levels 4 to 6 of RegistryLevelTable.
        /// </summary>
        private const string PRODUCT_KEY = @"Software\Evritra\System Update";
        /// <summary>
        /// Has a backslash at both ends, so it joins PRODUCT_KEY or a level path to a KeyOf subkey
        /// with no extra separator.
        /// </summary>
        private const string PREFERENCES = @"\Preferences\";
        /// <summary>
        /// Both the key the constructor checks for and the first part of the Scheduler and General
        /// subkeys returned by KeyOf.
        /// </summary>
        private const string USER_SETTINGS = @"UserSettings";

        /// <summary>
        /// Set only by Instance and cleared by closeEM; it stays null when the constructor throws,
        /// so the next Instance call runs the checks again.
        /// </summary>
        private static EnvironmentManager instance = null;
        private static Hashtable registryLevelTable = null;
        /// <summary>
        /// Static, so unlike the cache and repositorySwitch it keeps its value across closeEM.
        /// </summary>
        private static bool packageFromUser = false;
        private static bool regSwitch = false;

        /// <summary>
        /// Cache of every setting read or written, keyed by EnvironmentSettingName; once a name is
        /// in it, Read no longer consults the registry until closeEM drops this instance.
        /// </summary>
        private Hashtable values = new Hashtable();
        /// <summary>
        /// An instance field, so it returns to false when closeEM drops the instance and Instance
        /// builds a new one.
        /// </summary>
        private bool repositorySwitch = false;
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Loads the settings. Throws EnvManShutDownException when the application is not installed, and
        /// EnvManRebootException when the user settings were lost and have been restored from their backup.
        /// </summary>
        private EnvironmentManager()
        {
            // ReadProductValue returns null when the product key or its InstallationDir value is
            // missing, which stops construction before anything is cached.
            if (InstallDirectory == null)
            {
                throw new EnvManShutDownException("The installation directory of System Update is not set");
            }
            // Opened read-only only to test whether it exists; it is closed right away when found.
            RegistryKey userSettings = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY + PREFERENCES + USER_SETTINGS);
            if (userSettings != null)
            {
                userSettings.Close();
            }
            else if (File.Exists(InstallDirectory + "usersettings.reg"))
            {
                // Reached only when the UserSettings key is missing and the backup exists in the
                // installation directory; InstallDirectory ends with the separator, so plain
                // concatenation gives the file path. With no key and no backup, construction
                // succeeds and Read falls back to the defaults.
                logger.Severe("The user settings were not found, they are restored from their backup");
                Settings.RestoreUserSettings();
                // Thrown after the restore so the caller restarts instead of running on settings
                // that were read before the restore; instance stays null.
                throw new EnvManRebootException("The user settings were restored, the application must restart");
            }
        }

        public static EnvironmentManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Created on first access; if the constructor throws, the exception reaches
                    // the caller of Instance and nothing is stored.
                    instance = new EnvironmentManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Writes the pending settings of a user without administrative rights, backs up the user settings
        /// and releases the settings; the next Instance reads them again.
        /// </summary>
        public void closeEM()
        {
            // The order is import, then backup, then release, so the backup includes what the
            // import just wrote; dropping the instance also discards the cache and resets
            // RepositorySwitch.
            Settings.ImportRegFile(Settings.RegFile, true);
            Settings.BackupUserSettings();
            instance = null;
        }

        #region static settings

        /// <summary>
        /// The installation directory (HKLM\Software\Evritra\System Update\InstallationDir), ending with the separator
        /// </summary>
        public static string InstallDirectory
        {
            // No cache: each access opens the registry again.
            get { return ReadProductValue("InstallationDir"); }
        }

        /// <summary>
        /// The version of the application (HKLM\Software\Evritra\System Update\Version)
        /// </summary>
        public static string Version
        {
            // Goes to the registry on each access, like InstallDirectory.
            get { return ReadProductValue("Version"); }
        }

        /// <summary>
        /// The arguments of the last start of the application (HKLM\Software\Evritra\System Update\LastLaunchedArgs), "" when unset
        /// </summary>
        public string LastLaunchedArgs
        {
            // An instance property, although it reads the same product key as the static ones;
            // concatenating with "" turns a null result into "".
            get { return "" + ReadProductValue("LastLaunchedArgs"); }
        }

        /// <summary>
        /// The folder of the data shared by all users: %ALLUSERSPROFILE%\Evritra\SystemUpdate\ when it exists,
        /// else the one in the common application data.
        /// </summary>
        public static string GetAppDataFolder()
        {
            // Both returned paths end with a backslash, so callers can append a file name
            // directly.
            string allUsers = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            if (allUsers != null && Directory.Exists(allUsers + @"\Evritra\SystemUpdate"))
            {
                return allUsers + @"\Evritra\SystemUpdate\";
            }
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\SystemUpdate\";
        }

        /// <summary>
        /// The prefixes of the registry paths of each RegistryLevel, by the level's number
        /// </summary>
        public static Hashtable RegistryLevelTable
        {
            get
            {
                if (registryLevelTable == null)
                {
                    // Built once and shared; the int keys 1 to 6 must stay contiguous, because
                    // Read walks from 1 to Count and casts each entry to string.
                    registryLevelTable = new Hashtable();
                    // Levels 1 to 3 are the policy keys and are searched before the product keys
                    // of levels 4 to 6, so a policy value hides a preference of the same name.
                    registryLevelTable[1] = @"HKEY_LOCAL_MACHINE\Software\Policies\Evritra\System Update";
                    registryLevelTable[2] = @"HKEY_CURRENT_USER\Software\Policies\Evritra\System Update";
                    registryLevelTable[3] = @"HKEY_USERS\.DEFAULT\Software\Policies\Evritra\System Update";
                    // Read splits each path at its first backslash, so this gives hive
                    // "HKEY_LOCAL_MACHINE" and key "Software\Evritra\System Update", to which it
                    // appends Preferences and the KeyOf subkey.
                    registryLevelTable[4] = @"HKEY_LOCAL_MACHINE\" + PRODUCT_KEY;
                    registryLevelTable[5] = @"HKEY_CURRENT_USER\" + PRODUCT_KEY;
                    registryLevelTable[6] = @"HKEY_USERS\.DEFAULT\" + PRODUCT_KEY;
                }
                return registryLevelTable;
            }
        }

        /// <summary>
        /// Whether the updates being installed were chosen by the user (and not by the scheduler)
        /// </summary>
        public static bool PackageFromUser
        {
            get { return packageFromUser; }
            set { packageFromUser = value; }
        }

        /// <summary>
        /// Whether the registry is read first without the file system redirection of WOW64
        /// </summary>
        public static bool RegSwitch
        {
            get { return regSwitch; }
            set { regSwitch = value; }
        }

        private static string ReadProductValue(string name)
        {
            // Opens HKLM directly, without going through the level table, so policies do not
            // affect these values.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY);
            if (key == null)
            {
                return null;
            }
            object value = key.GetValue(name);
            key.Close();
            // A non-string registry value comes back through ToString; a missing key or value
            // gives null.
            return value == null ? null : value.ToString();
        }

        #endregion

        #region registry

        /// <summary>
        /// The key of a setting below the Preferences key of each level
        /// </summary>
        private static string KeyOf(EnvironmentSettingName name)
        {
            // Any name with no case here, such as the HTTPS, User and Password settings, falls to
            // the Connection subkey; a new setting that belongs elsewhere needs a case here.
            switch (name)
            {
                case EnvironmentSettingName.LoggerFileName:
                case EnvironmentSettingName.LoggerLevel:
                    return @"UCSettings\Log";
                case EnvironmentSettingName.InvokeStyle:
                case EnvironmentSettingName.MTM:
                case EnvironmentSettingName.NLSOS:
                case EnvironmentSettingName.QOS:
                case EnvironmentSettingName.NLSOSLang:
                case EnvironmentSettingName.NLSOSNLang:
                case EnvironmentSettingName.QOSLang:
                case EnvironmentSettingName.ActiveLanguage:
                case EnvironmentSettingName.RecoveryFlag:
                case EnvironmentSettingName.NumberOfCriticalPending:
                case EnvironmentSettingName.LastNumberOfUpdatesInstalled:
                    return @"UCSettings\RunTime";
                case EnvironmentSettingName.SchedulerAbility:
                case EnvironmentSettingName.SchedulerLock:
                case EnvironmentSettingName.SchedulerSearchMode:
                case EnvironmentSettingName.SchedulerNotifyOptions:
                case EnvironmentSettingName.SchedulerFrecuency:
                case EnvironmentSettingName.SchedulerRunOn:
                case EnvironmentSettingName.SchedulerRunAt:
                    // For example, SchedulerRunAt read at level 4 uses key Software\Evritra\System
                    // Update\Preferences\UserSettings\Scheduler with value name RunAt.
                    return USER_SETTINGS + @"\Scheduler";
                case EnvironmentSettingName.LanguageOverride:
                case EnvironmentSettingName.DefaultLanguage:
                case EnvironmentSettingName.Skin:
                case EnvironmentSettingName.ContentMode:
                case EnvironmentSettingName.AskBeforeClosing:
                case EnvironmentSettingName.DisplayInformationScreen:
                case EnvironmentSettingName.DisplayLicenseNotice:
                case EnvironmentSettingName.DisplayLicenseNoticeSU:
                case EnvironmentSettingName.NotifyInterval:
                case EnvironmentSettingName.Extras:
                case EnvironmentSettingName.IgnoreLocalLicense:
                case EnvironmentSettingName.AryStrLocalRepositories:
                    return USER_SETTINGS + @"\General";
                default:
                    return @"UCSettings\Connection";
            }
        }

        /// <summary>
        /// The name of the registry value of a setting
        /// </summary>
        private static string ValueOf(EnvironmentSettingName name)
        {
            switch (name)
            {
                // The Logger and Scheduler prefixes are dropped because the subkey from KeyOf
                // already groups them; every other name is used as it stands.
                case EnvironmentSettingName.LoggerFileName: return "FileName";
                case EnvironmentSettingName.LoggerLevel: return "Level";
                case EnvironmentSettingName.SchedulerSearchMode: return "SearchMode";
                case EnvironmentSettingName.SchedulerNotifyOptions: return "NotifyOptions";
                // Here the registry value name is Frequency while the enum member is
                // SchedulerFrecuency, so renaming one does not rename the other.
                case EnvironmentSettingName.SchedulerFrecuency: return "Frequency";
                case EnvironmentSettingName.SchedulerRunOn: return "RunOn";
                case EnvironmentSettingName.SchedulerRunAt: return "RunAt";
                default: return name.ToString();
            }
        }

        /// <summary>
        /// The value of a setting that no level holds: "" (an empty array) but for those the application can not run without
        /// </summary>
        private static object DefaultOf(EnvironmentSettingName name, KeyType type)
        {
            switch (name)
            {
                // Numeric defaults are strings as well, because Get casts to string and GetInt
                // parses that string.
                case EnvironmentSettingName.DefaultLanguage: return "EN";
                case EnvironmentSettingName.Skin: return "EVRITRA";
                // A new array on each call, but Read caches the one it gets, so later reads share
                // it.
                case EnvironmentSettingName.AryStrLocalRepositories: return new string[] { "SUPPORTCENTER" };
                case EnvironmentSettingName.Valid_TimeSpan: return "30";
                case EnvironmentSettingName.HTTPSPackageRetryLimit:
                case EnvironmentSettingName.HTTPSHelloRetryLimit: return "3";
                case EnvironmentSettingName.HTTPSPackageRetryWaitTime:
                case EnvironmentSettingName.HTTPSHelloRetryWaitTime: return "5";
                case EnvironmentSettingName.HTTPSHelloBlockSize: return "4096";
                // The type picks the shape of an unknown default: an empty array for GetArray, ""
                // for Get and GetInt, which GetInt turns into 0.
                default: return type == KeyType.strArray ? (object)new string[0] : "";
            }
        }

        /// <summary>
        /// Reads a setting from the first level that holds it: "" (or an empty array) when none does
        /// </summary>
        private object Read(EnvironmentSettingName name, KeyType type)
        {
            // A cached name is returned even when the registry changed after it was cached, and
            // the cached object itself is returned.
            if (values.ContainsKey(name))
            {
                return values[name];
            }
            object value = null;
            // The loop stops at the first level that gives a non-null value, so with a value at
            // levels 2 and 4, level 2 wins.
            for (int level = 1; level <= RegistryLevelTable.Count && value == null; level++)
            {
                string path = (string)RegistryLevelTable[level];
                // Every table path holds a backslash, so separator is never -1 and the split
                // always gives a hive and a key.
                int separator = path.IndexOf('\\');
                string key = path.Substring(separator + 1) + PREFERENCES + KeyOf(name);
                try
                {
                    if (type == KeyType.strArray)
                    {
                        // The type chooses the Settings reader for a multi-string or a single
                        // string value.
                        value = Settings.getRegistryValueSZM(path.Substring(0, separator), key, ValueOf(name));
                    }
                    else
                    {
                        value = Settings.getRegistryValueSZ(path.Substring(0, separator), key, ValueOf(name));
                    }
                }
                catch (Exception)
                {
                    // not at this level
                }
            }
            // A default is cached like a found value, so the log line and the registry search
            // happen once per name per instance.
            if (value == null)
            {
                logger.Fine("The setting " + name + " is not set");
                value = DefaultOf(name, type);
            }
            values[name] = value;
            return value;
        }

        /// <summary>
        /// Writes a setting to the preferences of the computer, unless a policy holds it
        /// </summary>
        private void Write(EnvironmentSettingName name, object value)
        {
            // The cache is updated before the registry and regardless of the switch below: an int
            // 3 is kept as "3", a null string or null array as "", and arrays are kept as they
            // are.
            values[name] = value is string[] ? value : "" + value;
            // With the switch set, the repository list is used for this run only and the stored
            // list in the registry stays as it was.
            if (name == EnvironmentSettingName.AryStrLocalRepositories && repositorySwitch)
            {
                // a repository given for this run only
                return;
            }
            // Always the HKLM product preferences key (level 4), whatever level the value was read
            // from.
            string key = PRODUCT_KEY + PREFERENCES + KeyOf(name);
            if (value is string[])
            {
                Settings.setRegistryValueSZM(ROOT, key, ValueOf(name), (string[])value);
            }
            else
            {
                // A null value is written as an empty string.
                Settings.setRegistryValueSZ(ROOT, key, ValueOf(name), value == null ? "" : value.ToString());
            }
        }

        private string Get(EnvironmentSettingName name)
        {
            // Reads with KeyType.str, so a name that is not cached gets "" or a string default
            // from DefaultOf.
            return (string)Read(name, KeyType.str);
        }

        private string[] GetArray(EnvironmentSettingName name)
        {
            // an array set to null was kept as "", and reads as the default
            return Read(name, KeyType.strArray) as string[] ?? (string[])DefaultOf(name, KeyType.strArray);
        }

        private int GetInt(EnvironmentSettingName name)
        {
            int value = 0;
            // TryParse sets value to 0 when it fails, so "" and "abc" give 0 while "12" gives 12.
            Int32.TryParse(Get(name), out value);
            return value;
        }

        #endregion

        /// <summary>
        /// Whether AryStrLocalRepositories is set for this run only (a repository given in the command line)
        /// </summary>
        public bool RepositorySwitch
        {
            // Set it before assigning AryStrLocalRepositories from the command line, because Write
            // checks it when the assignment is made.
            get { return repositorySwitch; }
            set { repositorySwitch = value; }
        }

        #region settings

        /// <summary>
        /// Each getter below reads through the cache, and each setter writes through Write, so a
        /// set value is read back as its string form.
        /// </summary>
        public string LanguageOverride { get { return Get(EnvironmentSettingName.LanguageOverride); } set { Write(EnvironmentSettingName.LanguageOverride, value); } }
        public string LiveFeed { get { return Get(EnvironmentSettingName.LiveFeed); } set { Write(EnvironmentSettingName.LiveFeed, value); } }
        public string LocalRepositoryBlockSize { get { return Get(EnvironmentSettingName.LocalRepositoryBlockSize); } set { Write(EnvironmentSettingName.LocalRepositoryBlockSize, value); } }
        public string RecoveryFlag { get { return Get(EnvironmentSettingName.RecoveryFlag); } set { Write(EnvironmentSettingName.RecoveryFlag, value); } }
        public string ClientLevel { get { return Get(EnvironmentSettingName.ClientLevel); } set { Write(EnvironmentSettingName.ClientLevel, value); } }
        public string ContactQuest { get { return Get(EnvironmentSettingName.ContactQuest); } set { Write(EnvironmentSettingName.ContactQuest, value); } }
        public string Disable { get { return Get(EnvironmentSettingName.Disable); } set { Write(EnvironmentSettingName.Disable, value); } }
        public string HelloClientLevel { get { return Get(EnvironmentSettingName.HelloClientLevel); } set { Write(EnvironmentSettingName.HelloClientLevel, value); } }
        /// <summary>
        /// An array setting: read as a multi-string value and written as one when the value is a
        /// string array.
        /// </summary>
        public string[] Domains { get { return GetArray(EnvironmentSettingName.Domains); } set { Write(EnvironmentSettingName.Domains, value); } }
        public string SelectionServer { get { return Get(EnvironmentSettingName.SelectionServer); } set { Write(EnvironmentSettingName.SelectionServer, value); } }
        public string LoggerFileName { get { return Get(EnvironmentSettingName.LoggerFileName); } set { Write(EnvironmentSettingName.LoggerFileName, value); } }
        public string LoggerLevel { get { return Get(EnvironmentSettingName.LoggerLevel); } set { Write(EnvironmentSettingName.LoggerLevel, value); } }
        public string HTTPSPackageBlockSize { get { return Get(EnvironmentSettingName.HTTPSPackageBlockSize); } set { Write(EnvironmentSettingName.HTTPSPackageBlockSize, value); } }
        /// <summary>
        /// Unset at every level, this reads as "3"; the value stays a string, and the downloaders
        /// parse it themselves.
        /// </summary>
        public string HTTPSPackageRetryLimit { get { return Get(EnvironmentSettingName.HTTPSPackageRetryLimit); } set { Write(EnvironmentSettingName.HTTPSPackageRetryLimit, value); } }
        public string HTTPSPackageRetryWaitTime { get { return Get(EnvironmentSettingName.HTTPSPackageRetryWaitTime); } set { Write(EnvironmentSettingName.HTTPSPackageRetryWaitTime, value); } }
        public string HTTPSPackageServerName { get { return Get(EnvironmentSettingName.HTTPSPackageServerName); } set { Write(EnvironmentSettingName.HTTPSPackageServerName, value); } }
        public string[] HTTPSPackageDomains { get { return GetArray(EnvironmentSettingName.HTTPSPackageDomains); } set { Write(EnvironmentSettingName.HTTPSPackageDomains, value); } }
        /// <summary>
        /// Defaults to "4096" when no level holds it.
        /// </summary>
        public string HTTPSHelloBlockSize { get { return Get(EnvironmentSettingName.HTTPSHelloBlockSize); } set { Write(EnvironmentSettingName.HTTPSHelloBlockSize, value); } }
        public string HTTPSHelloRetryLimit { get { return Get(EnvironmentSettingName.HTTPSHelloRetryLimit); } set { Write(EnvironmentSettingName.HTTPSHelloRetryLimit, value); } }
        public string HTTPSHelloRetryWaitTime { get { return Get(EnvironmentSettingName.HTTPSHelloRetryWaitTime); } set { Write(EnvironmentSettingName.HTTPSHelloRetryWaitTime, value); } }
        public string HTTPSHelloServerName { get { return Get(EnvironmentSettingName.HTTPSHelloServerName); } set { Write(EnvironmentSettingName.HTTPSHelloServerName, value); } }
        public string[] HTTPSHelloDomains { get { return GetArray(EnvironmentSettingName.HTTPSHelloDomains); } set { Write(EnvironmentSettingName.HTTPSHelloDomains, value); } }
        public string InvokeStyle { get { return Get(EnvironmentSettingName.InvokeStyle); } set { Write(EnvironmentSettingName.InvokeStyle, value); } }
        public string HelpFileName { get { return Get(EnvironmentSettingName.HelpFileName); } set { Write(EnvironmentSettingName.HelpFileName, value); } }
        public string MTM { get { return Get(EnvironmentSettingName.MTM); } set { Write(EnvironmentSettingName.MTM, value); } }
        public string NLSOS { get { return Get(EnvironmentSettingName.NLSOS); } set { Write(EnvironmentSettingName.NLSOS, value); } }
        public string QOS { get { return Get(EnvironmentSettingName.QOS); } set { Write(EnvironmentSettingName.QOS, value); } }
        public string NLSOSLang { get { return Get(EnvironmentSettingName.NLSOSLang); } set { Write(EnvironmentSettingName.NLSOSLang, value); } }
        public string NLSOSNLang { get { return Get(EnvironmentSettingName.NLSOSNLang); } set { Write(EnvironmentSettingName.NLSOSNLang, value); } }
        public string QOSLang { get { return Get(EnvironmentSettingName.QOSLang); } set { Write(EnvironmentSettingName.QOSLang, value); } }
        public string ActiveLanguage { get { return Get(EnvironmentSettingName.ActiveLanguage); } set { Write(EnvironmentSettingName.ActiveLanguage, value); } }
        /// <summary>
        /// Defaults to "30" when no level holds it.
        /// </summary>
        public string Valid_TimeSpan { get { return Get(EnvironmentSettingName.Valid_TimeSpan); } set { Write(EnvironmentSettingName.Valid_TimeSpan, value); } }
        /// <summary>
        /// ApplicableUpdatesTask reads this and builds one help center process per entry; with
        /// nothing stored at any level it is { "SUPPORTCENTER" }, and a null assignment reads back
        /// as that default.
        /// </summary>
        public string[] AryStrLocalRepositories { get { return GetArray(EnvironmentSettingName.AryStrLocalRepositories); } set { Write(EnvironmentSettingName.AryStrLocalRepositories, value); } }
        public string IgnoreRMLicCRCSize { get { return Get(EnvironmentSettingName.IgnoreRMLicCRCSize); } set { Write(EnvironmentSettingName.IgnoreRMLicCRCSize, value); } }
        public string IsNetworkShared { get { return Get(EnvironmentSettingName.IsNetworkShared); } set { Write(EnvironmentSettingName.IsNetworkShared, value); } }
        public string NetworkShareFolder { get { return Get(EnvironmentSettingName.NetworkShareFolder); } set { Write(EnvironmentSettingName.NetworkShareFolder, value); } }
        public string AskBeforeClosing { get { return Get(EnvironmentSettingName.AskBeforeClosing); } set { Write(EnvironmentSettingName.AskBeforeClosing, value); } }
        public string DisplayInformationScreen { get { return Get(EnvironmentSettingName.DisplayInformationScreen); } set { Write(EnvironmentSettingName.DisplayInformationScreen, value); } }
        public string DisplayLicenseNotice { get { return Get(EnvironmentSettingName.DisplayLicenseNotice); } set { Write(EnvironmentSettingName.DisplayLicenseNotice, value); } }
        public string DisplayLicenseNoticeSU { get { return Get(EnvironmentSettingName.DisplayLicenseNoticeSU); } set { Write(EnvironmentSettingName.DisplayLicenseNoticeSU, value); } }
        public string UNCMaxAttempts { get { return Get(EnvironmentSettingName.UNCMaxAttempts); } set { Write(EnvironmentSettingName.UNCMaxAttempts, value); } }
        public string DebugEnable { get { return Get(EnvironmentSettingName.DebugEnable); } set { Write(EnvironmentSettingName.DebugEnable, value); } }
        public string NotifyInterval { get { return Get(EnvironmentSettingName.NotifyInterval); } set { Write(EnvironmentSettingName.NotifyInterval, value); } }
        public string User { get { return Get(EnvironmentSettingName.User); } set { Write(EnvironmentSettingName.User, value); } }
        /// <summary>
        /// Read and written like any other string setting, under the Connection subkey because
        /// KeyOf has no case for it.
        /// </summary>
        public string Password { get { return Get(EnvironmentSettingName.Password); } set { Write(EnvironmentSettingName.Password, value); } }
        public string CSMaxAttempts { get { return Get(EnvironmentSettingName.CSMaxAttempts); } set { Write(EnvironmentSettingName.CSMaxAttempts, value); } }
        public string SchedulerAbility { get { return Get(EnvironmentSettingName.SchedulerAbility); } set { Write(EnvironmentSettingName.SchedulerAbility, value); } }
        public string SchedulerLock { get { return Get(EnvironmentSettingName.SchedulerLock); } set { Write(EnvironmentSettingName.SchedulerLock, value); } }
        public string SchedulerSearchMode { get { return Get(EnvironmentSettingName.SchedulerSearchMode); } set { Write(EnvironmentSettingName.SchedulerSearchMode, value); } }
        public string SchedulerNotifyOptions { get { return Get(EnvironmentSettingName.SchedulerNotifyOptions); } set { Write(EnvironmentSettingName.SchedulerNotifyOptions, value); } }
        /// <summary>
        /// Stored under the registry value name Frequency, as set by ValueOf.
        /// </summary>
        public string SchedulerFrecuency { get { return Get(EnvironmentSettingName.SchedulerFrecuency); } set { Write(EnvironmentSettingName.SchedulerFrecuency, value); } }
        public string SchedulerRunOn { get { return Get(EnvironmentSettingName.SchedulerRunOn); } set { Write(EnvironmentSettingName.SchedulerRunOn, value); } }
        public string SchedulerRunAt { get { return Get(EnvironmentSettingName.SchedulerRunAt); } set { Write(EnvironmentSettingName.SchedulerRunAt, value); } }
        public string Extras { get { return Get(EnvironmentSettingName.Extras); } set { Write(EnvironmentSettingName.Extras, value); } }
        public string IgnoreLocalLicense { get { return Get(EnvironmentSettingName.IgnoreLocalLicense); } set { Write(EnvironmentSettingName.IgnoreLocalLicense, value); } }
        /// <summary>
        /// Written as its decimal string and parsed back by GetInt, so an unset or unparsable value
        /// reads as 0.
        /// </summary>
        public int NumberOfCriticalPending { get { return GetInt(EnvironmentSettingName.NumberOfCriticalPending); } set { Write(EnvironmentSettingName.NumberOfCriticalPending, value); } }
        public int LastNumberOfUpdatesInstalled { get { return GetInt(EnvironmentSettingName.LastNumberOfUpdatesInstalled); } set { Write(EnvironmentSettingName.LastNumberOfUpdatesInstalled, value); } }
        public string ContentMode { get { return Get(EnvironmentSettingName.ContentMode); } set { Write(EnvironmentSettingName.ContentMode, value); } }
        public string KeepInstallerFile { get { return Get(EnvironmentSettingName.KeepInstallerFile); } set { Write(EnvironmentSettingName.KeepInstallerFile, value); } }
        public string Vendor { get { return Get(EnvironmentSettingName.Vendor); } set { Write(EnvironmentSettingName.Vendor, value); } }
        public string HTTPCustomHeader { get { return Get(EnvironmentSettingName.HTTPCustomHeader); } set { Write(EnvironmentSettingName.HTTPCustomHeader, value); } }
        /// <summary>
        /// Defaults to "EN" when no level holds it.
        /// </summary>
        public string DefaultLanguage { get { return Get(EnvironmentSettingName.DefaultLanguage); } set { Write(EnvironmentSettingName.DefaultLanguage, value); } }
        /// <summary>
        /// Defaults to "EVRITRA" when no level holds it.
        /// </summary>
        public string Skin { get { return Get(EnvironmentSettingName.Skin); } set { Write(EnvironmentSettingName.Skin, value); } }

        #endregion
    }
}
