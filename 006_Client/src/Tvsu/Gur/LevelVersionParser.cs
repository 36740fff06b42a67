/*
 * Static matchers that compare a pattern from update data with a client value for OS level,
 * version, supported systems and OS language. Each one lowercases both strings, so matching
 * ignores case, and logs what it received and what it decided. parseLevel and
 * parseSupportedSystems each read '*' as a wildcard under different rules, and parseOsLang accepts
 * '*' as matching any language. parseVersion leaves the comparison to a Version object built from
 * the value.
 */
using System;
using Tvsu.Util.Log;

namespace Tvsu.Gur
{
	public class LevelVersionParser
	{
		private static TvsuLogger tvsuLog = TvsuLogger.Instance;
		//Parse the Os Level pattern agains the client Os Level
		public static bool parseLevel(string pattern, string val)
		{
            // Null inputs are treated as empty strings.
            if (pattern == null)
            {
                pattern = "";
            }
            if (val == null)
            {
                val = "";
            }

            pattern = pattern.ToLower();
            val = val.ToLower();

            bool isOk = false;

			tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info,"Pattern Received: '" + pattern + "', Value Received: '" + val + "'");

            // Two empty strings never match. A lone "*" still matches an empty value through the
            // next branch: its inner text is "", and "" is found at index 0.
            if ((val.Equals("")) && (pattern.Equals("")))
            {
                return isOk;
            }
            else if ((pattern.StartsWith("*")) && (pattern.EndsWith("*")))
            {
                // For "*xp*" the inner text is "xp". With val "winxp.sp2", increment is 9 - 2 = 7,
                // and a match is found at i = 3.
                int endValue = 0;
                if ((pattern.Length - 2) >= 0)
                {
                    endValue = pattern.Length - 2;
                }
                string subPattern = pattern.Substring(1, endValue);
                int increment = (val.Length - (endValue));
                // A window the width of the inner text slides along val, and setting i past
                // increment stops at the first hit. If val is shorter than the inner text,
                // increment is negative and nothing matches.
                for (int i = 0; i <= increment; i++)
                {
                    if (subPattern.Equals(val.Substring(i, subPattern.Length)))
                    {
                        isOk = true;
                        i = (increment + 1);
                    }
                }
            }
            else if (pattern.EndsWith("*"))
            {
                int endValue = (pattern.Length - 1);
                string subPattern = pattern.Substring(0, (endValue));
                //Special case win8.* , win8 and win8.spX are true, nothing else
                if (pattern == "win8*")
                {
                    if (val == "win8" || val.StartsWith("win8.sp"))
                        isOk = true;
                    else
                        isOk = false;
                }
                else if (val.StartsWith(subPattern))
                {
                    isOk = true;
                }
                else if (pattern.EndsWith("." + "*") && (isOk == false))
                {
                    tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "Level Parser second check!!!");
                    //Special Case WinXP.* matches... WinXP) is true
                    if (val.StartsWith(subPattern.Substring(0, (subPattern.Length - 1))))
                    {
                        isOk = true;
                    }
                }
            }
            else if (pattern.StartsWith("*"))
            {
                int endValue = (pattern.Length - 1);
                // For "*sp2" the suffix is "sp2", so "winxp.sp2" matches.
                string subPattern = pattern.Substring(1, (endValue));

                if (val.EndsWith(subPattern))
                {
                    isOk = true;
                }
            }
            else
            {
                // Without a '*' at either end the match is exact, apart from case.
                if (val.Equals(pattern))
                {
                    isOk = true;
                }
            }

            tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "Comparation Result: " + isOk);
            return isOk;
		}
		
		//Parse the pattern with the clients Os Version
		public static bool parseVersion(string pattern, string val)
		{
            // A null argument throws at ToLower. The pattern is not split or checked here: it goes
            // whole to the CompareTo of a Version built from the value, and that boolean is
            // returned unchanged.
            pattern = pattern.ToLower();
            val = val.ToLower();


            tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "Pattern Received: '" + pattern + "', Value Received: '" + val + "'");
			Version vers = new Version(val);
            bool retVal = vers.CompareTo(pattern);
            tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "Pattern: '" + pattern + "', Value: '" + val + "' Compare Result: " + retVal);
			return retVal;
		}

        public static bool parseSupportedSystems(string pattern, string val)
        {
            // ToLower runs outside the try, so a null argument throws instead of returning false.
            pattern = pattern.ToLower();
            val = val.ToLower();

            bool retVal = false;
            try
            {
                // Only the first '*' counts as a wildcard. Any later '*' is compared as plain
                // text.
                int wildCardIdx = pattern.IndexOf('*');

                if (validateSystem(pattern) && validateSystem(val))
                {
                    if (wildCardIdx == -1)
                    {
                        // With no '*' this is a prefix test, so "1234567" also matches "12345678"
                        // but not "123".
                        retVal = val.StartsWith(pattern);
                        tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "\nPattern: " + pattern + "\nValue:   " + val + "\nNo * result:  " + retVal);
                    }
                    else if (pattern.EndsWith("*"))
                    {
                        // "1234*" matches "1234", "12345" and "1234A643".
                        retVal = val.StartsWith(pattern.Substring(0, pattern.Length - 1));
                        tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "\nPattern: " + pattern + "\nValue:   " + val + "\nEndsWith * result:  " + retVal);
                    }
                    else
                    {
                        Console.WriteLine(pattern + " = " + wildCardIdx + "\nSubString: " + pattern.Substring(0, wildCardIdx) +
                            "\nValue: " + val);
                        // Text before the star must start val and text after it must end val.
                        // "1234*67" matches "1234A67" and "1234567" but not "12345".
                        retVal = val.StartsWith(pattern.Substring(0, wildCardIdx)) && val.EndsWith(pattern.Substring(wildCardIdx + 1, pattern.Length - (wildCardIdx + 1)));
                        tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "\nPattern: " + pattern + "\nValue:   " + val + "\nContain * result:  " + retVal);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at Info level and the method returns false.
                tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, "Exception Catch\n", ex);
                Console.WriteLine(ex.StackTrace);
            }

            return retVal;            
        }

		public static bool parseOsLang(string pattern, string val)
		{
            pattern = pattern.ToLower();
            val = val.ToLower();

            bool retVal = false;
            
			if (pattern == null || val == null)
			{
				throw new NullReferenceException("Null values are not valid");
			}
			
			// "*" accepts any language, and any other pattern must equal the value after
			// lowercasing.
			bool matchesEvery = pattern.Equals("*");

			if (matchesEvery)
			{
				retVal = true;
			}
			else
			{
				retVal = pattern.Equals(val);
			}
			
            tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info, string.Format("Parsing OSLang. Pattern: {0} Value: {1} Result: {2}", pattern, val, retVal));


            return retVal;
		}

        private static bool validateSystem(string val)
        {
            return true;
        }


        /// <summary>
        /// Console harness that prints parseSupportedSystems results for patterns with no '*', a
        /// trailing '*' and an inner '*'. It then calls parseVersion and waits for Enter.
        /// </summary>
        public static void Main(string[] args)
        {
            string pattern = "*";
            pattern = "2.01.111.4";
            string val = "2.01.111.3";
            string val1 = "2.01.211.3";
            string val2 = "2.01.111.4";
            string val3 = "2.02.111.2";
            string val4 = "3.02.111.2";
            string val5 = "2.02.111";

            Console.WriteLine("SupportedSystem Parser Test");

            pattern = "1234567";
            val = "123";
            val1 = "1234567";
            val2 = "12345678";
            val3 = "123A567";
            val4 = "1234";

            Console.WriteLine("No *:\n" + parseSupportedSystems(pattern, val) + ", " + parseSupportedSystems(pattern, val1) + ", " + parseSupportedSystems(pattern, val2) +
                ", " + parseSupportedSystems(pattern, val3) + ", " + parseSupportedSystems(pattern, val4) + "\n" + parseSupportedSystems(val, pattern) + ", " + 
                parseSupportedSystems(val1, pattern) + ", " + parseSupportedSystems(val2, pattern) + ", " + parseSupportedSystems(val3, pattern) +
                ", " + parseSupportedSystems(val4, pattern));

            pattern = "1234*";
            string pattern1 = "12345*";
            string pattern2 = "123456*";
            val = "1234";
            val1 = "12345";
            val2 = "123456";
            val3 = "1234567";
            val4 = "1234A643";
            Console.WriteLine("EndsWith *:\n" + parseSupportedSystems(pattern, val) + ", " + parseSupportedSystems(pattern, val1) + ", " + parseSupportedSystems(pattern, val2) +
                ", " + parseSupportedSystems(pattern, val3) + ", " + parseSupportedSystems(pattern, val4) + "\n" + parseSupportedSystems(pattern1, val) + ", " +
                parseSupportedSystems(pattern1, val1) + ", " + parseSupportedSystems(pattern1, val2) + ", " + parseSupportedSystems(pattern1, val3) + ", " + 
                parseSupportedSystems(pattern1, val4) + "\n" + parseSupportedSystems(pattern2, val) + ", " + parseSupportedSystems(pattern2, val1) + ", " + 
                parseSupportedSystems(pattern2, val2) + ", " + parseSupportedSystems(pattern2, val3) + ", " + parseSupportedSystems(pattern2, val4));

            pattern = "1234*67";
            pattern1 = "12345*7";
            val = "1234A67";
            val1 = "12345";
            val2 = "123456";
            val3 = "1234567";
            val4 = "1234AB7";
            val5 = "1234A643";
            Console.WriteLine("Contain *:\n" + parseSupportedSystems(pattern, val) + ", " + parseSupportedSystems(pattern, val1) + ", " + parseSupportedSystems(pattern, val2) +
                ", " + parseSupportedSystems(pattern, val3) + ", " + parseSupportedSystems(pattern, val4) + ", " + parseSupportedSystems(pattern, val5) +
                "\n" + parseSupportedSystems(pattern1, val) + ", " + parseSupportedSystems(pattern1, val1) + ", " + parseSupportedSystems(pattern1, val2) + ", " + 
                parseSupportedSystems(pattern1, val3) + ", " + parseSupportedSystems(pattern1, val4) + ", " + parseSupportedSystems(pattern1, val5));

            parseVersion("2.01.2 ^ 2.643", "2.1.5b0");
            Console.ReadLine();
        }
    }
}
