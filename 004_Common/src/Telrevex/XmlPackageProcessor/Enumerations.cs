namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Languages of the package texts and files (the readme and license language codes).
	/// </summary>
	public enum Language
	{
		/// <summary>
		/// Values are positions from 0 (AR) in this order, so reordering changes every numeric
		/// value.
		/// </summary>
		AR, CHS, CHT, CS, DA, DE, EL, EN, ES, FI, FR, HE, HU, IT, JP, KO, NL, NO, PL, PTB, PTG, RU, TR
	}

	/// <summary>
	/// Windows UI languages by their LCID.
	/// </summary>
	public enum NativeLanguage
	{
		/// <summary>
		/// Names match Language, so a value can be mapped between the two by name.
		/// </summary>
		AR = 1025, CHT = 1028, CS = 1029, DA = 1030, DE = 1031, EL = 1032, EN = 1033, FI = 1035, FR = 1036,
		HE = 1037, HU = 1038, IT = 1040, JP = 1041, KO = 1042, NL = 1043, NO = 1044, PL = 1045, PTB = 1046,
		RU = 1049, TR = 1055, CHS = 2052, PTG = 2070, ES = 3082
	}

	/// <summary>
	/// The lower the value, the more important the update.
	/// </summary>
	public enum SeverityType
	{
		Critical = 1,
		Recommended = 2,
		Optional = 3,
		Extra = 9,
		/// <summary>
		/// Takes 10, following Extra = 9.
		/// </summary>
		driver_upgrade
	}

	public enum RebootType
	{
		/// <summary>no reboot</summary>
		Default = 0,
		/// <summary>the installer restarts the system</summary>
		RebootForced = 1,
		/// <summary>the system must be restarted after the install</summary>
		RebootRequired = 3,
		/// <summary>the installer shuts the system down</summary>
		Shutdown = 4,
		/// <summary>
		/// These take 5, 6 and 7, following Shutdown = 4. No member has the value 2.
		/// </summary>
		immediate,
		immediate_when_silent,
		PROMPT
	}

	public enum InstallType
	{
		unattended,
		selfinstall,
		INF
	}

	public enum ReturnCodeType
	{
		RC,
		RCFAILURE
	}

	public enum ManualInstallType
	{
		EXEecutable,
		SHEll
	}

	public enum DetectVersionType
	{
		FILE,
		INF,
		REGISTRY
	}

	public enum FileListType
	{
		ALLFILES,
		BOTH,
		FILTERED,
		SIMPLE
	}

	public enum RuleType
	{
		DetectionMethod,
		Boolean
	}
}
