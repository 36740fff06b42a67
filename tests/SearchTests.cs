using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Sdk;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// SuSdk.GetApplicableUpdates on repositories of four packages: pkga applies (critical), pkgb is installed
    /// (its DetectInstall is true), pkgc does not apply (its Dependencies are false) and drivers\pkgd applies
    /// when its coreq pkga does.
    /// </summary>
    public class SearchTests : IClassFixture<UncServerFixture>
    {
        const string General = TestEnvironment.ProductKey + @"\Preferences\UserSettings\General";
        const string Connection = TestEnvironment.ProductKey + @"\Preferences\UCSettings\Connection";

        /// <summary>
        /// An installation that runs the inventory stand-in and finds the system's values in test.properties,
        /// with the given repositories
        /// </summary>
        public static string NewSearchInstallation(params string[] repositories)
        {
            string dir = TestEnvironment.NewEngineInstallation();
            File.Copy(TestEnvironment.BinDir + "TvsuCommandLauncher.exe", dir + "TvsuCommandLauncher.exe");
            Directory.CreateDirectory(dir + "egather");
            File.Copy(TestEnvironment.BinDir + "ia.exe", dir + "egather/ia.exe");
            // These values select the packages: the database lists them for Mtm 2373, Windows 7
            // and EN, and the support center's descriptor is named 2373_Win7_DESC.xml.
            File.WriteAllText(dir + "test.properties", "# the values of this system\nMTM=2373\nQOS=Windows 7\nQOSLang=EN\n");
            // A string[] is written as REG_MULTI_SZ. With no repositories given, the list is
            // empty.
            TestEnvironment.SetValue(General, "AryStrLocalRepositories", repositories);
            return dir;
        }

        public static string Package(string id, string severity, string detectInstall, string dependencies, string files)
        {
            // The name is the id in upper case, and pkgd's coreq refers to PKGA by this name.
            return "<Package id=\"" + id + "\" name=\"" + id.ToUpper() + "\" version=\"1.0\" descriptorVersion=\"230\" hide=\"false\">"
                + "<Title default=\"EN\"><Desc id=\"EN\">Title of " + id + "</Desc></Title><ReleaseDate>2026-11-30</ReleaseDate>"
                + "<Severity type=\"" + severity + "\" /><Reboot type=\"Default\" />"
                + "<DetectInstall>" + detectInstall + "</DetectInstall><Dependencies>" + dependencies + "</Dependencies>"
                + "<Install type=\"unattended\" returnType=\"RC\" rc=\"0\" default=\"EN\"><Cmdline id=\"EN\" userContext=\"false\">install.sh</Cmdline></Install>"
                + "<Files>" + files + "</Files></Package>";
        }

        public static string FileExists(string file)
        {
            return "<_FileExists><File>" + file + "</File></_FileExists>";
        }

        static string WriteRepository()
        {
            string repo = TestEnvironment.NewInstallationDir() + "repository";
            // This file exists next to the tests, so pkgb's DetectInstall is true. The missing
            // path is never written.
            string installed = TestEnvironment.BinDir + "Tvsu.Client.dll";
            string missing = repo + "/missing";
            Write(repo + "/pkga/pkga_2_.xml", Package("pkga", "Critical", FileExists(missing), "", ""));
            Write(repo + "/pkgb/pkgb_2_.xml", Package("pkgb", "Critical", FileExists(installed), "", ""));
            Write(repo + "/pkgc/pkgc_2_.xml", Package("pkgc", "Critical", FileExists(missing), FileExists(missing), ""));
            // pkgd sits one folder deeper, below drivers, and must still be found.
            Write(repo + "/drivers/pkgd/pkgd_2_.xml", Package("pkgd", "Recommended", FileExists(missing), "<_Coreq><Name>PKGA</Name></_Coreq>", ""));
            return repo;
        }

        static void Write(string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        static void SearchGivesTheApplicableUpdates()
        {
            SuSdk sdk = SuSdk.Instance;
            List<Exception> errors = new List<Exception>();
            // Reported errors go to the list, which must stay empty. The folder callback does
            // nothing here.
            Update[] updates = sdk.GetApplicableUpdates(delegate(string folder) { }, errors.Add);

            Assert.Empty(errors);
            // pkga comes before pkgd because it is pkgd's coreq.
            Assert.Equal(new string[] { "pkga", "pkgd" }, Array.ConvertAll(updates, u => u.Id));
            Assert.Equal(SeverityType.Critical, updates[0].Package.Severity.Type);
            Assert.Equal(SeverityType.Recommended, updates[1].Package.Severity.Type);
            Assert.Equal(2, sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST).Length);
            // Ends the SDK inside this run, before its domain is unloaded.
            sdk.ShutDownApplication();
        }

        [Fact]
        public void LocalRepositoryGivesTheApplicableUpdatesInTheOrderOfTheirCoreqs()
        {
            NewSearchInstallation(WriteRepository());

            TestEnvironment.InNewRun(SearchGivesTheApplicableUpdates);
        }

        [Fact]
        public void RepositoryIndexedByItsDatabaseGivesTheApplicableUpdatesOfThisSystem()
        {
            string repo = WriteRepository();
            // pkge applies by its own rules and lies in the folder. The result must still equal
            // the folder search, so the database, not the folders, picks the packages.
            Write(repo + "/pkge/pkge_2_.xml", Package("pkge", "Critical", FileExists(repo + "/missing"), "", ""));
            File.Copy(TestEnvironment.BinDir + "data/database.xsd", repo + "/database.xsd");
            string packages = "";
            foreach (string url in new string[] { @"\pkga\pkga_2_.xml", @"\pkgb\pkgb_2_.xml", @"\pkgc\pkgc_2_.xml", @"\drivers\pkgd\pkgd_2_.xml" })
            {
                // The url uses backslashes. It is turned to slashes first so that Path.GetFileName
                // splits it even where '\' is no separator.
                packages += "<Package url=\"" + url + "\" fileName=\"" + Path.GetFileName(url.Replace('\\', '/')) + "\"><Mtm>2373</Mtm><Os>Windows 7</Os><Lang>EN</Lang></Package>";
            }
            // pkge is for another machine type
            packages += @"<Package url=""\pkge\pkge_2_.xml"" fileName=""pkge_2_.xml""><Mtm>9999</Mtm><Os>Windows 7</Os><Lang>EN</Lang></Package>";
            File.WriteAllText(repo + "/database.xml", "<Database>" + packages + "</Database>");
            NewSearchInstallation(repo);

            TestEnvironment.InNewRun(SearchGivesTheApplicableUpdates);
        }

        [Fact]
        public void ShareThroughTheUncServerGivesTheApplicableUpdates()
        {
            // The same repository, reached as a path with backslashes below \\localhost.
            NewSearchInstallation(@"\\localhost" + WriteRepository().Replace('/', '\\'));

            TestEnvironment.InNewRun(SearchGivesTheApplicableUpdates);
        }

        /// <summary>
        /// Serves the repository as the support center: its files below packages/, and below selection/ the catalog of
        /// the descriptors and the file that points at it
        /// </summary>
        internal static void ServeSupportCenter(TestHttpServer server, string repo, params string[] descriptors)
        {
            foreach (string file in Directory.GetFiles(repo, "*", SearchOption.AllDirectories))
            {
                // Keys are paths relative to the repository: the repository path and its separator
                // are cut off.
                server.Files["packages/" + file.Substring(repo.Length + 1)] = File.ReadAllBytes(file);
            }
            string catalog = "";
            foreach (string descriptor in descriptors)
            {
                catalog += "<package><location>" + descriptor + "</location><category /><oslangs><oslang>EN</oslang></oslangs><checksum>"
                    + CrcGenerator.GetSHA256Hash(repo + "/" + descriptor.Replace("file://", "")) + "</checksum></package>";
            }
            // The count must equal the number of packages listed.
            File.WriteAllText(repo + "/catalog.xml", "<catalog count=\"" + descriptors.Length + "\">" + catalog + "</catalog>");
            server.Files["selection/catalog.xml"] = File.ReadAllBytes(repo + "/catalog.xml");
            // Hashed after catalog.xml is written, so the descriptor's checksum is that of the
            // catalog being served.
            server.Files["selection/2373_Win7_DESC.xml"] = System.Text.Encoding.UTF8.GetBytes(
                "<descriptor><location>catalog.xml</location><checksum>" + CrcGenerator.GetSHA256Hash(repo + "/catalog.xml") + "</checksum></descriptor>");
        }

        /// <summary>
        /// An installation that searches the support center at the url (the default repository, SUPPORTCENTER)
        /// </summary>
        public static void NewSupportCenterInstallation(string url)
        {
            NewSearchInstallation("SUPPORTCENTER");
            // The search contacts the support center. Both urls end in the prefixes that
            // ServeSupportCenter serves.
            TestEnvironment.SetValue(Connection, "ContactQuest", "YES");
            TestEnvironment.SetValue(Connection, "SelectionServer", url + "selection");
            TestEnvironment.SetValue(Connection, "HTTPSPackageServerName", url + "packages");
        }

        /// <summary>
        /// The support center serving the repository's packages
        /// </summary>
        internal static void ServeSupportCenterOfTheRepository(TestHttpServer server)
        {
            ServeSupportCenter(server, WriteRepository(), "pkga/pkga_2_.xml", "pkgb/pkgb_2_.xml", "pkgc/pkgc_2_.xml", "drivers/pkgd/pkgd_2_.xml");
            NewSupportCenterInstallation(server.Url);
        }

        [Fact]
        public void SupportCenterCatalogGivesTheApplicableUpdates()
        {
            using (TestHttpServer server = new TestHttpServer())
            {
                ServeSupportCenterOfTheRepository(server);

                TestEnvironment.InNewRun(SearchGivesTheApplicableUpdates);

                // The descriptor is fetched with an open Range from byte 0, which the server
                // answers with 200.
                Assert.Contains("GET packages/drivers/pkgd/pkgd_2_.xml bytes=0-", server.Requests);
            }
        }

        [Fact]
        public void SupportCenterFindsTheCatalogAndTheDescriptorsAtTheirFileLocations()
        {
            string repo = TestEnvironment.NewInstallationDir() + "repository";
            CommandLineTests.Write(repo + "/", "firmware", "Critical", "Default", "");
            using (TestHttpServer server = new TestHttpServer())
            {
                // file locations, below the package server and the selection server
                ServeSupportCenter(server, repo, "file://firmware/firmware_2_.xml");
                server.Files["selection/files/catalog.xml"] = server.Files["selection/catalog.xml"];
                server.Files["selection/2373_Win7_DESC.xml"] = System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(
                    server.Files["selection/2373_Win7_DESC.xml"]).Replace("<location>", "<location>file://files/"));
                NewSupportCenterInstallation(server.Url);

                TestEnvironment.InNewRun(SearchFindsTheFirmware);
            }
        }

        static void SearchFindsTheFirmware()
        {
            List<Exception> errors = new List<Exception>();
            // A null folder callback must be accepted.
            Update[] updates = SuSdk.Instance.GetApplicableUpdates(null, errors.Add);

            Assert.Empty(errors);
            Assert.Equal("firmware", Assert.Single(updates).Id);
            SuSdk.Instance.ShutDownApplication();
        }

        [Fact]
        public void RepositoryThatDoesNotExistIsReportedAndGivesNoUpdate()
        {
            // This directory is never created.
            NewSearchInstallation(TestEnvironment.NewInstallationDir() + "none");

            TestEnvironment.InNewRun(SearchMissingRepository);
        }

        static void SearchMissingRepository()
        {
            List<Exception> errors = new List<Exception>();
            Update[] updates = SuSdk.Instance.GetApplicableUpdates(delegate(string folder) { }, errors.Add);

            Assert.Empty(updates);
            // The missing repository gives exactly one ConnectionFailureException and no updates.
            Assert.IsType<ConnectionFailureException>(Assert.Single(errors));
            SuSdk.Instance.ShutDownApplication();
        }

        [Fact]
        public void ProgressOfTheSearchArrivesInTheGroupsOfItsProcesses()
        {
            NewSearchInstallation(WriteRepository());

            TestEnvironment.InNewRun(ReadProgressOfTheSearch);
        }

        static void ReadProgressOfTheSearch()
        {
            SuSdk sdk = SuSdk.Instance;
            List<string> groups = new List<string>();
            bool done = false;
            Thread reader = new Thread(delegate()
            {
                while (!done)
                {
                    if (sdk.IsTaskRunning())
                    {
                        string group = sdk.getCurrentTaskProgress().Event.GroupProcessName;
                        // Only changes of group are kept, so many polls of the same group add it
                        // once.
                        if (groups.Count == 0 || groups[groups.Count - 1] != group)
                        {
                            groups.Add(group);
                        }
                    }
                }
            });
            reader.Start();
            // the search waits at each folder and descriptor, for the reader to see it
            sdk.GetApplicableUpdates(delegate(string folder) { Thread.Sleep(50); }, null);
            done = true;
            reader.Join();

            // HelloGroup is not compared. List.Remove drops only its first entry, so the rest must
            // be exactly these three, in this order.
            groups.Remove("HelloGroup");
            Assert.Equal(new string[] { "HelpCenterGroup", "DownloaderGroup", "RecognizerGroup" }, groups);
            sdk.ShutDownApplication();
        }

        [Fact]
        public void CancelWhileTheInventoryRunsCancelsTheHelloProcess()
        {
            string dir = NewSearchInstallation();
            File.Delete(dir + "test.properties");

            TestEnvironment.InNewRun(CancelDuringTheInventory);
        }

        static void CancelDuringTheInventory()
        {
            SuSdk sdk = SuSdk.Instance;
            Thread canceller = new Thread(delegate()
            {
                // 8 of the 13 steps of the HelloProcess: the inventory runs
                while (!sdk.IsTaskRunning() || sdk.getCurrentTaskProgress().Event.Progress < 61)
                {
                    Thread.Sleep(10);
                }
                sdk.CancelCurrentTask();
            });
            canceller.Start();

            // The cancel must reach GetSystemProperties as a UserCancelException.
            Assert.Throws<UserCancelException>(() => sdk.GetSystemProperties());
            sdk.ShutDownApplication();
        }
    }
}
