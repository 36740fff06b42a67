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
        /// <summary>
        /// Ends in exactly one separator, so BinDir plus a file name is a path.
        /// </summary>
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        public static string NewInstallationDir()
        {
            // A new directory on each call, ending in a separator. InstallationDir is set to it,
            // so the engine uses the last one made.
            string dir = Path.Combine(Path.GetTempPath(), "tvsu-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("InstallationDir", dir);
            }
            return dir;
        }

        /// <summary>
        /// An installation directory with the files the engine reads from it (those of 004_Common/InstallDirectory),
        /// and a fresh %ALLUSERSPROFILE%\Evritra\SystemUpdate for its data.
        /// </summary>
        public static string NewEngineInstallation()
        {
            string dir = NewInstallationDir();
            // Extensions starting with x, such as .xml and .xsd.
            foreach (string file in Directory.GetFiles(BinDir, "*.x*"))
            {
                File.Copy(file, dir + Path.GetFileName(file));
            }
            CopyFolder(BinDir + "resources", dir + "resources");
            string allUsers = dir + "allusers";
            Directory.CreateDirectory(Path.Combine(allUsers, "Evritra", "SystemUpdate"));
            // Set for the whole process, so runs started with InNewRun see it too.
            System.Environment.SetEnvironmentVariable("ALLUSERSPROFILE", allUsers);
            return dir;
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                // Overwrites, so a folder can be copied into one that already exists.
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// Runs code as a new run of the application: in a new application domain, where the engine's
        /// singletons start anew, and whose registry writes are saved when it ends.
        /// </summary>
        public static void InNewRun(CrossAppDomainDelegate code)
        {
            // The same setup, so the new domain loads the test's assemblies from the same base
            // directory.
            AppDomain domain = AppDomain.CreateDomain("run", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The runs passed in are static methods, so no object has to cross into the domain
                // with the delegate.
                domain.SetData("code", code);
                domain.DoCallBack(RunInThisDomain);
                string failure = (string)domain.GetData("failure");
                if (failure != null)
                {
                    throw new Xunit.Sdk.XunitException(failure);
                }
            }
            finally
            {
                // Unloaded even on failure, which ends the engine's singletons together with the
                // run.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs the code given to the domain, keeping its failure as text (the assertions can not cross domains)
        /// </summary>
        static void RunInThisDomain()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("code"))();
            }
            catch (Exception e)
            {
                // ToString keeps the type, the message and the stack trace.
                AppDomain.CurrentDomain.SetData("failure", e.ToString());
            }
        }

        public static void SetValue(string key, string name, object value)
        {
            using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(key))
            {
                // RegistryKey.SetValue picks the kind from the type: string gives REG_SZ, string[]
                // REG_MULTI_SZ, byte[] REG_BINARY and int a DWORD.
                regKey.SetValue(name, value);
            }
        }

        public static int Run(string program, string arguments, string allUsersProfile)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(BinDir, program), arguments);
            info.UseShellExecute = false;
            // BinDir comes first on PATH, so programs started by name resolve to the test's
            // binaries.
            info.EnvironmentVariables["PATH"] = BinDir + Path.PathSeparator + System.Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["ALLUSERSPROFILE"] = allUsersProfile;
            // Lets Mono map Windows paths, with backslashes and in any case, to its files.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Waits without a time limit for the exit code.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
