/*
 * Starts the engine's singletons over a new installation, each time in a fresh run through
 * TestEnvironment.InNewRun. The tests then check what those runs leave in files and in the local
 * machine registry. They cover the SDK's start and shutdown, which registry level a setting is
 * read from and written to, an install task cancelled before it starts, and a logger whose level
 * and file name come from the registry. Where a test adds registry keys before its runs, it
 * deletes them in finally so later tests start without them.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Tvsu.Beans;
using Tvsu.Engine.Task;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsu.Util.Log;
using Xunit;

namespace Tvsu.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Preferences sits under the product key; Policies is a separate tree whose values, as
        /// SettingIsReadBackFromTheLevelThatHoldsIt shows, win over the preferences when read.
        /// </summary>
        const string Preferences = TestEnvironment.ProductKey + @"\Preferences\UCSettings";
        const string Policies = @"SOFTWARE\Policies\Evritra";

        [Fact]
        public void SdkStartsWithItsSettingsAndShutsDown()
        {
            string dir = TestEnvironment.NewEngineInstallation();

            // The assertions after the run read what it left behind: the session file in the
            // application data folder, a log file and the ActiveLanguage value.
            TestEnvironment.InNewRun(StartAndShutDown);

            Assert.True(File.Exists(EnvironmentManager.GetAppDataFolder() + @"session\updates.ser"));
            Assert.NotEmpty(Directory.GetFiles(dir + "logs"));
            using (RegistryKey runTime = Registry.LocalMachine.OpenSubKey(Preferences + @"\RunTime"))
            {
                Assert.Equal("EN", runTime.GetValue("ActiveLanguage"));
            }
        }

        static void StartAndShutDown()
        {
            SuSdk sdk = SuSdk.Instance;
            Assert.Equal("EN", Update.Language);
            sdk.ShutDownApplication();
        }

        [Fact]
        public void SettingIsReadBackFromTheLevelThatHoldsIt()
        {
            TestEnvironment.NewEngineInstallation();
            // The policy value is written before both runs, so each of them sees it.
            TestEnvironment.SetValue(Policies + @"\System Update\Preferences\UCSettings\Connection", "SelectionServer", "http://policy/");
            try
            {
                // The settings are written in one run and read in another, so they must have been
                // stored rather than kept in memory.
                TestEnvironment.InNewRun(WriteSettings);
                TestEnvironment.InNewRun(ReadSettings);

                using (RegistryKey connection = Registry.LocalMachine.OpenSubKey(Preferences + @"\Connection"))
                {
                    // The preference still holds the first run's value: the second run assigned
                    // another one, but a setting the policy holds is not written back.
                    Assert.Equal("http://mine/", connection.GetValue("SelectionServer"));
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Policies);
            }
        }

        static void WriteSettings()
        {
            EnvironmentManager.Instance.HTTPSPackageServerName = "http://packages/";
            EnvironmentManager.Instance.SelectionServer = "http://mine/";
            EnvironmentManager.Instance.AryStrLocalRepositories = new string[] { "/repo1", "/repo2" };
        }

        static void ReadSettings()
        {
            EnvironmentManager env = EnvironmentManager.Instance;
            Assert.Equal("http://packages/", env.HTTPSPackageServerName);
            // The repository list written as an array comes back as the same two strings in the
            // same order.
            Assert.Equal(new string[] { "/repo1", "/repo2" }, env.AryStrLocalRepositories);
            // the policy is read before the preference, and is not overwritten by a write
            Assert.Equal("http://policy/", env.SelectionServer);
            env.SelectionServer = "http://other/";
        }

        [Fact]
        public void TaskCancelledBeforeItsFirstProcessGivesNoUpdates()
        {
            TestEnvironment.NewEngineInstallation();

            TestEnvironment.InNewRun(CancelBeforeTheFirstProcess);
        }

        static void CancelBeforeTheFirstProcess()
        {
            // as SuSdk.CancelCurrentTask does when the user cancels as the installation starts
            InstallUpdatesTask task = new InstallUpdatesTask(null, true);
            // Cancel comes before StartExecution, so the task stops before its first process and
            // its Response stays empty.
            task.Cancel();
            task.StartExecution();

            Assert.Empty(task.Response);
        }

        [Fact]
        public void LoggerWritesAtTheLevelTheRegistryNames()
        {
            string dir = TestEnvironment.NewEngineInstallation();
            // With the level set to Warning, Info messages are dropped.
            TestEnvironment.SetValue(Preferences + @"\Log", "Level", "Warning");
            TestEnvironment.SetValue(Preferences + @"\Log", "FileName", "engine.txt");
            try
            {
                TestEnvironment.InNewRun(LogInfoAndWarning);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Preferences + @"\Log");
            }

            // The name given as engine.txt is written with a suffix before the extension, hence
            // the pattern; the first match is read.
            string log = File.ReadAllText(Directory.GetFiles(dir + "logs", "engine_*.txt")[0]);
            Assert.DoesNotContain("an information", log);
            // Each line carries the level and the calling class and method before the message.
            Assert.Contains("Warning EngineTests.LogInfoAndWarning: a warning", log);
        }

        static void LogInfoAndWarning()
        {
            TvsuLogger.Instance.Info("an information");
            TvsuLogger.Instance.Warning("a warning");
            // The logger is closed inside the run, before the file is read after it.
            TvsuLogger.Instance.Close();
        }
    }
}
