using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Telrevex.Util;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsukernel;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// Tvsukernel /CM (CommandLineParameters) and /CONTINUEINSTALL (ContinueAfterReboot), started from their entry
    /// methods (Tvsukernel.Startup holds WPF types), on a repository of five applicable updates: crit, lic (with a
    /// license) and boot (the system must restart after it: RebootRequired), which are critical, rec (recommended)
    /// and opt (optional). The tray of LIST and DOWNLOAD, shown when there are updates, fails here for want of a display,
    /// and the run ends there. Off Windows the installers' commands do not run (see InstallTests).
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// User settings under the product key; the tests read and write their values through this
        /// path.
        /// </summary>
        const string General = TestEnvironment.ProductKey + @"\Preferences\UserSettings\General";
        /// <summary>
        /// Key whose ContinueAfterReboot value holds the command line that continues the install
        /// after a restart.
        /// </summary>
        const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// An installation without repositories, with the repository in its folder repository/
        /// </summary>
        static string NewInstallation()
        {
            // The path is used with names appended directly, so it must end with a separator.
            string dir = SearchTests.NewSearchInstallation();
            Write(dir + "repository/", "crit", "Critical", "Default", "");
            Write(dir + "repository/", "lic", "Critical", "Default", "<License type=\"ALLFILES\"><File name=\"setup.sh\" /></License>");
            Write(dir + "repository/", "boot", "Critical", "RebootRequired", "");
            Write(dir + "repository/", "rec", "Recommended", "Default", "");
            Write(dir + "repository/", "opt", "Optional", "Default", "");
            // Called last, after the repository is written, so no run waits on a license notice or
            // on the tray.
            AskNothing();
            return dir;
        }

        static void AskNothing()
        {
            // the user asked not to see the license notice again
            TestEnvironment.SetValue(General, "DisplayLicenseNotice", "NO");
            // the tray fails at once, rather than wait for a click
            System.Environment.SetEnvironmentVariable("DISPLAY", null);
        }

        /// <summary>
        /// Writes one update as repo/id/setup.sh and repo/id/id_2_.xml. Every quoted "Default" in
        /// the descriptor becomes reboot, so passing "Default" leaves the reboot type unchanged.
        /// </summary>
        internal static void Write(string repo, string id, string severity, string reboot, string license)
        {
            Directory.CreateDirectory(repo + id);
            // The descriptor's CRC is computed from this file once it is written, so this content
            // and that CRC must change together.
            File.WriteAllText(repo + id + "/setup.sh", "touch installed");
            File.WriteAllText(repo + id + "/" + id + "_2_.xml", SearchTests.Package(id, severity, SearchTests.FileExists(repo + "missing"), "",
                InstallTests.Files(CrcGenerator.GetCrc(repo + id + "/setup.sh"), license)).Replace("\"Default\"", "\"" + reboot + "\""));
        }

        /// <summary>
        /// The arguments of /CM, with the repository of the installation
        /// </summary>
        static string[] Args(params string[] args)
        {
            // InstallDirectory is read when this is called, so call it inside the run whose
            // installation it names.
            return new string[] { "-repository", EnvironmentManager.InstallDirectory + "repository" }.Concat(args).ToArray();
        }

        /// <summary>
        /// The ids of the updates of the history that have the status, in order
        /// </summary>
        static string[] Ids(UpdateStatus status)
        {
            // The history gives no order the tests rely on, and Assert.Equal compares arrays
            // element by element, so the ids are sorted.
            string[] ids = Array.ConvertAll(SuSdk.Instance.GetUpdatesByStatus(status), u => u.Id);
            Array.Sort(ids);
            return ids;
        }

        [Fact]
        public void ListOffersTheUpdatesOfTheSeverityAskedWithTheirLicensesAndRestarts()
        {
            NewInstallation();

            TestEnvironment.InNewRun(List);
        }

        /// <summary>
        /// The ids of the updates that /CM offers (those that pass the filters of the command line), sorted
        /// </summary>
        static List<string> Offered(string[] args)
        {
            List<string> offered = new List<string>();
            CommandLineParameters cm = new CommandLineParameters();
            // The filter accepts every update and records each one it is passed. An update passed
            // twice would appear twice in the list.
            cm.SetFilterMethods(delegate(Update u) { offered.Add(u.Id); return true; });

            cm.StartCommandLineParameters(args);

            offered.Sort();
            return offered;
        }

        static void List()
        {
            // With -search C only the three critical updates are offered; rec and opt are filtered
            // out.
            Assert.Equal(new string[] { "boot", "crit", "lic" }, Offered(Args("-search", "C", "-action", "LIST")));
        }

        [Fact]
        public void ListWithoutRepositoryOffersTheApplicableUpdatesOfTheSupportCenter()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                SearchTests.ServeSupportCenterOfTheRepository(server);
                // AryStrLocalRepositories unset: SUPPORTCENTER
                using (RegistryKey general = Registry.LocalMachine.OpenSubKey(General, true))
                {
                    // DeleteValue throws when the value is absent, so the setup above must have
                    // written it.
                    general.DeleteValue("AryStrLocalRepositories");
                }
                AskNothing();

                TestEnvironment.InNewRun(ListSupportCenter);
            }
        }

        static void ListSupportCenter()
        {
            // No -repository is given here, so the updates come from the support center served
            // above.
            Assert.Equal(new string[] { "pkga", "pkgd" }, Offered(new string[] { "-search", "A", "-action", "LIST" }));
        }

        [Fact]
        public void DownloadDefersTheUpdatesOfTheSeverityAskedThatHaveNoLicense()
        {
            NewInstallation();

            TestEnvironment.InNewRun(Download);
            // A separate run reads the history, so the deferral must have been stored rather than
            // held in memory.
            TestEnvironment.InNewRun(ReadDownloaded);
        }

        static void Download()
        {
            new CommandLineParameters().StartCommandLineParameters(Args("-search", "R", "-action", "DOWNLOAD"));
        }

        static void ReadDownloaded()
        {
            // lic is left out because it has a license; opt is left out by -search R.
            Assert.Equal(new string[] { "boot", "crit", "rec" }, Ids(UpdateStatus.DEFERRED));
            SuSdk.Instance.ShutDownApplication();
        }

        [Fact]
        public void InstallWithoutIconInstallsTheCriticalUpdatesOfTheRebootTypesIncluded()
        {
            NewInstallation();

            TestEnvironment.InNewRun(Install);
            TestEnvironment.InNewRun(ReadInstalled);
        }

        static void Install()
        {
            new CommandLineParameters().StartCommandLineParameters(Args("-search", "C", "-action", "INSTALL", "-noicon", "-includerebootpackages", "3"));
        }

        static void ReadInstalled()
        {
            // they reached their installers, which could not run their command
            Assert.Equal(new string[] { "boot", "crit" }, Ids(UpdateStatus.INSTALL_FAILED));
            SuSdk.Instance.ShutDownApplication();
        }

        [Fact]
        public void ContinueInstallInstallsTheUpdatesLeftForAfterTheRebootAndLeavesNoRunEntry()
        {
            string dir = NewInstallation();
            // The SDK search in the first run takes no -repository, so the settings must list the
            // test repository.
            TestEnvironment.SetValue(General, "AryStrLocalRepositories", new string[] { dir + "repository" });
            TestEnvironment.InNewRun(LeaveBootForAfterTheReboot);
            // Written as the earlier run would write it; ContinueAfterReboot is expected to remove
            // it.
            TestEnvironment.SetValue(Run, "ContinueAfterReboot", dir + "Tvsu.exe CONTINUEINSTALL");

            TestEnvironment.InNewRun(ContinueAfterTheReboot);
            TestEnvironment.InNewRun(ReadContinued);

            using (RegistryKey run = Registry.LocalMachine.OpenSubKey(Run))
            {
                // GetValue returns null when the value is absent.
                Assert.Null(run.GetValue("ContinueAfterReboot"));
            }
        }

        static void LeaveBootForAfterTheReboot()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] boot = Array.FindAll(sdk.GetApplicableUpdates(null, null), u => u.Id == "boot");
            // Download only, which leaves boot deferred before its status is changed.
            sdk.InstallUpdates(null, boot, null);
            // as PackageInstallerProcess does before a package that restarts the system
            DataBase.Instance.ChangeStatus(boot[0], UpdateStatus.INSTALL_AFTER_REBOOT);
            sdk.ShutDownApplication();
        }

        static void ContinueAfterTheReboot()
        {
            new ContinueAfterReboot().StartAfterReboot(new string[0]);
        }

        static void ReadContinued()
        {
            // boot reached its installer, which could not run its command: no restart
            Assert.Equal(new string[] { "boot" }, Ids(UpdateStatus.INSTALL_FAILED));
            Assert.Empty(Ids(UpdateStatus.INSTALL_AFTER_REBOOT));
            SuSdk.Instance.ShutDownApplication();
        }
    }
}
