using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace Telrevex.Util
{
    public class StringUtilities
    {
        public StringUtilities() { }

        /// <summary>
        /// Get number of len except space and multiple space converting to single space.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static Int32 GetNumberOfAlphabet(String src)
        {
            if (src != null && !src.Equals(""))
            {
                src = Regex.Replace(src.Trim(), @"\s+", " ");
                MatchCollection match = Regex.Matches(src, @"\s+");
                return (src.Length - match.Count);
            }
            return 0;            
        }

        /// <summary>
        /// Replaces all occurrences of a specified String, beginning at the first character position, with another specified String.
        /// </summary>
        /// <param name="src">String to be searched.</param>
        /// <param name="oldValue">String to be replaced.</param>
        /// <param name="newValue">String to replace all occurrences of oldValue.</param>
        /// <returns>Returns a new string.</returns>
        public static String CaseInsensitiveReplace(String src, String oldValue, String newValue)
        {
            // The old value is escaped so that characters such as "." or "(" match literally.
            Regex reg = new Regex(Regex.Escape(oldValue), RegexOptions.IgnoreCase);
            // Each "$" is doubled so the new value is inserted as written and not read as a
            // substitution such as "$1".
            return reg.Replace(src, newValue.Replace("$", "$$"));
        }

        /// <summary>
        /// Compare string IgnoreCase.
        /// </summary>
        /// <param name="str1">Source String A.</param>
        /// <param name="str2">Source String B.</param>
        /// <param name="ignoreCase">boolean value true && false.</param>
        /// <returns>Returns True or False.</returns>
        /// <seealso cref="String.Compare(String,String,Boolean)"/>
        public static Boolean Compare(String str1, String str2, Boolean ignoreCase)
        {
            // The fixed en-US culture, with user overrides off, keeps the result the same on every
            // machine. Two nulls compare equal.
            return String.Compare(str1, str2, ignoreCase, new System.Globalization.CultureInfo("en-US", false)) == 0;
        }

        // extracts data from comma separated return code
        public static Int64[] ExtractDataFromRCString(String input)
        {
            // All whitespace is removed first, so " 1, 2 " parses. An empty entry such as "1,,2"
            // makes Int64.Parse throw, and nothing here catches it; ValidateReturnCode rejects
            // such input.
            input = Regex.Replace(input, "\\s", "");
            ArrayList returnCode = new ArrayList();
            String[] tempArray = input.Split(',');

            foreach (String data in tempArray)
            {
                Int64 tempRC = Int64.Parse(data);
                returnCode.Add(tempRC);
            }

            return returnCode.ToArray(typeof(Int64)) as Int64[];
        }

        // extracts data from comma separated RC failure string
        public static Int64[] ExtractDataFromRCFailureString(String input)
        {
            input = Regex.Replace(input, "\\s", "");
            ArrayList returnCode = new ArrayList();
            String[] tempArray = input.Split(',');

            foreach (String data in tempArray)
            {
                // Entries are read as hex, so "0x1F" gives 31.
                String temp = data.Replace("0x", "");
                Int64 tempRC = Convert.ToInt64(temp, 16);
                returnCode.Add(tempRC);
            }

            return returnCode.ToArray(typeof(Int64)) as Int64[];
        }

        // Validates RC List String
        public static Boolean ValidateReturnCode(String input)
        {
            Boolean isValidRC = true;
            String buffer = "";   // temporary processing buffer
            buffer = input;

            buffer = buffer.Replace("\t", " ");
            buffer = buffer.Trim();

            if (buffer == "")
            {
                isValidRC = false;
                return isValidRC;   // no need to process further
            }

            // A leading or trailing comma is rejected here. Empty entries in the middle, such as
            // "1,,2", are caught by the per-entry check below.
            if (buffer.Substring(0, 1) == "," || buffer.Substring(buffer.Length - 1, 1) == ",")
            {
                isValidRC = false;
                return isValidRC;   // no need to go further
            }

            String[] returnCode = buffer.Split(',');
            foreach (String retCode in returnCode)
            {
                buffer = retCode;
                buffer = buffer.Trim();
                if (buffer == "")
                {
                    isValidRC = false;
                    break;
                }
                else if (buffer.Substring(0, 1) == "-")
                {
                    isValidRC = false;
                    break;
                }
                else if (buffer.Length > 10)
                {
                    isValidRC = false;
                    break;
                }
                else if (buffer != "0" && buffer.Substring(0, 1) == "0")
                {
                    isValidRC = false;
                    break;
                }
                else
                {
                    try
                    {
                        Int64.Parse(buffer);
                    }
                    catch (FormatException)
                    {
                        isValidRC = false;
                        break;
                    }
                }
            }  // foreach end
            return isValidRC;
        }

        // Validates hex value, RC failure
        public static Boolean ValidateRCfailure(String input)
        {
            Boolean isValidRCfailure = true;
            String buffer = "";   // temporary processing buffer
            buffer = input;

            buffer = buffer.Replace("\t", " ");
            // Upper-case X is normalised so that "0X1F" passes the prefix checks below.
            buffer = buffer.Replace("X", "x");
            buffer = buffer.Trim();

            if (buffer == "")
            {
                isValidRCfailure = false;
                return isValidRCfailure;   // no need to process further
            }

            if (buffer.Substring(0, 1) == "," || buffer.Substring(buffer.Length - 1, 1) == ",")
            {
                isValidRCfailure = false;
                return isValidRCfailure;   // no need to go further
            }

            String[] returnCode = buffer.Split(',');
            foreach (String retCode in returnCode)
            {
                buffer = retCode;
                buffer = buffer.Trim();
                if (buffer == "")
                {
                    isValidRCfailure = false;
                    break;
                }
                else if (buffer.Length > 10)
                {
                    isValidRCfailure = false;
                    break;
                }
                else if (buffer.IndexOf("0x") == -1)
                {
                    isValidRCfailure = false;
                    break;
                }
                else if (buffer.Substring(0, 2) != "0x")
                {
                    isValidRCfailure = false;
                    break;
                }
                else if (buffer == "0x")
                {
                    isValidRCfailure = false;
                    break;
                }
                else
                {
                    buffer = buffer.Substring(2, buffer.Length - 2);
                    try
                    {
                        // Text after the prefix that is not hex, for example "0x 5" or "0xG1",
                        // throws and marks the list invalid.
                        Convert.ToInt64(buffer, 16);
                    }
                    catch (FormatException)
                    {
                        isValidRCfailure = false;
                        break;
                    }
                    catch (ArgumentException)
                    {
                        isValidRCfailure = false;
                        break;
                    }
                }
            }  // foreach end
            return isValidRCfailure;
        }
    }
}
