using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Tvsu.Tests
{
    /// <summary>
    /// A fresh installation directory registered as HKLM\SOFTWARE\Evritra\System Update InstallationDir,
    /// and programs started as Windows starts them (by name, through PATH).
    /// </summary>
    static class TestEnvironment
    {
        public const string ProductKey = @"SOFTWARE\Evritra\System Update";
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        public static string NewInstallationDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tvsu-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("InstallationDir", dir);
            }
            return dir;
        }

        public static int Run(string program, string arguments, string allUsersProfile)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(BinDir, program), arguments);
            info.UseShellExecute = false;
            info.EnvironmentVariables["PATH"] = BinDir + Path.PathSeparator + System.Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["ALLUSERSPROFILE"] = allUsersProfile;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
