/*
 * Runs xUnit tests against folders reached as \\localhost shares, with one UNCServer process
 * started by the class fixture and shared by every test in UncTests. Each test creates fresh
 * folders, connects a UNCAuthenticator to them, and then checks either its static connection flags
 * or the work of LocalRepositoryDatabaseManager and IndexRepositoryDownloader. The tests share
 * static state: the UNCAuthenticator flags and status table, the manager's Logger, and the
 * process-wide current directory, which one test changes and then restores.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Telrevex.FileDownloader;
using Telrevex.LocalRepositoryDatabase;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Log;
using Xunit;

namespace Tvsu.Tests
{
    /// <summary>
    /// The UNCServer stand-in, serving the Connector at tcp://localhost:20050/Connector.
    /// </summary>
    public class UncServerFixture : IDisposable
    {
        /// <summary>
        /// The server process, owned by the fixture from its constructor until Dispose.
        /// </summary>
        private readonly Process server;

        public UncServerFixture()
        {
            ProcessStartInfo info = new ProcessStartInfo(TestEnvironment.BinDir + "UNCServer.exe");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            // Blocks until the server writes its first line of output, so the constructor returns
            // only after the process has produced output; the line itself is discarded.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            server.Kill();
            // Waiting after Kill means the process has ended by the time disposal completes.
            server.WaitForExit();
        }
    }

    /// <summary>
    /// Through IClassFixture, xUnit creates one UncServerFixture before the first test in this
    /// class and disposes it after the last.
    /// </summary>
    public class UncTests : IClassFixture<UncServerFixture>
    {
        /// <summary>
        /// A repository folder, and its path as a share of this machine (\\localhost\tmp\...).
        /// </summary>
        private static string NewShare(out string folder)
        {
            folder = TestEnvironment.NewInstallationDir();
            // A folder such as /tmp/x/ loses its trailing slash and has its separators flipped,
            // giving \\localhost\tmp\x with no trailing backslash.
            return @"\\localhost" + folder.TrimEnd('/').Replace('/', '\\');
        }

        [Fact]
        public void UNCAuthenticatorConnectsThroughTheConnectorOfTheUNCServer()
        {
            string folder;
            string share = NewShare(out folder);
            UNCAuthenticator authenticator = new UNCAuthenticator("TVSUAPPLICATION", share, "user", "secret");
            authenticator.Logger = new NullLogger();

            authenticator.Connect();

            // Connect records its outcome in static members, so these checks read class-level
            // state rather than the instance.
            Assert.True(UNCAuthenticator.ConnectFromConnector);
            Assert.False(UNCAuthenticator.ConnectFromMapDrv);
            Assert.True(UNCAuthenticator.ConnectStatusTable.ContainsKey(share));
        }

        [Fact]
        public void UNCAuthenticatorFailsOnAShareNobodyReaches()
        {
            string folder;
            // The extra \missing segment points at a folder that was never created under the
            // share.
            string share = NewShare(out folder) + @"\missing";
            UNCAuthenticator authenticator = new UNCAuthenticator("TVSUAPPLICATION", share, "user", "secret");
            authenticator.Logger = new NullLogger();

            ConnectionFailureException e = Assert.Throws<ConnectionFailureException>(() => authenticator.Connect());

            Assert.Equal("Unable to access local repository", e.Message);
        }

        [Fact]
        public void GetDescriptorsReadsTheDatabaseThroughTheConnector()
        {
            // the current directory, the repository and the installation directory are three folders
            string work = TestEnvironment.NewInstallationDir();
            string folder;
            string share = NewShare(out folder);
            TestEnvironment.NewInstallationDir();
            // The repository folder gets the database file together with its schema, before the
            // share is connected.
            File.Copy(TestEnvironment.BinDir + "data/database.xml", folder + "database.xml");
            File.Copy(TestEnvironment.BinDir + "data/database.xsd", folder + "database.xsd");
            new UNCAuthenticator("TVSUAPPLICATION", share, "user", "secret") { Logger = new NullLogger() }.Connect();
            LocalRepositoryDatabaseManager.Logger = new NullLogger();
            string currentDirectory = System.Environment.CurrentDirectory;
            // File.Exists below resolves its relative name against this folder, so the test can
            // check that no database.xml was left in the working directory.
            System.Environment.CurrentDirectory = work;
            try
            {
                Assert.Equal(2, LocalRepositoryDatabaseManager.GetDescriptors(share, "2373", "Windows 7", "en", "").Length);
                Assert.False(File.Exists("database.xml"));
            }
            finally
            {
                // The current directory is process-wide, so it is restored even when an assertion
                // fails.
                System.Environment.CurrentDirectory = currentDirectory;
            }
        }

        [Fact]
        public void IndexRepositoryDownloaderCopiesThroughTheConnector()
        {
            string folder;
            string share = NewShare(out folder);
            Directory.CreateDirectory(folder + "pkg1");
            File.WriteAllText(folder + "pkg1/pkg1.exe", "installer");
            new UNCAuthenticator("TVSUAPPLICATION", share, "user", "secret") { Logger = new NullLogger() }.Connect();
            FileToDownloadBean bean = new FileToDownloadBean();
            // connected to the share, the files are named as this file system writes them (Path.GetDirectoryName)
            bean.ServerPath = folder + "pkg1/pkg1.exe";
            bean.LocalPath = TestEnvironment.NewInstallationDir() + "pkg1/pkg1.exe";
            IndexRepositoryDownloader downloader = new IndexRepositoryDownloader();
            downloader.Logger = new NullLogger();

            downloader.DownloadViaConnector(bean);

            // The downloader writes the copied content to TempLocalPath, not LocalPath.
            Assert.Equal("installer", File.ReadAllText(bean.TempLocalPath));
            Assert.NotEqual(DownloadStatus.Failed, bean.Status);
        }

        [Fact]
        public void IndexRepositoryDownloaderCopiesFromALocalRepositoryFolder()
        {
            // Resets the static flag that a successful Connect sets true, since static state
            // carries across tests in this class.
            UNCAuthenticator.ConnectFromConnector = false;
            string repository = TestEnvironment.NewInstallationDir();
            string local = TestEnvironment.NewInstallationDir();
            Directory.CreateDirectory(repository + "pkg1");
            File.WriteAllText(repository + "pkg1/a.exe", "a");
            File.WriteAllText(repository + "pkg1/b.exe", "b");
            File.WriteAllText(repository + "pkg1/c.exe", "changed");
            File.WriteAllText(local + "b.exe", "b");
            IndexRepositoryDownloader downloader = new IndexRepositoryDownloader(true);
            downloader.Logger = new NullLogger();
            downloader.Authenticator = new UNCAuthenticator("TVSUAPPLICATION", repository + "pkg1") { Logger = new NullLogger() };
            ArrayList beans = new ArrayList();
            foreach (string name in new string[] { "a.exe", "b.exe", "c.exe", "missing.exe" })
            {
                FileToDownloadBean bean = new FileToDownloadBean();
                bean.ServerPath = repository + "pkg1/" + name;
                bean.LocalPath = local + name;
                // a.exe and b.exe get a.exe's real CRC, because replacing "8" with "8" changes
                // nothing. c.exe and missing.exe get that CRC with every '8' turned into '9'.
                bean.CRC = CrcGenerator.GetCrc(repository + "pkg1/a.exe").Replace("8", name == "a.exe" || name == "b.exe" ? "8" : "9");
                beans.Add(bean);
            }
            ((FileToDownloadBean)beans[1]).CRC = CrcGenerator.GetCrc(local + "b.exe");
            downloader.FileToDownloadBeanList = beans;

            // StartDownLoader's steps: its disk check needs a Windows drive (Path.GetPathRoot(...).Remove(2,1))
            downloader.SortList();
            foreach (FileToDownloadBean bean in downloader.FileToDownloadBeanList)
            {
                // The same three calls run in order for each bean: CacheFiles, then Download, then
                // CacheAfterFiles.
                downloader.CacheFiles(bean);
                downloader.Download(bean);
                downloader.CacheAfterFiles(bean);
            }

            // After SortList, the bean for the file that does not exist in the repository comes
            // first.
            Assert.Equal("missing.exe", Path.GetFileName(((FileToDownloadBean)downloader.FileToDownloadBeanList[0]).ServerPath));
            Assert.Equal("a", File.ReadAllText(local + "a.exe"));
            Assert.Equal(DownloadStatus.AlreadyDownloaded, ((FileToDownloadBean)beans[1]).Status);
            // c.exe's content, "changed", does not match its expected CRC, so no local copy is
            // left behind.
            Assert.False(File.Exists(local + "c.exe"));
            Assert.Equal(DownloadStatus.Failed, ((FileToDownloadBean)beans[3]).Status);
        }
    }
}
