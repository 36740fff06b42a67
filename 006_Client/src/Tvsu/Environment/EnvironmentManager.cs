using System;
using System.Collections;
using System.IO;

using Microsoft.Win32;
using Tvsu.Util.Log;

namespace Tvsu.Environment
{
    /// <summary>
    /// The settings of the application. Each EnviromentSettingName is a property of the same name, read
    /// through Settings from the first level of RegistryLevelTable that holds it (the policies before
    /// the preferences) and written to the preferences of the computer (HKLM).
    /// </summary>
    public class EnvironmentManager
    {
        private const string ROOT = "HKEY_LOCAL_MACHINE";
        private const string PRODUCT_KEY = @"Software\Evritra\System Update";
        private const string PREFERENCES = @"\Preferences\";
        private const string USER_SETTINGS = @"UserSettings";

        private static EnvironmentManager instance = null;
        private static Hashtable registryLevelTable = null;
        private static bool packageFromUser = false;
        private static bool regSwitch = false;

        private Hashtable values = new Hashtable();
        private bool repositorySwitch = false;
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Loads the settings. Throws EnvManShutDownException when the application is not installed, and
        /// EnvManRebootException when the user settings were lost and have been restored from their backup.
        /// </summary>
        private EnvironmentManager()
        {
            if (InstallDirectory == null)
            {
                throw new EnvManShutDownException("The installation directory of System Update is not set");
            }
            RegistryKey userSettings = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY + PREFERENCES + USER_SETTINGS);
            if (userSettings != null)
            {
                userSettings.Close();
            }
            else if (File.Exists(InstallDirectory + "usersettings.reg"))
            {
                logger.Severe("The user settings were not found, they are restored from their backup");
                Settings.RestoreUserSettings();
                throw new EnvManRebootException("The user settings were restored, the application must restart");
            }
        }

