/*
 * Reports facts about the local Windows machine by querying WMI and the runtime's version data:
 * the model string, the OS name, the OS language and three product-specific language codes.
 * Results are cached in static fields. Each public property calls a private getter that refreshes
 * the shared field and then returns it, except MT, which reuses the last model unless none has
 * been read yet. All three language codes come from one WMI language ID, matched against private
 * enums whose names end in that ID. Failures are printed to the console and become the string
 * "Invalid" or the ID -1, except an unrecognized ID in OSLanguage, which throws.
 */
namespace Tvsu.Util
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Management;
    public class MiniIA
    {
        private static string WIN2K = "Windows 2000";
        private static string WIN2003 = "Windows 2003";
        private static string WINXP = "Windows XP";
        private static string WINVISTA = "Windows Vista";
        private static string WIN2008 = "Windows 2008";
        private static string WIN7 = "Windows 7";
        private static string WIN8 = "Windows 8";
        private static string INVALID = "Invalid";
        /// <summary>
        /// Compared with the WMI ProductType value read by GetProductDescription; any other value
        /// leaves the 5.2 and 6.0 branches of GetOS without setting os.
        /// </summary>
        private static int WORKSTATION = 1;
        private static int SERVER = 3;
        /// <summary>
        /// Cached results shared by all callers; GetMTM writes mtm and mt together.
        /// </summary>
        private static string mtm;
        private static string mt;
        private static string os;
        private static string osLang;
        private static int productType;
        public static string MTM
        {
            get
            {
                // Queries WMI on every read, unlike MT.
                GetMTM();
                return mtm;
            }
        }
        public static string MT
        {
            get
            {
                // Only refreshes when no model has been read yet; after a failed query mtm holds
                // "Invalid", so MT keeps returning "Invalid" without retrying.
                if (mtm == null || mtm == string.Empty)
                {
                    GetMTM();
                }
                return mt;
            }
        }
        public static string OS
        {
            get
            {
                GetOS();
                return os;
            }
        }
        public static string OSLanguage
        {
            get
            {
                GetOSLanguage();
                return osLang;
            }
        }
        public static string NLSLanguage
        {
            get
            {
                return GetNLSLanguage();
            }
        }
        public static string LPSLanguage
        {
            get
            {
                return GetLPSLanguage();
            }
        }
        public static string QuestLanguage
        {
            get
            {
                return GetQuestLanguage();
            }
        }
        /// <summary>
        /// Matches by substring: each enum name is tested in declaration order for the decimal ID,
        /// and the first hit's text before the first underscore is returned. For ID 1049 this
        /// yields "EN" from EN_RUS_1049, while the LPS and Quest lists give "RU" for the same ID.
        /// An ID that no name contains returns "Invalid".
        /// </summary>
        private static string GetNLSLanguage()
        {
            string locale = INVALID;
            int osLanguageID = GetOSLanguageID();
            if (osLanguageID == -1)
            {
                return INVALID;
            }
            System.Type enumType = typeof(NLSLanguageList);
            string[] languageStrings = Enum.GetNames(enumType);
            foreach (string lang in languageStrings)
            {
                if (lang.IndexOf(osLanguageID.ToString()) > -1)
                {
                    locale = lang.Split('_')[0];
                    break;
                }
            }
            return locale;
        }
        /// <summary>
        /// Same lookup against LPSLanguageList; for example 1032 matches EL_ELL_1032 and returns
        /// "EL", where the NLS list gives "EN".
        /// </summary>
        private static string GetLPSLanguage()
        {
            string locale = INVALID;
            int osLanguageID = GetOSLanguageID();
            if (osLanguageID == -1)
            {
                return INVALID;
            }
            System.Type enumType = typeof(LPSLanguageList);
            string[] languageStrings = Enum.GetNames(enumType);
            foreach (string lang in languageStrings)
            {
                if (lang.IndexOf(osLanguageID.ToString()) > -1)
                {
                    locale = lang.Split('_')[0];
                    break;
                }
            }
            return locale;
        }
        /// <summary>
        /// Same lookup against QuestLanguageList, which gives the same result as the NLS list for
        /// every ID except 1049, mapped here to "RU".
        /// </summary>
        private static string GetQuestLanguage()
        {
            string locale = INVALID;
            int osLanguageID = GetOSLanguageID();
            if (osLanguageID == -1)
            {
                return INVALID;
            }
            System.Type enumType = typeof(QuestLanguageList);
            string[] languageStrings = Enum.GetNames(enumType);
            foreach (string lang in languageStrings)
            {
                if (lang.IndexOf(osLanguageID.ToString()) > -1)
                {
                    locale = lang.Split('_')[0];
                    break;
                }
            }
            return locale;
        }
        private static void GetMTM()
        {
            try
            {
                // Every Win32_ComputerSystem instance overwrites both fields, so the last one
                // wins; if the query returns none, both keep their previous values.
                ManagementObjectSearcher MOS = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
                foreach (ManagementObject mo in MOS.Get())
                {
                    mtm = (mo["Model"] as string);
                    // A five-character model is kept whole, and any other length is cut to its
                    // first four characters, so a seven-character model yields four. A model
                    // shorter than four characters, or a null Model, throws, and the catch sets
                    // both fields to "Invalid".
                    if (mtm.Length == 5)
                    {
                        mt = mtm;
                    }
                    else
                    {
                        mt = mtm.Substring(0, 4);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred while querying for MTM: " + e.Message);
                mtm = INVALID;
                mt = INVALID;
            }
        }
        private static void GetOS()
        {
            try
            {
                // Runs first so productType is current for the 5.2 and 6.0 checks; it catches only
                // ManagementException, so other errors reach the catch below and set os to
                // "Invalid".
                GetProductDescription();
                if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)
                {
                    os = WIN2K;
                }
                else if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
                {
                    os = WINXP;
                }
                else if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2)
                {
                    // A productType of 0 after a failed query, or any value other than 1 and 3,
                    // leaves os at whatever it held before, possibly null.
                    if (productType == WORKSTATION)
                    {
                        os = WINXP;
                    }
                    else if (productType == SERVER)
                    {
                        os = WIN2003;
                    }
                }
                else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
                {
                    if (productType == WORKSTATION)
                    {
                        os = WINVISTA;
                    }
                    else if (productType == SERVER)
                    {
                        os = WIN2008;
                    }
                }
                else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                {
                    os = WIN7;
                }
                else if (Environment.OSVersion.Version.Major >= 6)
                {
                    os = WIN8;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred while querying for OS: " + e.Message);
                os = INVALID;
            }
        }
        private static void GetOSLanguage()
        {
            int osLanguageId = GetOSLanguageID();
            if (osLanguageId == -1)
            {
                osLang = INVALID;
                return;
            }
            // Not inside a try, so an ID the runtime does not recognize throws to the caller of
            // OSLanguage.
            CultureInfo ci = new CultureInfo(osLanguageId);
            osLang = ci.ThreeLetterWindowsLanguageName;
        }
        private static int GetOSLanguageID()
        {
            // -1 is the failure value every caller checks for; with several instances the last
            // parsed value wins, and no instances leave it at -1.
            int osLanguage = -1;
            try
            {
                ManagementObjectSearcher MOS = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mo in MOS.Get())
                {
                    osLanguage = System.Int32.Parse(mo["OSLanguage"].ToString());
                }
            }
            catch (Exception e)
            {
                osLanguage = -1;
                Console.WriteLine("An error occurred while querying for OS Language: " + e.Message);
            }
            return osLanguage;
        }
        private static void GetProductDescription()
        {
            try
            {
                ManagementObjectSearcher MOS = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mo in MOS.Get())
                {
                    // No result leaves productType at its previous value, which starts at 0.
                    productType = System.Int32.Parse(mo["ProductType"].ToString());
                }
            }
            catch (ManagementException e)
            {
                System.Console.WriteLine("An error occurred while querying for WMI data: " + e.Message);
                productType = 0;
            }
        }
        /// <summary>
        /// Names follow the pattern prefix_code_ID: only the prefix is returned and the whole name
        /// is searched for the decimal ID, so the enum's numeric values are never used.
        /// </summary>
        private enum LPSLanguageList
        {
            EN_BGR_1026,
            EN_ROM_1048,
            EN_SKY_1051,
            EN_THA_1054,
            EN_UKR_1058,
            EN_SLV_1060,
            EN_ETI_1061,
            EN_LVI_1062,
            EN_LTH_1063,
            EN_SRL_2074,
            EN_HRB_4122,
            EN_SVE_1053,
            CHT_CHT_1028,
            CHT_CHT_3076,
            CHS_CHS_2052,
            PTG_PTG_2070,
            PTB_PTB_1046,
            AR_ARA_1025,
            DA_DAN_1030,
            DE_DEU_1031,
            EN_ENU_1033,
            FI_FIN_1035,
            FR_FRA_1036,
            IT_ITA_1040,
            JP_JPN_1041,
            KO_KOR_1042,
            NL_NLD_1043,
            NO_NOR_1044,
            ES_ESN_3082,
            CS_CSY_1029,
            EL_ELL_1032,
            HE_HEB_1037,
            HU_HUN_1038,
            PL_PLK_1045,
            RU_RUS_1049,
            TR_TRK_1055
        }
        /// <summary>
        /// Many IDs here map to "EN" where the LPS list returns a specific code, for example 1038
        /// and 1045.
        /// </summary>
        private enum NLSLanguageList
        {
            EN_BGR_1026,
            EN_ELL_1032,
            EN_HEB_1037,
            EN_HUN_1038,
            EN_PLK_1045,
            EN_ROM_1048,
            EN_SKY_1051,
            EN_THA_1054,
            EN_TRK_1055,
            EN_UKR_1058,
            EN_SLV_1060,
            EN_ETI_1061,
            EN_LVI_1062,
            EN_LTH_1063,
            EN_SRL_2074,
            EN_HRB_4122,
            EN_CSY_1029,
            EN_SVE_1053,
            EN_RUS_1049,
            CHT_CHT_1028,
            CHT_CHT_3076,
            CHS_CHS_2052,
            PT_PTG_2070,
            PT_PTB_1046,
            AR_ARA_1025,
            DA_DAN_1030,
            DE_DEU_1031,
            EN_ENU_1033,
            FI_FIN_1035,
            FR_FRA_1036,
            IT_ITA_1040,
            JP_JPN_1041,
            KO_KOR_1042,
            NL_NLD_1043,
            NO_NOR_1044,
            ES_ESN_3082
        }
        private enum QuestLanguageList
        {
            EN_BGR_1026,
            EN_ELL_1032,
            EN_HEB_1037,
            EN_HUN_1038,
            EN_PLK_1045,
            EN_ROM_1048,
            EN_SKY_1051,
            EN_THA_1054,
            EN_TRK_1055,
            EN_UKR_1058,
            EN_SLV_1060,
            EN_ETI_1061,
            EN_LVI_1062,
            EN_LTH_1063,
            EN_SRL_2074,
            EN_HRB_4122,
            EN_CSY_1029,
            EN_SVE_1053,
            CHT_CHT_1028,
            CHT_CHT_3076,
            CHS_CHS_2052,
            PT_PTG_2070,
            PT_PTB_1046,
            AR_ARA_1025,
            DA_DAN_1030,
            DE_DEU_1031,
            EN_ENU_1033,
            FI_FIN_1035,
            FR_FRA_1036,
            IT_ITA_1040,
            JP_JPN_1041,
            KO_KOR_1042,
            NL_NLD_1043,
            NO_NOR_1044,
            ES_ESN_3082,
            RU_RUS_1049
        }
        /// <summary>
        /// Writes one Language record for each culture the runtime knows into MappingInterface.xml
        /// in the current working directory, replacing any existing file, with the LPS code chosen
        /// by the tests below.
        /// </summary>
        private static void GenerateMappingInterface()
        {
            string[] langs = new string[]
			{
				"EN",
				"FR",
				"IT",
				"DE",
				"ES",
				"NO",
				"SV",
				"FI",
				"DA",
				"NL",
				"PTB",
				"PTG",
				"AR",
				"CS",
				"EL",
				"HE",
				"HU",
				"PL",
				"RU",
				"TR",
				"JP",
				"KO",
				"CHS",
				"CHT"
			};
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            ArrayList laList = new ArrayList();
            laList.AddRange(langs);
            StreamWriter sw = new StreamWriter("MappingInterface.xml");
            sw.WriteLine("<Languages>");
            for (int i = 0; i < cultures.Length; i++)
            {
                CultureInfo ci = cultures[i];
                string tlaStr = ci.ThreeLetterWindowsLanguageName.ToUpper();
                string oldTla = tlaStr.Substring(0, 2).ToUpper();
                string modTla = tlaStr.Substring(0, 2).ToUpper();
                int lcid = ci.LCID;
                string lps;
                // Tests run in this order: the first two letters of the three-letter Windows name
                // win if they are listed; then LCIDs 3076, 5124 and 1028 give "CHT", and 2052 and
                // 4100 give "CHS"; the full names PTB and PTG are kept as is; everything else
                // falls back to "EN". So "FRA" yields "FR", "SVE" yields "SV", and "PTB" yields
                // "PTB" because "PT" is not listed.
                if (laList.Contains(oldTla))
                {
                    lps = oldTla;
                }
                else
                {
                    if (lcid == 3076 || lcid == 5124 || lcid == 1028)
                    {
                        lps = "CHT";
                    }
                    else
                    {
                        if (lcid == 2052 || lcid == 4100)
                        {
                            lps = "CHS";
                        }
                        else
                        {
                            if (tlaStr == "PTB")
                            {
                                lps = tlaStr;
                            }
                            else
                            {
                                if (tlaStr == "PTG")
                                {
                                    lps = tlaStr;
                                }
                                else
                                {
                                    lps = "EN";
                                }
                            }
                        }
                    }
                }
                sw.WriteLine("<Language>");
                sw.WriteLine("<EnglishName>" + ci.EnglishName + "</EnglishName>");
                sw.WriteLine("<LCID>" + ci.LCID + "</LCID>");
                // Uppercase hex without padding, so LCID 1033 is written as 0x409.
                sw.WriteLine("<LCIDHex>0x" + ci.LCID.ToString("X") + "</LCIDHex>");
                sw.WriteLine("<TLA>" + tlaStr + "</TLA>");
                // oldTla and modTla hold the same two letters, so both elements carry identical
                // text.
                sw.WriteLine("<StrippedTLA>" + oldTla + "</StrippedTLA>");
                sw.WriteLine("<ModTLA>" + modTla + "</ModTLA>");
                sw.WriteLine("<LPS>" + lps + "</LPS>");
                sw.WriteLine("</Language>");
            }
            sw.WriteLine("</Languages>");
            sw.Flush();
            sw.Close();
        }
    }
}
