/*
 * Answers yes-or-no questions about the registry: whether any of several keys exists, and whether
 * a named value equals an expected string, string list, integer or byte array, or fits a level or
 * version pattern. Every evaluator first splits a full path such as
 * "HKEY_LOCAL_MACHINE\SOFTWARE\X" into the root before the first backslash and the subkey path
 * after it. Key lookups and the string-conversion reader try Wow64RegistryKey once after
 * Wow64.DisableRedirection and again after Wow64.EnableRedirection. Value reads go through
 * Tvsu.Environment.Settings. Bad arguments throw before any read. The ByValue overloads turn read
 * failures into false, and every evaluator logs its result.
 */
using System;
using System.Collections;
using logger = Tvsu.Util.Log.TvsuLogger;
using Level = Telrevex.Util.Log.Level;

namespace Tvsu.Gur
{
    public class RegistryDetectionMethods
    {
        /// <summary>
        /// Shared by all instances; results and read failures are written at Info level.
        /// </summary>
        private static logger _logger = logger.Instance;
        /// <summary>
        /// These four numbers are only selectors handed to validateArguments. Each overload passes
        /// its own, and the string-array overload uses REG_EXPAND_SZ.
        /// </summary>
        public const int REG_SZ = 0;
        public const int REG_BINARY = 1;
        public const int REG_DWORD = 2;
        public const int REG_EXPAND_SZ = 3;
        Hashtable hexval = new Hashtable();

        /**
         * Evaluates the existence of keys in the structures about on the registry
         */
        public bool EvalRegistryKey(string[] registryKeys)
        {
            // Stops at the first path that passes, so order only decides which lookups run. An
            // empty array returns false, and a null array or element throws when its Length or
            // Split is reached.
            var hasKeys = false;
            var setKey = "";
            var keyLocation = "";
            var keysToVerify = "";
            var found = false;

            for (int i = 0; i < registryKeys.Length; i++)
            {
                setKey = registryKeys[i];
                keyLocation = getKeyLocation(setKey);
                setKey = getOpenKey(setKey);

                // A path without a backslash, such as "HKEY_CURRENT_USER", gives an empty location
                // and is skipped with no lookup.
                if (!setKey.Equals("") && !keyLocation.Equals(""))
                {
                    // First try with redirection disabled. Redirection is switched back on both
                    // before leaving on success and before the second try.
                    Wow64.DisableRedirection();
                    found = Wow64RegistryKey.OpenRegKey(setKey, keyLocation);
                    if (found == true)
                    {
                        Wow64.EnableRedirection();
                        hasKeys = true;
                        break;
                    }
                    Wow64.EnableRedirection();
                    // On the second try a hit must also open through
                    // Settings.getRegistryKey(root).OpenSubKey, and only a non-null key counts.
                    found = Wow64RegistryKey.OpenRegKey(setKey, keyLocation);
                    if (found == true)
                    {
                        Microsoft.Win32.RegistryKey rk = Tvsu.Environment.Settings.getRegistryKey(setKey).OpenSubKey(keyLocation);
                        // Only paths that passed the second OpenRegKey are collected, so the log
                        // lists those rather than every input.
                        keysToVerify = keysToVerify + " \n" + registryKeys[i];
                        if (rk != null)
                        {
                            hasKeys = true;
                            break;
                        }
                    }
                }
            }
            _logger.Logger.Log(Level.Info, "Keys to Verify: " + keysToVerify.Substring(0, keysToVerify.Length) + "\nResult: " + hasKeys);
            return hasKeys;
        }