        public static EnvironmentManager Instance
        {
            get
            {
                if (instance == null)
                {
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
            get { return ReadProductValue("InstallationDir"); }
        }

        /// <summary>
        /// The version of the application (HKLM\Software\Evritra\System Update\Version)
        /// </summary>
        public static string Version
        {
            get { return ReadProductValue("Version"); }
        }

        /// <summary>
        /// The arguments of the last start of the application (HKLM\Software\Evritra\System Update\LastLaunchedArgs), "" when unset
        /// </summary>
        public string LastLaunchedArgs
        {
            get { return "" + ReadProductValue("LastLaunchedArgs"); }
        }

        /// <summary>
        /// The folder of the data shared by all users: %ALLUSERSPROFILE%\Evritra\SystemUpdate\ when it exists,
        /// else the one in the common application data.
        /// </summary>
        public static string GetAppDataFolder()
        {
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
                    registryLevelTable = new Hashtable();
                    registryLevelTable[1] = @"HKEY_LOCAL_MACHINE\Software\Policies\Evritra\System Update";
                    registryLevelTable[2] = @"HKEY_CURRENT_USER\Software\Policies\Evritra\System Update";
                    registryLevelTable[3] = @"HKEY_USERS\.DEFAULT\Software\Policies\Evritra\System Update";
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
            RegistryKey key = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY);
            if (key == null)
            {
                return null;
            }
            object value = key.GetValue(name);
            key.Close();
            return value == null ? null : value.ToString();
        }

        #endregion

        #region registry

        /// <summary>
        /// The key of a setting below the Preferences key of each level
        /// </summary>
        private static string KeyOf(EnviromentSettingName name)
        {
            switch (name)
            {
                case EnviromentSettingName.LoggerFileName:
                case EnviromentSettingName.LoggerLevel:
                    return @"UCSettings\Log";
                case EnviromentSettingName.InvokeStyle:
                case EnviromentSettingName.MTM:
                case EnviromentSettingName.NLSOS:
                case EnviromentSettingName.QOS:
                case EnviromentSettingName.NLSOSLang:
                case EnviromentSettingName.NLSOSNLang:
                case EnviromentSettingName.QOSLang:
                case EnviromentSettingName.ActiveLanguage:
                case EnviromentSettingName.RecoveryFlag:
                case EnviromentSettingName.NumberOfCriticalPending:
                case EnviromentSettingName.LastNumberOfUpdatesInstalled:
                    return @"UCSettings\RunTime";
                case EnviromentSettingName.SchedulerAbility:
                case EnviromentSettingName.SchedulerLock:
                case EnviromentSettingName.SchedulerSearchMode:
                case EnviromentSettingName.SchedulerNotifyOptions:
                case EnviromentSettingName.SchedulerFrecuency:
                case EnviromentSettingName.SchedulerRunOn:
                case EnviromentSettingName.SchedulerRunAt:
                    return USER_SETTINGS + @"\Scheduler";
                case EnviromentSettingName.LanguageOverride:
                case EnviromentSettingName.DefaultLanguage:
                case EnviromentSettingName.Skin:
                case EnviromentSettingName.ContentMode:
                case EnviromentSettingName.AskBeforeClosing:
                case EnviromentSettingName.DisplayInformationScreen:
                case EnviromentSettingName.DisplayLicenseNotice:
                case EnviromentSettingName.DisplayLicenseNoticeSU:
                case EnviromentSettingName.NotifyInterval:
                case EnviromentSettingName.Extras:
                case EnviromentSettingName.IgnoreLocalLicense:
                case EnviromentSettingName.AryStrLocalRepositories:
                    return USER_SETTINGS + @"\General";
                default:
                    return @"UCSettings\Connection";
            }
        }

        /// <summary>
        /// The name of the registry value of a setting
        /// </summary>
        private static string ValueOf(EnviromentSettingName name)
        {
            switch (name)
            {
                case EnviromentSettingName.LoggerFileName: return "FileName";
                case EnviromentSettingName.LoggerLevel: return "Level";
                case EnviromentSettingName.SchedulerSearchMode: return "SearchMode";
                case EnviromentSettingName.SchedulerNotifyOptions: return "NotifyOptions";
                case EnviromentSettingName.SchedulerFrecuency: return "Frequency";
                case EnviromentSettingName.SchedulerRunOn: return "RunOn";
                case EnviromentSettingName.SchedulerRunAt: return "RunAt";
                default: return name.ToString();
            }
        }

        /// <summary>
        /// The value of a setting that no level holds: "" (an empty array) but for those the application can not run without
        /// </summary>
        private static object DefaultOf(EnviromentSettingName name, KeyType type)
        {
            switch (name)
            {
                case EnviromentSettingName.DefaultLanguage: return "EN";
                case EnviromentSettingName.Skin: return "EVRITRA";
                case EnviromentSettingName.AryStrLocalRepositories: return new string[] { "SUPPORTCENTER" };
                case EnviromentSettingName.Valid_TimeSpan: return "30";
                case EnviromentSettingName.HTTPSPackageRetryLimit:
                case EnviromentSettingName.HTTPSHelloRetryLimit: return "3";
                case EnviromentSettingName.HTTPSPackageRetryWaitTime:
                case EnviromentSettingName.HTTPSHelloRetryWaitTime: return "5";
                case EnviromentSettingName.HTTPSHelloBlockSize: return "4096";
                default: return type == KeyType.strArray ? (object)new string[0] : "";
            }
        }

        /// <summary>
        /// Reads a setting from the first level that holds it: "" (or an empty array) when none does
        /// </summary>
        private object Read(EnviromentSettingName name, KeyType type)
        {
            if (values.ContainsKey(name))
            {
                return values[name];
            }
            object value = null;
            for (int level = 1; level <= RegistryLevelTable.Count && value == null; level++)
            {
                string path = (string)RegistryLevelTable[level];
                int separator = path.IndexOf('\\');
                string key = path.Substring(separator + 1) + PREFERENCES + KeyOf(name);
                try
                {
                    if (type == KeyType.strArray)
                    {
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
        private void Write(EnviromentSettingName name, object value)
        {
            values[name] = value is string[] ? value : "" + value;
            if (name == EnviromentSettingName.AryStrLocalRepositories && repositorySwitch)
            {
                // a repository given for this run only
                return;
            }
            string key = PRODUCT_KEY + PREFERENCES + KeyOf(name);
            if (value is string[])
            {
                Settings.setRegistryValueSZM(ROOT, key, ValueOf(name), (string[])value);
            }
            else
            {
                Settings.setRegistryValueSZ(ROOT, key, ValueOf(name), value == null ? "" : value.ToString());
            }
        }

        private string Get(EnviromentSettingName name)
        {
            return (string)Read(name, KeyType.str);
        }

        private string[] GetArray(EnviromentSettingName name)
        {
            // an array set to null was kept as "", and reads as the default
            return Read(name, KeyType.strArray) as string[] ?? (string[])DefaultOf(name, KeyType.strArray);
        }

        private int GetInt(EnviromentSettingName name)
        {
            int value = 0;
            Int32.TryParse(Get(name), out value);
            return value;
        }

        #endregion

        /// <summary>
        /// Whether AryStrLocalRepositories is set for this run only (a repository given in the command line)
        /// </summary>
        public bool RepositorySwitch
        {
            get { return repositorySwitch; }
            set { repositorySwitch = value; }
        }

        #region settings

        public string LanguageOverride { get { return Get(EnviromentSettingName.LanguageOverride); } set { Write(EnviromentSettingName.LanguageOverride, value); } }
        public string LiveFeed { get { return Get(EnviromentSettingName.LiveFeed); } set { Write(EnviromentSettingName.LiveFeed, value); } }
        public string LocalRepositoryBlockSize { get { return Get(EnviromentSettingName.LocalRepositoryBlockSize); } set { Write(EnviromentSettingName.LocalRepositoryBlockSize, value); } }
        public string RecoveryFlag { get { return Get(EnviromentSettingName.RecoveryFlag); } set { Write(EnviromentSettingName.RecoveryFlag, value); } }
        public string ClientLevel { get { return Get(EnviromentSettingName.ClientLevel); } set { Write(EnviromentSettingName.ClientLevel, value); } }
        public string ContactQuest { get { return Get(EnviromentSettingName.ContactQuest); } set { Write(EnviromentSettingName.ContactQuest, value); } }
        public string Disable { get { return Get(EnviromentSettingName.Disable); } set { Write(EnviromentSettingName.Disable, value); } }
        public string HelloClientLevel { get { return Get(EnviromentSettingName.HelloClientLevel); } set { Write(EnviromentSettingName.HelloClientLevel, value); } }
        public string[] Domains { get { return GetArray(EnviromentSettingName.Domains); } set { Write(EnviromentSettingName.Domains, value); } }
        public string SelectionServer { get { return Get(EnviromentSettingName.SelectionServer); } set { Write(EnviromentSettingName.SelectionServer, value); } }
        public string LoggerFileName { get { return Get(EnviromentSettingName.LoggerFileName); } set { Write(EnviromentSettingName.LoggerFileName, value); } }
        public string LoggerLevel { get { return Get(EnviromentSettingName.LoggerLevel); } set { Write(EnviromentSettingName.LoggerLevel, value); } }
        public string HTTPSPackageBlockSize { get { return Get(EnviromentSettingName.HTTPSPackageBlockSize); } set { Write(EnviromentSettingName.HTTPSPackageBlockSize, value); } }
        public string HTTPSPackageRetryLimit { get { return Get(EnviromentSettingName.HTTPSPackageRetryLimit); } set { Write(EnviromentSettingName.HTTPSPackageRetryLimit, value); } }
        public string HTTPSPackageRetryWaitTime { get { return Get(EnviromentSettingName.HTTPSPackageRetryWaitTime); } set { Write(EnviromentSettingName.HTTPSPackageRetryWaitTime, value); } }
        public string HTTPSPackageServerName { get { return Get(EnviromentSettingName.HTTPSPackageServerName); } set { Write(EnviromentSettingName.HTTPSPackageServerName, value); } }
        public string[] HTTPSPackageDomains { get { return GetArray(EnviromentSettingName.HTTPSPackageDomains); } set { Write(EnviromentSettingName.HTTPSPackageDomains, value); } }
        public string HTTPSHelloBlockSize { get { return Get(EnviromentSettingName.HTTPSHelloBlockSize); } set { Write(EnviromentSettingName.HTTPSHelloBlockSize, value); } }
        public string HTTPSHelloRetryLimit { get { return Get(EnviromentSettingName.HTTPSHelloRetryLimit); } set { Write(EnviromentSettingName.HTTPSHelloRetryLimit, value); } }
        public string HTTPSHelloRetryWaitTime { get { return Get(EnviromentSettingName.HTTPSHelloRetryWaitTime); } set { Write(EnviromentSettingName.HTTPSHelloRetryWaitTime, value); } }
        public string HTTPSHelloServerName { get { return Get(EnviromentSettingName.HTTPSHelloServerName); } set { Write(EnviromentSettingName.HTTPSHelloServerName, value); } }
        public string[] HTTPSHelloDomains { get { return GetArray(EnviromentSettingName.HTTPSHelloDomains); } set { Write(EnviromentSettingName.HTTPSHelloDomains, value); } }
        public string InvokeStyle { get { return Get(EnviromentSettingName.InvokeStyle); } set { Write(EnviromentSettingName.InvokeStyle, value); } }
        public string HelpFileName { get { return Get(EnviromentSettingName.HelpFileName); } set { Write(EnviromentSettingName.HelpFileName, value); } }
        public string MTM { get { return Get(EnviromentSettingName.MTM); } set { Write(EnviromentSettingName.MTM, value); } }
        public string NLSOS { get { return Get(EnviromentSettingName.NLSOS); } set { Write(EnviromentSettingName.NLSOS, value); } }
        public string QOS { get { return Get(EnviromentSettingName.QOS); } set { Write(EnviromentSettingName.QOS, value); } }
        public string NLSOSLang { get { return Get(EnviromentSettingName.NLSOSLang); } set { Write(EnviromentSettingName.NLSOSLang, value); } }
        public string NLSOSNLang { get { return Get(EnviromentSettingName.NLSOSNLang); } set { Write(EnviromentSettingName.NLSOSNLang, value); } }
        public string QOSLang { get { return Get(EnviromentSettingName.QOSLang); } set { Write(EnviromentSettingName.QOSLang, value); } }
        public string ActiveLanguage { get { return Get(EnviromentSettingName.ActiveLanguage); } set { Write(EnviromentSettingName.ActiveLanguage, value); } }
        public string Valid_TimeSpan { get { return Get(EnviromentSettingName.Valid_TimeSpan); } set { Write(EnviromentSettingName.Valid_TimeSpan, value); } }
        public string[] AryStrLocalRepositories { get { return GetArray(EnviromentSettingName.AryStrLocalRepositories); } set { Write(EnviromentSettingName.AryStrLocalRepositories, value); } }
        public string IgnoreRMLicCRCSize { get { return Get(EnviromentSettingName.IgnoreRMLicCRCSize); } set { Write(EnviromentSettingName.IgnoreRMLicCRCSize, value); } }
        public string IsNetworkShared { get { return Get(EnviromentSettingName.IsNetworkShared); } set { Write(EnviromentSettingName.IsNetworkShared, value); } }
        public string NetworkShareFolder { get { return Get(EnviromentSettingName.NetworkShareFolder); } set { Write(EnviromentSettingName.NetworkShareFolder, value); } }
        public string AskBeforeClosing { get { return Get(EnviromentSettingName.AskBeforeClosing); } set { Write(EnviromentSettingName.AskBeforeClosing, value); } }
        public string DisplayInformationScreen { get { return Get(EnviromentSettingName.DisplayInformationScreen); } set { Write(EnviromentSettingName.DisplayInformationScreen, value); } }
        public string DisplayLicenseNotice { get { return Get(EnviromentSettingName.DisplayLicenseNotice); } set { Write(EnviromentSettingName.DisplayLicenseNotice, value); } }
        public string DisplayLicenseNoticeSU { get { return Get(EnviromentSettingName.DisplayLicenseNoticeSU); } set { Write(EnviromentSettingName.DisplayLicenseNoticeSU, value); } }
        public string UNCMaxAttempts { get { return Get(EnviromentSettingName.UNCMaxAttempts); } set { Write(EnviromentSettingName.UNCMaxAttempts, value); } }
        public string DebugEnable { get { return Get(EnviromentSettingName.DebugEnable); } set { Write(EnviromentSettingName.DebugEnable, value); } }
        public string NotifyInterval { get { return Get(EnviromentSettingName.NotifyInterval); } set { Write(EnviromentSettingName.NotifyInterval, value); } }
        public string User { get { return Get(EnviromentSettingName.User); } set { Write(EnviromentSettingName.User, value); } }
        public string Password { get { return Get(EnviromentSettingName.Password); } set { Write(EnviromentSettingName.Password, value); } }
        public string CSMaxAttempts { get { return Get(EnviromentSettingName.CSMaxAttempts); } set { Write(EnviromentSettingName.CSMaxAttempts, value); } }
        public string SchedulerAbility { get { return Get(EnviromentSettingName.SchedulerAbility); } set { Write(EnviromentSettingName.SchedulerAbility, value); } }
        public string SchedulerLock { get { return Get(EnviromentSettingName.SchedulerLock); } set { Write(EnviromentSettingName.SchedulerLock, value); } }
        public string SchedulerSearchMode { get { return Get(EnviromentSettingName.SchedulerSearchMode); } set { Write(EnviromentSettingName.SchedulerSearchMode, value); } }
        public string SchedulerNotifyOptions { get { return Get(EnviromentSettingName.SchedulerNotifyOptions); } set { Write(EnviromentSettingName.SchedulerNotifyOptions, value); } }
        public string SchedulerFrecuency { get { return Get(EnviromentSettingName.SchedulerFrecuency); } set { Write(EnviromentSettingName.SchedulerFrecuency, value); } }
        public string SchedulerRunOn { get { return Get(EnviromentSettingName.SchedulerRunOn); } set { Write(EnviromentSettingName.SchedulerRunOn, value); } }
        public string SchedulerRunAt { get { return Get(EnviromentSettingName.SchedulerRunAt); } set { Write(EnviromentSettingName.SchedulerRunAt, value); } }
        public string Extras { get { return Get(EnviromentSettingName.Extras); } set { Write(EnviromentSettingName.Extras, value); } }
        public string IgnoreLocalLicense { get { return Get(EnviromentSettingName.IgnoreLocalLicense); } set { Write(EnviromentSettingName.IgnoreLocalLicense, value); } }
        public int NumberOfCriticalPending { get { return GetInt(EnviromentSettingName.NumberOfCriticalPending); } set { Write(EnviromentSettingName.NumberOfCriticalPending, value); } }
        public int LastNumberOfUpdatesInstalled { get { return GetInt(EnviromentSettingName.LastNumberOfUpdatesInstalled); } set { Write(EnviromentSettingName.LastNumberOfUpdatesInstalled, value); } }
        public string ContentMode { get { return Get(EnviromentSettingName.ContentMode); } set { Write(EnviromentSettingName.ContentMode, value); } }
        public string KeepInstallerFile { get { return Get(EnviromentSettingName.KeepInstallerFile); } set { Write(EnviromentSettingName.KeepInstallerFile, value); } }
        public string Vendor { get { return Get(EnviromentSettingName.Vendor); } set { Write(EnviromentSettingName.Vendor, value); } }
        public string HTTPCustomHeader { get { return Get(EnviromentSettingName.HTTPCustomHeader); } set { Write(EnviromentSettingName.HTTPCustomHeader, value); } }
        public string DefaultLanguage { get { return Get(EnviromentSettingName.DefaultLanguage); } set { Write(EnviromentSettingName.DefaultLanguage, value); } }
        public string Skin { get { return Get(EnviromentSettingName.Skin); } set { Write(EnviromentSettingName.Skin, value); } }

        #endregion
    }
}
