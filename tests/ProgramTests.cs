/*
 * Drives the command-line entry points of the update tools against throwaway installations. These
 * are the session cleanup, the scheduled-task configurator run as a separate process, and the
 * command launcher, which runs commands and installs or removes the service. The tests share the
 * registry, the process's current directory and one task file under the bin directory. For that
 * reason, the assembly attribute turns off parallel execution for the whole test assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tvsu.Tests
{
    /// <summary>
    /// DelDir finds its folder through the InstallationDir registry value, and the second test
    /// removes that value to show nothing is deleted without it.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void DelDirDeletesTheSessionFolderOfTheInstallationDir()
        {
            string installDir = TestEnvironment.NewInstallationDir();
            Directory.CreateDirectory(installDir + "session/system");
            File.WriteAllText(installDir + "session/system/su.reg", "x");

            // Only the session subfolder is removed, together with its nested files, and the
            // installation directory itself stays.
            Session.DelDir.Main();

            Assert.False(Directory.Exists(installDir + "session"));
            Assert.True(Directory.Exists(installDir));
        }

        [Fact]
        public void DelDirDoesNothingWithoutInstallationDir()
        {
            string installDir = TestEnvironment.NewInstallationDir();
            Directory.CreateDirectory(installDir + "session");
            // The value is removed after the folder exists, leaving a session folder that DelDir
            // has no way to locate.
            Registry.LocalMachine.OpenSubKey(TestEnvironment.ProductKey, true).DeleteValue("InstallationDir");

            Session.DelDir.Main();

            Assert.True(Directory.Exists(installDir + "session"));
        }
    }
}

namespace Tvsu.Tests
{
    public class ConfigScheduledTaskTests
    {
        /// <summary>
        /// Path of the task file the configurator writes, which the tests read back and check for
        /// existence.
        /// </summary>
        private static readonly string task = Path.Combine(TestEnvironment.BinDir, "Tasks", "TELREVEX", "TVSUUpdateTask");

        /// <summary>
        /// Copies the task template into a new installation and deletes any task file left by an
        /// earlier test, so every existence check starts from absence.
        /// </summary>
        private static string NewInstallation()
        {
            string installDir = TestEnvironment.NewInstallationDir();
            File.Copy(TestEnvironment.BinDir + "TVSUUpdateTask.xml", installDir + "TVSUUpdateTask.xml");
            if (File.Exists(task)) File.Delete(task);
            return installDir;
        }

        [Fact]
        public void CreateUpdateAndDeleteTheMonthlyTask()
        {
            string installDir = NewInstallation();
            string profile = Path.Combine(installDir, "allusers");

            // The start boundary, day and arguments given here are expected verbatim in the task
            // XML, and the command is expected to point, quoted, at the shim in the installation
            // directory.
            TestEnvironment.Run("ConfigScheduledTask.exe", "CREATE 2026-12-20T10:30:00 15 /CM", profile);
            string created = File.ReadAllText(task);
            Assert.Contains("<StartBoundary>2026-12-20T10:30:00</StartBoundary>", created);
            Assert.Contains("<Day>15</Day>", created);
            Assert.Contains("<Command>\"" + installDir + "tvsuShim.exe\"</Command>", created);
            Assert.Contains("<Arguments>/CM</Arguments>", created);

            // UPDATE rewrites the existing task, and the new time is expected in a Date element
            // rather than in StartBoundary.
            TestEnvironment.Run("ConfigScheduledTask.exe", "UPDATE 2027-01-05T08:00:00 5 -search", profile);
            string updated = File.ReadAllText(task);
            Assert.Contains("<Date>2027-01-05T08:00:00</Date>", updated);
            Assert.Contains("<Day>5</Day>", updated);
            Assert.Contains("<Arguments>-search</Arguments>", updated);

            TestEnvironment.Run("ConfigScheduledTask.exe", "DELETE", profile);
            Assert.False(File.Exists(task));
        }

        [Fact]
        public void CreateWithoutItsArgumentsCreatesNoTask()
        {
            string installDir = NewInstallation();

            // With the day and the shim arguments missing, the configurator still exits with 0 but
            // writes no task file.
            int exitCode = TestEnvironment.Run("ConfigScheduledTask.exe", "CREATE 2026-12-20T10:30:00", Path.Combine(installDir, "allusers"));

            Assert.Equal(0, exitCode);
            Assert.False(File.Exists(task));
        }
    }

    public class CommandLauncherTests
    {
        [Fact]
        public void ExecuteRunsTheCommandInItsDirectoryAndReturnsItsExitCode()
        {
            string dir = TestEnvironment.NewInstallationDir();
            // The script writes its working directory to out.txt and exits with its first
            // argument, so the exit code and the file together show that /arguments and /directory
            // took effect.
            File.WriteAllText(dir + "run.sh", "#!/bin/sh\npwd > out.txt\nexit $1\n");
            // chmod makes the script executable, and WaitForExit makes sure that has happened
            // before the launcher runs it.
            Process.Start("chmod", "+x " + dir + "run.sh").WaitForExit();

            int exitCode = Tvsu.Service.Client.CommandLauncher.Main(new string[] { "/execute", "run.sh", "/arguments", "7", "/directory", dir, "/type", "COMMAND", "/timeout", "60000" });

            Assert.Equal(7, exitCode);
            // The directory is compared without its trailing slash, which pwd does not print.
            Assert.Equal(dir.TrimEnd('/'), File.ReadAllText(dir + "out.txt").Trim());
        }

        [Fact]
        public void MissingOrWrongArgumentsAreRefused()
        {
            string dir = TestEnvironment.NewInstallationDir();
            // No arguments give -1, while an incomplete option set or an unknown option gives
            // int.MinValue, so the two refusals can be told apart.
            Assert.Equal(-1, Tvsu.Service.Client.CommandLauncher.Main(new string[0]));
            Assert.Equal(int.MinValue, Tvsu.Service.Client.CommandLauncher.Main(new string[] { "/execute", "run.sh", "/arguments", "7", "/directory", dir }));
            Assert.Equal(int.MinValue, Tvsu.Service.Client.CommandLauncher.Main(new string[] { "/run" }));
        }

        [Fact]
        public void InstallAndUninstallTheServiceThroughInstallUtil()
        {
            string root = TestEnvironment.NewInstallationDir();
            // installUtil is copied under a version folder of a new root, and the InstallRoot
            // value below points the launcher at that root.
            Directory.CreateDirectory(root + "v4.0.30319");
            File.Copy(TestEnvironment.BinDir + "installUtil.exe", root + "v4.0.30319/installUtil.exe");
            File.WriteAllText(root + "SUService.exe", "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework"))
            {
                key.SetValue("InstallRoot", root);
            }
            // The current directory is process-wide, so it is set to the root holding
            // SUService.exe and restored in finally for the tests that follow.
            string currentDirectory = System.Environment.CurrentDirectory;
            System.Environment.CurrentDirectory = root;
            try
            {
                Assert.Equal(0, Tvsu.Service.Client.CommandLauncher.Main(new string[] { "/i" }));
                // An InstallState file beside the service executable marks a completed install,
                // and uninstall is expected to remove it.
                Assert.True(File.Exists(root + "SUService.InstallState"));
                Assert.Equal(0, Tvsu.Service.Client.CommandLauncher.Main(new string[] { "/u" }));
                Assert.False(File.Exists(root + "SUService.InstallState"));

                // Pointing InstallRoot at a folder without installUtil makes /i return -2.
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", true).SetValue("InstallRoot", root + "none/");
                Assert.Equal(-2, Tvsu.Service.Client.CommandLauncher.Main(new string[] { "/i" }));
            }
            finally
            {
                System.Environment.CurrentDirectory = currentDirectory;
            }
        }
    }
}
