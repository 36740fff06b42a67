/*
 * Names of the configuration settings the environment layer reads, plus the KeyType enum with
 * members str and strArray. Members take implicit values from 0 in declaration order, so
 * LanguageOverride is 0 and Skin is the last number. If these numbers are stored or compared
 * anywhere, add new names at the end rather than in the middle. Enum.ToString returns the member
 * name, so renaming a member also changes any text built from it.
 */
using System;

namespace Tvsu.Environment
{
    public enum EnvironmentSettingName
    {
        LanguageOverride,
        LiveFeed,
        LocalRepositoryBlockSize,
        RecoveryFlag,
        ClientLevel,
        ContactQuest,
        Disable,
        HelloClientLevel,
        Domains,
        SelectionServer,
        LoggerFileName,
        LoggerLevel,
        HTTPSPackageBlockSize,
        HTTPSPackageRetryLimit,
        HTTPSPackageRetryWaitTime,
        HTTPSPackageServerName,
        HTTPSPackageDomains,
        HTTPSHelloBlockSize,
        HTTPSHelloRetryLimit,
        HTTPSHelloRetryWaitTime,
        HTTPSHelloServerName,
        HTTPSHelloDomains,

        InvokeStyle,
        HelpFileName,
        MTM,
        NLSOS,
        QOS,
        NLSOSLang,
        NLSOSNLang,
        QOSLang,
        ActiveLanguage,
        Valid_TimeSpan,
        AryStrLocalRepositories,
        IgnoreRMLicCRCSize,
        IsNetworkShared,
        NetworkShareFolder,
        AskBeforeClosing,
        DisplayInformationScreen,
        DisplayLicenseNotice,
        DisplayLicenseNoticeSU,
        UNCMaxAttempts,
        DebugEnable,
        NotifyInterval,
        User,
        Password,
        CSMaxAttempts,
        SchedulerAbility,
        SchedulerLock,
        SchedulerSearchMode,
        SchedulerNotifyOptions,
        SchedulerFrecuency,
        SchedulerRunOn,
        SchedulerRunAt,
        Extras,
        IgnoreLocalLicense,
        NumberOfCriticalPending,
        LastNumberOfUpdatesInstalled,
        ContentMode,
        KeepInstallerFile,
        Vendor,
        HTTPCustomHeader,
        DefaultLanguage,
        Skin
        
    }

    public enum KeyType
    {
        str,
        strArray
    }
}
