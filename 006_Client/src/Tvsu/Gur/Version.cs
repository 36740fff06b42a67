using System;

namespace Tvsu.Gur
{
    /// <summary>
    /// A version (numbers, or words, separated by dots) compared with the patterns of the descriptors:
    /// "1.2.0.212" (that version), "1.2.0.212^" (that version or a later one), "^1.2.0.212" (that version
    /// or an earlier one) and "1.10^2.0" (from the first to the second).
    /// </summary>
    public class Version
    {
        private string[] parts;

        public Version(string version)
        {
            parts = version.Trim().Split('.');
        }

        /// <summary>
        /// Whether this version matches a pattern
        /// </summary>
        public bool CompareTo(string pattern)
        {
            // "1.10^2.0" gives lower "1.10" and upper "2.0". "1.2^" leaves the upper bound empty,
            // so that bound is not checked. With more than one '^', the middle pieces are ignored.
            string[] bounds = pattern.Trim().Split('^');
            if (bounds.Length == 1)
            {
                return Compare(bounds[0]) == 0;
            }
            string lower = bounds[0].Trim();
            string upper = bounds[bounds.Length - 1].Trim();
            return (lower.Length == 0 || Compare(lower) >= 0) && (upper.Length == 0 || Compare(upper) <= 0);
        }

        /// <summary>
        /// Compares this version with another one part by part: numbers by their value, words without case;
        /// a missing part counts as 0.
        /// </summary>
        private int Compare(string version)
        {
            string[] other = version.Split('.');
            for (int i = 0; i < Math.Max(parts.Length, other.Length); i++)
            {
                // A missing part counts as "0", so "1.2" equals "1.2.0".
                string mine = i < parts.Length ? parts[i].Trim() : "0";
                string theirs = i < other.Length ? other[i].Trim() : "0";
                long a, b;
                // Parts are compared as numbers only when both parse: "10" is above "9". "10"
                // against "b" is compared as text without case.
                int result = long.TryParse(mine, out a) && long.TryParse(theirs, out b)
                    ? a.CompareTo(b) : string.Compare(mine, theirs, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
