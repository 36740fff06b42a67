/*
 * Drives SuSdk end to end over local repositories and a TestHttpServer. It covers search, install,
 * download only, readme and license, decline and restore, installs left for after a restart, pause
 * and cancel, and the proxy and domain rules of HTTPS downloads. Helpers write packages as
 * descriptors from SearchTests.Package with installer files whose CRC is computed from the written
 * file or deliberately wrong. Several tests split the work across runs through
 * TestEnvironment.InNewRun, so that a later run sees only what an earlier one stored in the
 * history. The runs end with ShutDownApplication, except the one that checks what survives without
 * it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Sdk;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// SuSdk.InstallUpdates and the rest of the surface the GUI and /CM call, on a repository of two
    /// applicable updates: inst1, and inst2, whose installer does not have the CRC its descriptor gives.
    /// Off Windows the installers' commands do not run: WindowsServiceInstaller needs the Windows service
    /// SUService, which Mono's ServiceController can not reach.
    /// </summary>
    public class InstallTests
    {
        /// <summary>
        /// The product's connection preferences, where HTTPSPackageDomains is set for the SOCKS
        /// test.
        /// </summary>
        const string Connection = TestEnvironment.ProductKey + @"\Preferences\UCSettings\Connection";
        /// <summary>
        /// The current user's internet settings, where that test sets the system proxy.
        /// </summary>
        const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        /// <summary>
        /// Builds an Installer element listing the single file setup.sh with the given crc,
        /// followed by extras, such as Readme and License elements.
        /// </summary>
        internal static string Files(string crc, string extras)
        {
            return "<Installer type=\"ALLFILES\"><File name=\"setup.sh\" crc=\"" + crc + "\" /></Installer>" + extras;
        }

        /// <summary>
        /// Writes the repository and returns it
        /// </summary>
        static string WriteRepository(string installerText)
        {
            // The installation directory path ends in a separator, as every concatenation below
            // relies on.
            string repo = TestEnvironment.NewInstallationDir() + "repository/";
            // Both packages are written with the same rule built from a path that is never
            // created.
            string missing = SearchTests.FileExists(repo + "missing");
            Directory.CreateDirectory(repo + "inst1");
            File.WriteAllText(repo + "inst1/setup.sh", installerText);
            File.WriteAllText(repo + "inst1/readme.txt", "how to use it");
            File.WriteAllText(repo + "inst1/license.txt", "the terms");
            // The CRC of inst1 is computed from the setup.sh just written, so its download passes
            // the check. Its readme and license are FILTERED with an EN default and name the two
            // text files beside it.
            File.WriteAllText(repo + "inst1/inst1_2_.xml", SearchTests.Package("inst1", "Critical", missing, "", Files(CrcGenerator.GetCrc(repo + "inst1/setup.sh"),
                "<Readme type=\"FILTERED\" default=\"EN\"><File id=\"EN\" name=\"readme.txt\" /></Readme><License type=\"FILTERED\" default=\"EN\"><File id=\"EN\" name=\"license.txt\" /></License>")));
            Directory.CreateDirectory(repo + "inst2");
            File.WriteAllText(repo + "inst2/setup.sh", installerText);
            // The CRC of inst2 is forty zeros, which the written installer does not match, so its
            // download fails the check and it ends DOWNLOAD_FAILED.
            File.WriteAllText(repo + "inst2/inst2_2_.xml", SearchTests.Package("inst2", "Recommended", missing, "", Files(new string('0', 40), "")));
            return repo;
        }

        static Update[] Search()
        {
            // The folder callback does nothing; the results are sorted by ById.
            return ById(SuSdk.Instance.GetApplicableUpdates(delegate(string folder) { }, null));
        }

        /// <summary>
        /// The updates in the order of their ids: inst1 first
        /// </summary>
        static Update[] ById(Update[] updates)
        {
            // The array is sorted in place and returned. For these lower-case ids the order is
            // alphabetical: inst1, inst2, or extract, manual, nocmd, none.
            Array.Sort(updates, (a, b) => string.Compare(a.Id, b.Id));
            return updates;
        }

        [Fact]
        public void InstallRecordsTheStatusOfEachUpdateInTheHistory()
        {
            SearchTests.NewSearchInstallation(WriteRepository("touch installed"));

            // The history is read in a second run, so the statuses must have been stored by the
            // first.
            TestEnvironment.InNewRun(Install);
            TestEnvironment.InNewRun(ReadHistory);
        }

        static void Install()
        {
            // The updates passed first are installed. DownloadOnly passes them second instead,
            // which only downloads them.
            Update[] results = ById(SuSdk.Instance.InstallUpdates(Search(), null, null));

            Assert.Equal(new string[] { "inst1", "inst2" }, Array.ConvertAll(results, u => u.Id));
            // The installer of inst2 failed its CRC check, so no setup.sh is left in its local
            // folder.
            Assert.False(File.Exists(results[1].LocalPath + "setup.sh"));
            SuSdk.Instance.ShutDownApplication();
        }

        static void ReadHistory()
        {
            SuSdk sdk = SuSdk.Instance;
            Update inst2 = Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.DOWNLOAD_FAILED));
            Assert.Equal("inst2", inst2.Id);
            // inst1 reached its installer, which ran (or, off Windows, could not run) its command
            Update inst1 = Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_FAILED));
            Assert.Equal("inst1", inst1.Id);
            // InstallDate is in ticks: inst1 must have been recorded no more than a minute before
            // inst2.
            Assert.True(inst1.InstallDate > inst2.InstallDate - TimeSpan.TicksPerMinute);
            // The descriptor stays in the update's local folder after the install.
            Assert.True(File.Exists(inst1.LocalPath + "inst1_2_.xml"));
            sdk.ShutDownApplication();
        }

        [Fact]
        public void UpdateWhoseFailureCodesCanNotBeReadFailsToInstall()
        {
            string repo = WriteRepository("touch installed");
            string descriptor = repo + "inst1/inst1_2_.xml";
            // The plain RC rule is swapped for RCFAILURE with a failure code that cannot be parsed
            // as a number; the install must end as INSTALL_FAILED rather than stop the run.
            File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace("returnType=\"RC\" rc=\"0\"", "returnType=\"RCFAILURE\" rcFailure=\"0x-1\""));
            SearchTests.NewSearchInstallation(repo);

            TestEnvironment.InNewRun(InstallWithFailureCodes);
        }

        static void InstallWithFailureCodes()
        {
            Update[] results = ById(SuSdk.Instance.InstallUpdates(Search(), null, null));

            Assert.Equal(UpdateStatus.INSTALL_FAILED, results[0].Status);
            SuSdk.Instance.ShutDownApplication();
        }

        [Fact]
        public void DownloadOnlyLeavesTheUpdatesDownloadedAndDeferred()
        {
            SearchTests.NewSearchInstallation(WriteRepository("touch installed"));

            TestEnvironment.InNewRun(DownloadOnly);
        }

        static void DownloadOnly()
        {
            SuSdk sdk = SuSdk.Instance;
            // No updates to install; the search results go in as the updates only to download.
            Update[] results = ById(sdk.InstallUpdates(null, Search(), null));

            // inst1 downloads and is deferred; inst2 fails its CRC and is not.
            Assert.Equal(new UpdateStatus[] { UpdateStatus.DEFERRED, UpdateStatus.DOWNLOAD_FAILED }, Array.ConvertAll(results, u => u.Status));
            Assert.Equal("inst1", Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED)).Id);
            // The deferred update's installer lies in its local folder with the text written to
            // the repository.
            Assert.Equal("touch installed", File.ReadAllText(results[0].LocalPath + "setup.sh"));
            sdk.ShutDownApplication();
        }

        [Fact]
        public void UpdateFromTheHttpPackageServerIsDownloadedOnFromWhereItWasLeft()
        {
            // A 40000-byte installer, so that the run below can leave its first 20000 bytes as an
            // interrupted download.
            string repo = WriteRepository(new string('#', 40000));
            using (TestHttpServer server = new TestHttpServer())
            {
                // The server publishes the repository with these two descriptors, and the new
                // installation uses the server's URL.
                SearchTests.ServeSupportCenter(server, repo.TrimEnd('/'), "inst1/inst1_2_.xml", "inst2/inst2_2_.xml");
                SearchTests.NewSupportCenterInstallation(server.Url);

                TestEnvironment.InNewRun(InstallAfterAnEarlierDownload);

                // The server's request log shows inst1's installer was asked for from byte 20000
                // on, that is, resumed.
                Assert.Contains("GET packages/inst1/setup.sh bytes=20000-", server.Requests);
            }
        }

        static void InstallAfterAnEarlierDownload()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] updates = Search();
            // what an earlier download that was cut off left: half of the file and its resume information
            string setup = updates[0].LocalPath + "setup.sh";
            // The update's local folder is made first, since the partial file and its record must
            // sit there before the install starts.
            Directory.CreateDirectory(updates[0].LocalPath);
            // The .$tmp file holds the bytes already downloaded.
            File.WriteAllText(setup + ".$tmp", new string('#', 20000));
            // The .$tmp.cfg record holds the count of bytes downloaded and the file's CRC,
            // separated by a semicolon, for example "20000;" followed by the CRC.
            File.WriteAllText(setup + ".$tmp.cfg", "20000;" + ((FileToDownloadBean)updates[0].GetInstallerFiles()[0]).CRC);

            Update[] results = ById(sdk.InstallUpdates(updates, null, null));

            // INSTALL_FAILED here means the download completed and the installer was reached; the
            // joined file is checked two lines below.
            Assert.Equal(UpdateStatus.INSTALL_FAILED, results[0].Status);
            Assert.Equal(UpdateStatus.DOWNLOAD_FAILED, results[1].Status);
            Assert.Equal(new string('#', 40000), File.ReadAllText(setup));
            sdk.ShutDownApplication();
        }

        /// <summary>
        /// Makes a certificate for localhost and trusts it (in a fresh XDG_CONFIG_HOME)
        /// </summary>
        static X509Certificate2 TrustedCertificate()
        {
            string dir = TestEnvironment.NewInstallationDir();
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            // makecert writes a self-signed certificate for CN=localhost with its key, plus a
            // PKCS#12 file protected by the password pw. WaitForExit ensures the files exist
            // before they are loaded.
            Process.Start("makecert", "-r -n CN=localhost -eku 1.3.6.1.5.5.7.3.1 -sv " + dir + "localhost.pvk -p12 " + dir + "localhost.p12 pw " + dir + "localhost.cer").WaitForExit();
            X509Certificate2 certificate = new X509Certificate2(dir + "localhost.p12", "pw");
            // The PEM text is the base64 of the certificate's raw data between BEGIN and END
            // lines. cert-sync reads it and adds it to the user store under the new
            // XDG_CONFIG_HOME.
            File.WriteAllText(dir + "localhost.pem", "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificate.RawData) + "\n-----END CERTIFICATE-----\n");
            Process.Start("cert-sync", "--quiet --user " + dir + "localhost.pem").WaitForExit();
            return certificate;
        }

        [Fact]
        public void UpdatesAreDownloadedThroughTheSocksProxyOfTheSystemFromServersOfThePackageDomainsOnly()
        {
            string repo = TestEnvironment.NewInstallationDir() + "repository";
            // Two packages, crit and rec, written by CommandLineTests.Write with the Default
            // restart setting.
            CommandLineTests.Write(repo + "/", "crit", "Critical", "Default", "");
            CommandLineTests.Write(repo + "/", "rec", "Recommended", "Default", "");
            using (TestHttpServer server = new TestHttpServer())
            using (TestRelay front = new TestRelay(TrustedCertificate(), new Uri(server.Url).Port))
            using (TestRelay socks = new TestRelay())
            {
                SearchTests.ServeSupportCenter(server, repo, "crit/crit_2_.xml", "rec/rec_2_.xml");
                string url = "https://localhost:" + front.Port + "/";
                try
                {
                    using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(InternetSettings))
                    {
                        // ProxyEnable 1 and a ProxyServer of the form socks=host:port make the
                        // user's system proxy a SOCKS proxy at the local relay.
                        settings.SetValue("ProxyEnable", 1);
                        settings.SetValue("ProxyServer", "socks=127.0.0.1:" + socks.Port);
                    }
                    // the certificate is not of the domains of the packages: the catalog is refused
                    SearchTests.NewSupportCenterInstallation(url);
                    // The only package domain listed is one the localhost certificate does not
                    // belong to.
                    TestEnvironment.SetValue(Connection, "HTTPSPackageDomains", new string[] { "download.evritra.com" });
                    TestEnvironment.InNewRun(SearchFindsNothing);
                    // Even though the catalog was refused, the connection to the front relay went
                    // through the SOCKS proxy.
                    Assert.Contains("localhost:" + front.Port, socks.Connections);

                    SearchTests.NewSupportCenterInstallation(url);
                    // With localhost among the domains, the certificate is accepted and both
                    // updates download.
                    TestEnvironment.SetValue(Connection, "HTTPSPackageDomains", new string[] { "evritra.com", "localhost" });
                    // The list is cleared before each run, so each assertion sees only that run's
                    // connections.
                    socks.Connections.Clear();
                    TestEnvironment.InNewRun(DownloadDefersTheUpdatesWithTheirFiles);
                    Assert.Contains("localhost:" + front.Port, socks.Connections);
                }
                finally
                {
                    // Removing the settings key turns the system proxy off for the last run.
                    Registry.CurrentUser.DeleteSubKey(InternetSettings);
                }
                // without the SOCKS proxy, direct
                SearchTests.NewSupportCenterInstallation(url);
                socks.Connections.Clear();
                TestEnvironment.InNewRun(DownloadDefersTheUpdatesWithTheirFiles);
                // Without the system proxy, no connection reaches the SOCKS relay.
                Assert.Empty(socks.Connections);
            }
        }

        static void SearchFindsNothing()
        {
            Assert.Empty(SuSdk.Instance.GetApplicableUpdates(null, null));
            SuSdk.Instance.ShutDownApplication();
        }

        static void DownloadDefersTheUpdatesWithTheirFiles()
        {
            SuSdk sdk = SuSdk.Instance;
            // The search and the download-only install happen in the same run.
            Update[] results = ById(sdk.InstallUpdates(null, sdk.GetApplicableUpdates(null, null), null));

            Assert.Equal(new string[] { "crit", "rec" }, Array.ConvertAll(results, u => u.Id));
            foreach (Update update in results)
            {
                Assert.Equal(UpdateStatus.DEFERRED, update.Status);
                Assert.Equal("touch installed", File.ReadAllText(update.LocalPath + "setup.sh"));
            }
            sdk.ShutDownApplication();
        }

        [Fact]
        public void ReadmeAndLicenseAreFetchedFromTheRepository()
        {
            SearchTests.NewSearchInstallation(WriteRepository("touch installed"));

            TestEnvironment.InNewRun(FetchReadmeAndLicense);
        }

        static void FetchReadmeAndLicense()
        {
            SuSdk sdk = SuSdk.Instance;
            Update inst1 = Search()[0];

            // GetReadme and GetLicense return paths to copies of the repository's text files.
            Assert.Equal("how to use it", File.ReadAllText(sdk.GetReadme(inst1)));
            Assert.Equal("the terms", File.ReadAllText(sdk.GetLicense(inst1)));
            sdk.ShutDownApplication();
        }

        [Fact]
        public void DeclinedUpdateIsRestoredToThePickList()
        {
            SearchTests.NewSearchInstallation(WriteRepository("touch installed"));

            TestEnvironment.InNewRun(DeclineAndRestore);
        }

        static void DeclineAndRestore()
        {
            SuSdk sdk = SuSdk.Instance;
            Update inst1 = Search()[0];

            // The decline is stored as the DECLINED status, which is read back at once.
            sdk.DeclineUpdate(inst1);
            Update declined = Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.DECLINED));
            Assert.Equal("inst1", declined.Id);

            sdk.RestoreDeclinedUpdates(new Update[] { declined });
            Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.DECLINED));
            // Two: inst1, restored, and inst2, which was never declined.
            Assert.Equal(2, sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST).Length);
            sdk.ShutDownApplication();
        }

        [Fact]
        public void UpdatesLeftForAfterTheRebootAreInstalledByInstallDeferredUpdates()
        {
            SearchTests.NewSearchInstallation(WriteRepository("touch installed"));

            TestEnvironment.InNewRun(LeaveForAfterTheReboot);
            TestEnvironment.InNewRun(ContinueAfterTheReboot);
        }

        static void LeaveForAfterTheReboot()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] updates = Search();
            // The download-only call leaves inst1 deferred with its files, before its status is
            // changed directly in the database.
            sdk.InstallUpdates(null, updates, null);
            // as PackageInstallerProcess does before a package that restarts the system
            DataBase.Instance.ChangeStatus(updates[0], UpdateStatus.INSTALL_AFTER_REBOOT);
            sdk.ShutDownApplication();
        }

        static void ContinueAfterTheReboot()
        {
            SuSdk sdk = SuSdk.Instance;
            // InstallDeferredUpdates gets only the updates stored as INSTALL_AFTER_REBOOT, and
            // none keeps that status afterwards.
            Update[] results = sdk.InstallDeferredUpdates(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT));

            Assert.Equal("inst1", Assert.Single(results).Id);
            Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT));
            // installed (or, off Windows, failed at its command)
            Assert.Equal("inst1", Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_FAILED)).Id);
            sdk.ShutDownApplication();
        }

        /// <summary>
        /// The install of SearchTests.Package: the command line install.sh
        /// </summary>
        const string CommandInstall = "<Install type=\"unattended\" returnType=\"RC\" rc=\"0\" default=\"EN\"><Cmdline id=\"EN\" userContext=\"false\">install.sh</Cmdline></Install>";

        /// <summary>
        /// Writes into the repository the package id, whose installer file is file, with the install given in place of
        /// CommandInstall
        /// </summary>
        static void WritePackage(string repo, string id, string file, string install)
        {
            Directory.CreateDirectory(repo + id);
            File.WriteAllText(repo + id + "/" + file, "touch installed");
            // setup.sh in the Installer element is renamed to the given file, and CommandInstall
            // is replaced by install. With an empty install the descriptor gives no installation
            // at all.
            File.WriteAllText(repo + id + "/" + id + "_2_.xml", SearchTests.Package(id, "Critical", SearchTests.FileExists(repo + "missing"), "",
                Files(CrcGenerator.GetCrc(repo + id + "/" + file), "").Replace("setup.sh", file)).Replace(CommandInstall, install));
        }

        [Fact]
        public void InstallersFindTheirProgramsAndRecordWhatTheyCouldNotStartAsFailed()
        {
            string repo = TestEnvironment.NewInstallationDir() + "repository/";
            // programs named without their extension: the extraction's, and a manual install's
            WritePackage(repo, "extract", "extract.exe", "<ExtractCommand>extract -d</ExtractCommand>" + CommandInstall);
            WritePackage(repo, "manual", "setup.exe", "<ManualInstall type=\"EXEecutable\" default=\"EN\"><Cmdline id=\"EN\">setup /s</Cmdline></ManualInstall>");
            // descriptors that give no command: no installation at all, and an install without its command line
            WritePackage(repo, "none", "setup.sh", "");
            // The Install element is kept but its Cmdline is removed.
            WritePackage(repo, "nocmd", "setup.sh", CommandInstall.Replace("<Cmdline id=\"EN\" userContext=\"false\">install.sh</Cmdline>", ""));
            string dir = SearchTests.NewSearchInstallation(repo);

            TestEnvironment.InNewRun(InstallEachKind);

            string log = "";
            // Every log file of the installation is read and joined, since which one holds the
            // line is not fixed.
            foreach (string file in Directory.GetFiles(dir + "logs"))
            {
                log += File.ReadAllText(file);
            }
            // the extraction was handed to the service (which off Windows can not run it)
            Assert.Contains("Command: extract", log);
        }

        static void InstallEachKind()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] results = ById(sdk.InstallUpdates(Search(), null, null));

            // The ids come back sorted, so results[1] is manual, results[2] nocmd and results[3]
            // none.
            Assert.Equal(new string[] { "extract", "manual", "nocmd", "none" }, Array.ConvertAll(results, u => u.Id));
            // a manual install is handed to the service, whose exit code it does not check
            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, results[1].Status);
            // nocmd and none give no command line to run, and both are recorded as failed.
            Assert.Equal(UpdateStatus.INSTALL_FAILED, results[2].Status);
            Assert.Equal(UpdateStatus.INSTALL_FAILED, results[3].Status);
            sdk.ShutDownApplication();
        }

        [Fact]
        public void UpdatesThatAreEachOthersCoreqsDoNotStopTheSearch()
        {
            string repo = TestEnvironment.NewInstallationDir() + "repository/";
            // co1 and co2 need each other; co1 needs base too
            foreach (string[] package in new string[][] { new string[] { "base", "" },
                new string[] { "co1", "<And><_Coreq><Name>BASE</Name></_Coreq><_Coreq><Name>CO2</Name></_Coreq></And>" },
                new string[] { "co2", "<_Coreq><Name>CO1</Name></_Coreq>" } })
            {
                WritePackage(repo, package[0], "setup.sh", CommandInstall);
                string descriptor = repo + package[0] + "/" + package[0] + "_2_.xml";
                // Each descriptor's empty Dependencies element is replaced by that package's coreq
                // rules; base keeps none.
                File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace("<Dependencies></Dependencies>", "<Dependencies>" + package[1] + "</Dependencies>"));
            }
            SearchTests.NewSearchInstallation(repo);

            TestEnvironment.InNewRun(SearchCoreqsOfEachOther);
        }

        static void SearchCoreqsOfEachOther()
        {
            // the rules take a coreq as met when it applies already, which neither of two that need each other does first
            Assert.Equal(new string[] { "base" }, Array.ConvertAll(Search(), u => u.Id));
            SuSdk.Instance.ShutDownApplication();
        }

        [Fact]
        public void DownloadedUpdateIsKeptDeferredWithItsLicenseSettingForTheNextRun()
        {
            string repo = WriteRepository("touch installed");
            File.Copy(TestEnvironment.BinDir + "data/database.xsd", repo + "database.xsd");
            // A database.xml beside the repository lists both packages, giving inst1 a
            // displayLicense of NotDisplay.
            File.WriteAllText(repo + "database.xml", "<Database>"
                + @"<Package url=""\inst1\inst1_2_.xml"" fileName=""inst1_2_.xml"" displayLicense=""NotDisplay""><Mtm>2373</Mtm><Os>Windows 7</Os><Lang>EN</Lang></Package>"
                + @"<Package url=""\inst2\inst2_2_.xml"" fileName=""inst2_2_.xml""><Mtm>2373</Mtm><Os>Windows 7</Os><Lang>EN</Lang></Package></Database>");
            SearchTests.NewSearchInstallation(repo);

            TestEnvironment.InNewRun(DownloadAndEndWithoutShutDown);
            // The second run reads inst1 as deferred with no license to show, so that setting was
            // stored even though the first run never called ShutDownApplication.
            TestEnvironment.InNewRun(ReadDeferred);
        }

        static void DownloadAndEndWithoutShutDown()
        {
            Update[] results = ById(SuSdk.Instance.InstallUpdates(null, Search(), null));

            Assert.Equal(UpdateStatus.DEFERRED, results[0].Status);
            // the run ends as /CM DOWNLOAD's does when the tray's Exit ends the process: without ShutDownApplication
        }

        static void ReadDeferred()
        {
            SuSdk sdk = SuSdk.Instance;
            Update inst1 = Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED));
            Assert.Equal("inst1", inst1.Id);
            Assert.False(inst1.LicenseAvailable);
            sdk.ShutDownApplication();
        }

        [Fact]
        public void OnlyTheUpdatesAfterAForcedRestartAreLeftForAfterIt()
        {
            string repo = TestEnvironment.NewInstallationDir() + "repository/";
            foreach (string id in new string[] { "hid1", "hid2", "reboot", "vis" })
            {
                // Only reboot is marked RebootForced; the others use Default.
                CommandLineTests.Write(repo, id, "Critical", id == "reboot" ? "RebootForced" : "Default", "");
                string descriptor = repo + id + "/" + id + "_2_.xml";
                string text = File.ReadAllText(descriptor);
                // two hidden updates first; the restart counts as installed (off Windows, what does not run returns int.MinValue)
                text = id.StartsWith("hid") ? text.Replace("hide=\"false\"", "hide=\"true\"") : text;
                // With RCFAILURE and failure code 1, any other return code counts as success;
                // int.MinValue is not 1, so the reboot package counts as installed.
                text = id == "reboot" ? text.Replace("returnType=\"RC\" rc=\"0\"", "returnType=\"RCFAILURE\" rcFailure=\"0x1\"") : text;
                File.WriteAllText(descriptor, text);
            }
            SearchTests.NewSearchInstallation(repo);

            try
            {
                TestEnvironment.InNewRun(InstallUpToTheRestart);
            }
            finally
            {
                // In finally, any ContinueAfterReboot value under the machine's Run key is
                // removed; passing false means no exception when it is absent.
                using (RegistryKey run = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    run.DeleteValue("ContinueAfterReboot", false);
                }
            }
        }

        static void InstallUpToTheRestart()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] results = ById(sdk.InstallUpdates(Search(), null, null));

            Assert.Equal(new string[] { "hid1", "hid2", "reboot", "vis" }, Array.ConvertAll(results, u => u.Id));
            // reboot is installed. Only vis, which comes after it, is left for after the restart,
            // while hid1 and hid2 before it are not.
            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, results[2].Status);
            Assert.Equal(new string[] { "vis" }, Array.ConvertAll(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT), u => u.Id));
            sdk.ShutDownApplication();
        }

        [Fact]
        public void PausedDownloadIsCancelledAndNothingIsInstalled()
        {
            // A 200000-byte installer, so that the download is still running when the first
            // progress callback arrives.
            SearchTests.NewSearchInstallation(WriteRepository(new string('#', 200000)));

            TestEnvironment.InNewRun(PauseAndCancel);
        }

        static void PauseAndCancel()
        {
            SuSdk sdk = SuSdk.Instance;
            Update[] updates = Search();
            bool paused = false;
            Update[] results = sdk.InstallUpdates(updates, null, delegate(long bytes)
            {
                // Only the first callback acts. It pauses the task and starts a thread that
                // cancels it 200 ms later, so the cancel arrives while the task is paused.
                if (!paused)
                {
                    paused = sdk.PauseCurrentTask(true);
                    new Thread(delegate() { Thread.Sleep(200); sdk.CancelCurrentTask(); }).Start();
                }
            });

            Assert.True(paused);
            // After the cancel nothing is installed; both updates are back on the pick list and
            // none is recorded as failed.
            Assert.Empty(results);
            Assert.Equal(2, sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST).Length);
            Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_FAILED));
            sdk.ShutDownApplication();
        }
    }
}
