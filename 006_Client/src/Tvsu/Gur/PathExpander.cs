using System;
using System.IO;
using Tvsu.Environment;

namespace Tvsu.Gur
{
    /// <summary>
    /// Replaces the variables of the paths and command lines of the descriptors by their folders:
    /// %DESKTOP%, %MYDOCUMENTS%, %PROGRAMS%, %STARTUP%, %TEMP%, %WINDOWS%, %SYSTEM%, %ALLUSERS%,
    /// %IBMTOOLS%, %PACKAGEPATH% (the current directory: the folder of the package being installed),
    /// %SWDISTAPP% (the installation directory) and %MTM%.
    /// </summary>
    public class PathExpander
    {
        /// <summary>
        /// Variables are replaced in this order, so text inserted by one replacement can be matched
        /// again by a variable later in the list.
        /// </summary>
        private static readonly string[] VARIABLES = { "%DESKTOP%", "%MYDOCUMENTS%", "%PROGRAMS%", "%STARTUP%", "%TEMP%",
            "%WINDOWS%", "%SYSTEM%", "%ALLUSERS%", "%IBMTOOLS%", "%PACKAGEPATH%", "%SWDISTAPP%", "%MTM%" };

        /// <summary>
        /// Only static members are used, so no instance is ever needed.
        /// </summary>
        private PathExpander()
        {
        }

        public static string getExpandedPath(string path)
        {
            return getExpandedPath(path, false);
        }

        /// <param name="path">A path or a command line</param>
        /// <param name="expandEnvironment">Whether the variables of the environment (%windir%...) are expanded too</param>
        public static string getExpandedPath(string path, bool expandEnvironment)
        {
            if (path == null)
            {
                return null;
            }
            // The result is always trimmed, even when it holds no variable.
            string expanded = path.Trim();
            foreach (string variable in VARIABLES)
            {
                // Matching ignores case, so %temp% and %Temp% expand as well.
                int index = expanded.IndexOf(variable, StringComparison.OrdinalIgnoreCase);
                while (index >= 0)
                {
                    // Dropping the trailing backslash keeps "%TEMP%\setup.exe" from becoming
                    // "C:\Temp\\setup.exe" when the folder comes back as "C:\Temp\".
                    string folder = FolderOf(variable).TrimEnd('\\');
                    expanded = expanded.Substring(0, index) + folder + expanded.Substring(index + variable.Length);
                    // The search resumes after the inserted folder, so a folder whose text
                    // contains the variable cannot make this loop run forever.
                    index = expanded.IndexOf(variable, index + folder.Length, StringComparison.OrdinalIgnoreCase);
                }
            }
            // Environment variables are expanded last, so %TEMP% takes its value from FolderOf
            // rather than from the environment block.
            return expandEnvironment ? System.Environment.ExpandEnvironmentVariables(expanded) : expanded;
        }

        private static string FolderOf(string variable)
        {
            switch (variable)
            {
                case "%DESKTOP%": return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                case "%MYDOCUMENTS%": return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                case "%PROGRAMS%": return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
                case "%STARTUP%": return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                case "%TEMP%": return Path.GetTempPath();
                // Prefixing "" turns a missing windir into an empty string, so the TrimEnd above
                // never runs on null.
                case "%WINDOWS%": return "" + System.Environment.GetEnvironmentVariable("windir");
                case "%SYSTEM%": return System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                case "%ALLUSERS%": return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                case "%IBMTOOLS%": return @"C:\IBMTOOLS";
                case "%PACKAGEPATH%": return System.Environment.CurrentDirectory;
                case "%SWDISTAPP%": return EnvironmentManager.InstallDirectory;
                // Only %MTM% reaches this branch, because the only callers pass entries of
                // VARIABLES.
                default: return EnvironmentManager.Instance.MTM;
            }
        }
    }
}
