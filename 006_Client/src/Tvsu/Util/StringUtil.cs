using System;
using System.IO;

namespace Tvsu.Util
{
    /// <summary>
    /// String helpers of the client
    /// </summary>
    public class StringUtil
    {
        private StringUtil()
        {
        }

        /// <summary>
        /// Checks the CRC of a file: its SHA-1 (Telrevex.Util.CrcGenerator.GetCrc), or its SHA-256 when the CRC
        /// has the length of one (the descriptors of the help center)
        /// </summary>
        /// <param name="path">The file</param>
        /// <param name="crc">The expected CRC; null or empty when there is none to check</param>
        /// <returns>true if the file has the expected CRC, or there is no CRC to check</returns>
        public static bool CheckFileCRC(string path, string crc)
        {
            if (crc == null || crc.Trim().Length == 0)
            {
                return true;
            }
            try
            {
                // A trimmed CRC of exactly 64 characters is checked as SHA-256; any other length
                // is checked against GetCrc.
                string actual = crc.Trim().Length == 64 ? Telrevex.Util.CrcGenerator.GetSHA256Hash(path) : Telrevex.Util.CrcGenerator.GetCrc(path);
                return Telrevex.Util.StringUtilities.Compare(actual, crc.Trim(), true);
            }
            catch (IOException)
            {
                // Only IOException maps to false; other exceptions from hashing reach the caller.
                return false;
            }
        }

        /// <summary>
        /// Cuts a text to a length, ending it with "..." when it is longer
        /// </summary>
        public static string GetSubString(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            // The result is at most maxLength characters including the dots: "abcdefgh" with 6
            // gives "abc...". Below 3, the result is "..." and is longer than maxLength.
            return text.Substring(0, Math.Max(0, maxLength - 3)) + "...";
        }
    }
}