        /**
         * Evaluates the registry values by validation key (string).
         * 
         * key: "HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\System Update\\2.0"
         * keyName:"InstallationDir"
         * keyValue: "c:\\Program Files\\Evritra\\System Update\\"
         * 
         * return: True is reg_value is equal to validation_value
         */
        public bool EvalRegistryKeyValueByValue(string key, string keyName, string keyValue)
        {
            // A null key or keyName throws NullReferenceException. A null keyValue also ends in
            // NullReferenceException, because Equals is called on it.
            validateArguments(key, keyName, REG_SZ);
            if (keyValue.Equals(null))
                throw new NullReferenceException(); 
            var valid = false;   
            string openKey = key;
            string keyLocation = getKeyLocation(openKey);
            openKey = getOpenKey(openKey);
            System.Console.WriteLine("openKey: " + openKey);
            System.Console.WriteLine("keyLocation: " + keyLocation);
            System.Console.WriteLine("keyName: " + keyName);
            System.Console.WriteLine("keyValue: " + keyValue);
            string regValue;
            try
            {
                // Any exception from the read is logged and returned as false instead of
                // propagating.
                regValue = Tvsu.Environment.Settings.getRegistryValueSZ(openKey, keyLocation, keyName);
            }
            catch (Exception)
            {
                _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + " is null or inexistent.");
                return valid;
            }
            // Case is ignored by lower-casing both sides, so a stored "C:\Program Files\App"
            // matches "c:\program files\app". A null read gives false.
            if ((regValue != null) && regValue.ToLower().Equals(keyValue.ToLower()))
            {
                valid = true;
            }
            _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + ", Validation key: " + keyValue + ", Result: " + valid);
            return valid;
        }


        /**
         * Eval registry values by validation key (string array).
         * 
         * key: "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System"
         * keyName:"SystemBiosVersion"
         * keyValue: {"IBM    - 1040", "Phoenix FirstBIOS(tm) Notebook Pro Version 2.0 for IBM ThinkPad", "Ver 1.00PARTTBLH"}
         * reg_value:c:\\Archivos de programa\\Evritra\\System Update\\
         * 
         * return: True is reg_value is equal to validation_value
         */
        public bool EvalRegistryKeyValueByValue(string key, string keyName, string[] keyValue)
        {
            validateArguments(key, keyName, REG_EXPAND_SZ);
            // An empty expected array throws NullReferenceException, and a null one throws when
            // Length is read.
            if (keyValue.Length <= 0)
                throw new NullReferenceException(); 
            var valid = true;
            string openKey = key;
            string keyLocation = getKeyLocation(openKey);
            openKey = getOpenKey(openKey);
            string[] regValue;
            try
            {
                regValue = Tvsu.Environment.Settings.getRegistryValueSZM(openKey, keyLocation, keyName);
            }
            catch (Exception)
            {
                _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + " is null or inexistent.");
                return false;
            }
            // The stored list must have the same count as the expected one and equal items at each
            // position, ignoring case. For example, stored {"A","B"} matches {"a","b"} but not
            // {"b","a"} or {"a"}. valid starts true and is cleared on the first difference.
            int itemIndex = 0;
            if (regValue != null && regValue.Length == keyValue.Length)
            {
                foreach (String regItem in regValue)
                {
                    if (!regItem.ToLower().Equals(keyValue[itemIndex].ToLower()))
                    {
                        valid = false;
                        break;
                    }
                    itemIndex++;
                }
            }
            else
            {
                valid = false;
            }
            _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + ", Validation key: " + keyValue + ", Result: " + valid);
            return valid;
        }


        /**
         * Eval registry values by validation key (int).
         * 
         * key: "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System"
         * keyName:"Capabilities"
         * keyValue: 685
         * reg_value:c:\\Archivos de programa\\Evritra\\System Update\\
         * 
         * return: True is reg_value is equal to  keyValue
         */
        public bool EvalRegistryKeyValueByValue(string key, string keyName, int keyValue)
        {
            // keyValue is an int, so only a null key or keyName can throw here.
            validateArguments(key, keyName, REG_DWORD);
            if (keyValue.Equals(null))
                throw new NullReferenceException(); 
            var valid = false;
            
            string openKey = key;
            string keyLocation = getKeyLocation(openKey);
            openKey = getOpenKey(openKey);
            int regValue = 0;
            try
            {
                // A failed read returns false. Otherwise the returned int must equal keyValue
                // exactly, so 685 matches only 685.
                regValue = Tvsu.Environment.Settings.getRegistryValueDWord(openKey, keyLocation, keyName);
            }
            catch (Exception)
            {
                _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + " is null or inexistent.");
                return valid;
            }
            if (regValue.Equals(keyValue))
            {
                valid = true;
            }
            _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + ", Validation key: " + keyValue + ", Result: " + valid);
            return valid;
        }

        /**
        * Eval registry values by validation key (byte array).
        * 
        * key: "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System"
        * keyName:"Component Information"
        * keyValue:byte[]
        * reg_value:c:\\Archivos de programa\\Evritra\\System Update\\
        * 
        * return: True is reg_value is equal to validation_value
        */
        public bool EvalRegistryKeyValueByValue(string key, string keyName, byte[] keyValue)
        {
            validateArguments(key, keyName, REG_BINARY);
            // An empty expected array throws NullReferenceException, and a null one throws when
            // Length is read.
            if (keyValue.Length <= 0)
                throw new NullReferenceException(); 
            var valid = true;
            string openKey = key;
            string keyLocation = getKeyLocation(openKey);
            openKey = getOpenKey(openKey);
            byte[] regValue;
            try
            {
                regValue = Tvsu.Environment.Settings.getRegistryValueBinary(openKey, keyLocation, keyName);
            }
            catch (Exception)
            {
                _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + " is null or inexistent.");
                return false;
            }
            int itemIndex = 0;
            // result builds a log table of stored and expected bytes. A row is added only after
            // its pair matches, so on a mismatch the table stops before the differing byte. For
            // example, stored {0,0,2} against expected {0,0,3} logs two rows "0 -> 0" and returns
            // false.
            string result = "\n\tReg\t\tXML\n\t";
            if (regValue != null && regValue.Length == keyValue.Length)
            {
                foreach (Byte regItem in regValue)
                {
                    if (!regItem.Equals(keyValue[itemIndex]))
                    {
                        valid = false;
                        break;
                    }
                    result += regItem.ToString() + "\t->\t" + keyValue[itemIndex].ToString() + "\n\t";
                    itemIndex++;
                }
            }
            else
            {
                valid = false;
            }
            // Logged even when the lengths differ or the read gave null, in which case only the
            // header appears.
            _logger.Info(result);
            _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + ", Validation key: " + keyValue + ", Result: " + valid);
            return valid;
        }

        /**
                * Evaluates the free pattern on the version to evaluate..
                *
                * regex (regular expression) documentation "Prefix matches: http://www.regular-expressions.info"
                * .NET (C#) environment documentation http://msdn2.microsoft.com/en-us/library/5wbz493d.aspx 
                * 
                * xmlPattern="getVersion" substring values possible 
                * 1.    level.*.2.5
                * 2.    1.*.2.5
                * 3.    1.0.2.5
                * 4.    1.0.*.5
                * 5.    1.0.*.*      
                * 
                * return: requestComputerVersion:value from getVersion only for SU (C#, Vista), in other case empty value (C++, XP).
                * return: return TRUE/FALSE
                */
        public bool EvalRegistryValueByLevel(string key, string keyName, string pattern)
        {
            // This method has no try block, so an exception raised while reading reaches the
            // caller. A value that is missing or of an unhandled type comes back null and yields
            // false.
            validateArguments(key, keyName, REG_SZ);
            if (pattern == null)
                throw new NullReferenceException(); 
            var valid = false;
          
            string openKey = key;
            string keyLocation = getKeyLocation(openKey);
            openKey = getOpenKey(openKey);

            // The stored value may be of any of the four handled types because it is converted to
            // text first. A binary value arrives as an empty string and still goes to the parser.
            var regValue=GetRegistryValueAsString(openKey, keyLocation, keyName);

            if (regValue != null)
            {
                // Pattern matching is left entirely to LevelVersionParser.parseLevel, which
                // receives the pattern first and the stored text second.
                valid = LevelVersionParser.parseLevel(pattern, regValue);
            }
            else
            {
                valid = false;
            }
            _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + ", Validation key: " + pattern + ", Result: " + valid);
            return valid;            
        }

       

        /**
         * Evaluates the free pattern on the version to evaluate..
         *
         * regex (regular expression) documentation "Prefix matches: http://www.regular-expressions.info"
         * .NET (C#) environment documentation http://msdn2.microsoft.com/en-us/library/5wbz493d.aspx 
         * 
         *xmlPattern="getVersion" substring values possible 
         * 1.    1.2.0.212
         * 2.    1.2.0.212^
         * 3.    ^1.2.0.212
         * 4.    ^1.2.0.212^
         * 5.    1.2.0^
         * 6.    1.10^2.0          
         * 7.    1.2.0.0^2.4.152.1
         *
         ** return: requestComputerVersion:value from getVersion only for SU (C#, Vista), in other case empty value (C++, XP).
         * return: return TRUE/FALSE
         */
        public bool EvalRegistryValueByVersion(string key, string keyName, string pattern)
        {
            // Shares the read path and null handling of EvalRegistryValueByLevel. Only the parser
            // differs: LevelVersionParser.parseVersion, again given the pattern and then the
            // stored text.
            validateArguments(key, keyName, REG_SZ);
            if (pattern == null)
                throw new NullReferenceException();
            var valid = false;
          
            string openKey = key;
            string keyLocation = getKeyLocation(openKey);
            openKey = getOpenKey(openKey);

            var regValue = GetRegistryValueAsString(openKey, keyLocation, keyName);

            if (regValue != null)
            {
                valid = LevelVersionParser.parseVersion(pattern, regValue);
            }
            else
            {
                valid = false;
            }
            _logger.Logger.Log(Level.Info, "Registry Key Value to Evaluate: " + key + "\\" + keyName + ", Validation key: " + pattern + ", Result: " + valid);
            return valid;
        }

        /// <summary>
        /// Reads the registry value type and reads the registry value and converts the value to string
        /// </summary>
        /// <param name="openKey"></param>
        /// <param name="keyLocation"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private string GetRegistryValueAsString(string openKey, string keyLocation, string keyName)
        {
            // Returns null when the value is found in neither view or its type text is none of the
            // four handled names. The type text from QueryRegValueType picks which Settings reader
            // runs.
            string computerSetting = null;
            string keyType = "";
            bool found = false;

            // The type is queried in whichever view found the value. Redirection is re-enabled in
            // both branches before the switch, so the value itself is always read with redirection
            // on.
            Wow64.DisableRedirection();
            found = Wow64RegistryKey.OpenRegKey(openKey, keyLocation, keyName);
            if (found == true)
            {
                keyType = Wow64RegistryKey.QueryRegValueType(openKey, keyLocation, keyName);
                Wow64.EnableRedirection();
            }
            else
            {
                Wow64.EnableRedirection();
                found = Wow64RegistryKey.OpenRegKey(openKey, keyLocation, keyName);
                if (found == true)
                {
                    keyType = Wow64RegistryKey.QueryRegValueType(openKey, keyLocation, keyName);
                }
            }
            if (found == true)
            {
                switch (keyType)
		    {
                    case "String":
                        computerSetting = Tvsu.Environment.Settings.getRegistryValueSZ(openKey, keyLocation, keyName) ;
                        break;
                    case "Byte[]":
                        // Binary data is not converted; it yields an empty string, not null.
                        computerSetting = "";
                        break;
                    case "Int32":
                        computerSetting = Tvsu.Environment.Settings.getRegistryValueDWord(openKey, keyLocation, keyName).ToString();
		                break;
                    // Items gain a leading space because computerSetting starts null and null
                    // concatenates as empty, so {"1.0","2.0"} becomes " 1.0 2.0". A null or empty
                    // list leaves null.
                    case "String[]":
                        string[] computerSettingList = Tvsu.Environment.Settings.getRegistryValueSZM(openKey, keyLocation, keyName);
                        if(computerSettingList!=null)
                        {
                            for (int ii = 0; ii < computerSettingList.Length; ii++)
                            {
                                computerSetting = computerSetting + " " + computerSettingList[ii];
                            }
                        }
                        break;
    	        } 
            }
            // Only logs; null and empty results are returned unchanged.
            if ((computerSetting == null) || (computerSetting == ""))
            {
                _logger.Info("Registry Key: No Value");
            }
            return computerSetting;
        }

        private string REG_DWORD_AsString(long val)
        {
            return val.ToString();
        }

        /// <summary>
        /// Only the four selector constants pass. Since the constants differ, at most one flag is
        /// true, so a value such as 5 leaves none true and throws InvalidCastException. The
        /// selector check runs before the null check, so a bad selector is reported even when key
        /// is also null.
        /// </summary>
        private void validateArguments(string key, string keyName, int keyType)
        {

            var types = new Boolean?[] { keyType == REG_SZ, keyType == REG_BINARY, keyType == REG_DWORD, keyType == REG_EXPAND_SZ };

            var sumTypes = 0;
            foreach (Boolean? b in types)
            {
                if (b.GetValueOrDefault())
                    sumTypes++;
            }

            if (sumTypes != 1)
                throw new InvalidCastException();

            var nulls = key == null || keyName == null;

            if (nulls)
                throw new NullReferenceException("Arguments cannot be null");

        }

        /// <summary>
        /// Returns the text before the first backslash, so "HKEY_CURRENT_USER\Control Panel" gives
        /// "HKEY_CURRENT_USER". A string without a backslash comes back whole, and null throws.
        /// </summary>
        private string getOpenKey(string openKey)
        {
            string[] keys = openKey.Split('\\');
            return keys[0];
        }

        /// <summary>
        /// Rejoins every segment after the first with backslashes and drops the last one, so
        /// "HKEY_CURRENT_USER\Control Panel\Desktop" gives "Control Panel\Desktop". With no
        /// backslash the result is empty, and a path ending in a backslash keeps one trailing
        /// backslash.
        /// </summary>
        private string getKeyLocation(string openKey)
        {
            string[] keys = openKey.Split('\\');
            var returnedString = "";
            for (var i = 1; i < keys.Length; i++) {
                returnedString = returnedString + keys[i] + "\\";
            }
            if (keys.Length > 1)
                 returnedString = returnedString.Substring(0, returnedString.Length - 1);
            return returnedString;
        }


        /// <summary>
        /// Console harness that runs each evaluator against fixed paths on the current machine and
        /// prints the results beside the outcomes it labels as expected. Those labels hold only
        /// where the listed keys and values exist. The second key list uses shortened names, and
        /// the run waits for Enter before exiting.
        /// </summary>
        public static void Main(string[] args)
        {
            var rd=new RegistryDetectionMethods();

            var registryKeysByInner = new string[] {
            "HKEY_CURRENT_USER\\AppEvents\\Schemes\\Apps\\Explorer\\ActivatingDocument", 
            "HKEY_CURRENT_USER\\Control Panel\\Accessibility\\StickyKeys", 
            "HKEY_CURRENT_CONFIG\\System\\CurrentControlSet\\Control\\VIDEO\\{23A77BF7-ED96-40EC-AF06-9B1F4867732A}", 
            "HKEY_LOCAL_MACHINE\\SOFTWARE\\IBM\\SystemUpdate"
	        };

            var registryKeysByName = new string[] {
            "HKEY_CURRENT_USER\\AppEvents\\Schemes\\Apps\\Explorer\\ActivatingDocumen", 
            "HKEY_CURRENT_USER\\Control Panel\\Accessibility\\StickyKe", 
            "HKEY_CURRENT_CONFIG\\System\\CurrentControlSet\\Control\\VIDEO\\{23A77BF7-ED96-40EC-AF06-9B1F4867732A"
            };

            System.Console.WriteLine(rd.EvalRegistryKey(registryKeysByInner));
            System.Console.WriteLine(rd.EvalRegistryKey(registryKeysByName));

            var reg_SZ_Value = "C:\\Program Files\\Evritra\\System Update\\";
            var reg_SZ_ValueError = "1";
            var reg_Expand_SZ_Value = new string[] { "IBM    - 1040", "Phoenix FirstBIOS(tm) Notebook Pro Version 2.0 for IBM ThinkPad", "Ver 1.00PARTTBLH" };
            var reg_Expand_SZ_ValueError = new string[] { "Alex IBM    - 1040", "Phoenix FirstBIOS(tm) Notebook Pro Version 2.0 for IBM ThinkPad", "Ver 1.00PARTTBLH" };

            System.Console.WriteLine("Reg_SZ => True -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\System Update\\2.0", "InstallationDir", reg_SZ_Value)
                 + "\nReg_SZ => False -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\System Update\\2.0", "InstallationDir", reg_SZ_ValueError)
                 + "\nReg_Dword => True -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Capabilities", 685)
                 + "\nReg_Dword => False -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Capabilities", 2)
                 + "\nReg_Expand_SZ => True -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "SystemBiosVersion", reg_Expand_SZ_Value)
                 + "\nReg_Expand_SZ => False -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "SystemBiosVersion", reg_Expand_SZ_ValueError));

            var reg_Binary_Value = new byte[16];
            var reg_Binary_ValueError = new byte[16];
            reg_Binary_ValueError[15] = (byte)(0xAA);

            System.Console.WriteLine("Reg_Binary => True -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Component Information", reg_Binary_Value)
                 + "\nReg_Binary => False -> " + rd.EvalRegistryKeyValueByValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System", "Component Information", reg_Binary_ValueError));

            var reg_Binary_Value_XML = new byte[8] { 128, 134, 86, 56, 89, 14, 197, 2 };

            System.Console.WriteLine("Reg_Binary =>" + rd.EvalRegistryKeyValueByValue("HKEY_CURRENT_USER\\Control Panel\\Desktop", "ConvertedWallpaper Last WriteTime", reg_Binary_Value_XML));

            var reg_Binary_Value_Font = new byte[4];
            reg_Binary_Value_Font[3] = 0x02;

            System.Console.WriteLine("Reg_Binary =>" + rd.EvalRegistryKeyValueByValue("HKEY_CURRENT_USER\\Control Panel\\Appearance\\New Schemes\\0\\Sizes\\0", "Font #1", reg_Binary_Value_Font));


            System.Console.WriteLine("*******************************************************\n" +
                "Evaluate by level:\n" +
                "*******************True*******************\n" +
                "EvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.212") +
                "\nEvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.*") +
                "\nEvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.0.15.212") +
                "\nEvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.0.15.*") +

                "\n*******************False*******************\n" +
                "EvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.4.15.212") +
                "\nEvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.4.15.*") +
                "\nEvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.4.15.212") +
                "\nEvalRegistryValueByLevel : " + rd.EvalRegistryValueByLevel("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "*.4.15.*") +

                "\n********************************************************\n" +
                "Evaluate by version:\n" +
                "*******************True*******************\n" +
                "EvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.212") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.212^") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "^3.0.15.212") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "2.10^4.0") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15^") +

                "\n*******************False*******************\n" +
                "EvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.16.212") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.15.213^") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "^3.0.15.211") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.10^4.0") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "2.10.2^2.10.5") +
                "\nEvalRegistryValueByVersion : " + rd.EvalRegistryValueByVersion("HKEY_LOCAL_MACHINE\\SOFTWARE\\Adobe\\Atmosphere Player", "version", "3.0.16^"));

            System.Console.ReadLine();

        }
    }

}
