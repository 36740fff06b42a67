/*
 * Exercises the two downloaders against a local TestHttpServer. DirectFileDownloader is checked to
 * resume a file whose first transfer the server cuts, with a ranged request from the bytes it
 * already holds, and to start from byte 0 when the partial file is gone. HttpsFileDownloader gets
 * a list of FileToDownloadBean entries and is checked to set a DownloadStatus on each. The status
 * depends on whether the served file matches its checksum, whether the server has it, and whether
 * a matching local copy exists. Bean builds one such entry.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Util.Log;
using Xunit;

namespace Tvsu.Tests
{
    public class DownloaderTests
    {
        [Fact]
        public void DirectFileDownloaderResumesAnInterruptedDownload()
        {
            string dir = TestEnvironment.NewInstallationDir();
            // 40000 bytes in two halves of different letters, so a resumed file that joined the
            // wrong part would not equal content.
            byte[] content = Encoding.ASCII.GetBytes(new string('x', 20000) + new string('y', 20000));
            using (TestHttpServer server = new TestHttpServer())
            {
                server.Files["pack1.exe"] = content;
                // CutOnce makes the server drop the next transfer of this file part way; the
                // assertion after the first call shows it stops at 20000 bytes.
                server.CutOnce.Add("pack1.exe");
                FileToDownloadBean bean = new FileToDownloadBean();
                bean.ServerPath = server.Url + "pack1.exe";
                bean.LocalPath = dir + "pack1.exe";
                DirectFileDownloader downloader = new DirectFileDownloader();
                downloader.Logger = new NullLogger();
                downloader.connectionSettingsBean = new ConnectionSettingsBean();
                downloader.fileToDownloadBean = bean;

                downloader.StartDownload();
                Assert.Equal(20000, downloader.DownloadedBytes);
                // The same downloader is called again; it asks from byte 20000, seen as the second
                // request, and gets 206 Partial Content.
                downloader.StartDownload();

                Assert.Equal("GET pack1.exe bytes=20000-", server.Requests[1]);
                Assert.Equal(206, downloader.ResponseStatus);
                Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));

                // cut off again, and the part downloaded is gone: the file is downloaded from its start
                server.CutOnce.Add("pack1.exe");
                downloader = new DirectFileDownloader();
                downloader.Logger = new NullLogger();
                downloader.connectionSettingsBean = new ConnectionSettingsBean();
                downloader.fileToDownloadBean = bean;
                downloader.StartDownload();
                // Deleting the file between the two calls removes what the cut transfer left, so
                // the second call must fetch from byte 0 and still give the whole content.
                File.Delete(bean.LocalPath);
                downloader.StartDownload();

                Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
            }
        }

        [Fact]
        public void HttpsFileDownloaderSetsTheStatusOfEachFile()
        {
            string dir = TestEnvironment.NewInstallationDir();
            using (TestHttpServer server = new TestHttpServer())
            {
                server.Files["good.exe"] = Encoding.ASCII.GetBytes("the installer");
                server.Files["corrupt.exe"] = Encoding.ASCII.GetBytes("not what the CRC says");
                server.Files["nocrc.exe"] = Encoding.ASCII.GetBytes("the installer");
                File.WriteAllText(dir + "cached.xml", "<Package/>");
                File.WriteAllText(dir + "expected.exe", "the installer");
                ArrayList beans = new ArrayList();
                // The expected CRC of good.exe is computed from a local file with the same text as
                // the one served, so the check passes.
                beans.Add(Bean(server.Url + "good.exe", dir + "good.exe", CrcGenerator.GetCrc(dir + "expected.exe")));
                // The expected CRC of corrupt.exe is that of cached.xml, so the served bytes fail
                // the check; the file is then removed, as asserted below.
                beans.Add(Bean(server.Url + "corrupt.exe", dir + "corrupt.exe", CrcGenerator.GetCrc(dir + "cached.xml")));
                // missing.exe is not among the server's files, so this entry fails.
                beans.Add(Bean(server.Url + "missing.exe", dir + "missing.exe", null));
                // cached.xml already exists locally with the hash given here, so it is marked
                // AlreadyDownloaded and never requested.
                beans.Add(Bean(server.Url + "cached.xml", dir + "cached.xml", CrcGenerator.GetSHA256Hash(dir + "cached.xml")));
                ((FileToDownloadBean)beans[3]).Size = 10;
                // An empty CRC does not stop the download: this entry ends Downloaded.
                beans.Add(Bean(server.Url + "nocrc.exe", dir + "nocrc.exe", ""));
                HttpsFileDownloader downloader = new HttpsFileDownloader(beans);
                downloader.Logger = new NullLogger();
                downloader.ConnectionSettingsHandler = new Telrevex.ConnectionSettings.ConnectionSettings();
                downloader.CheckAvailableDiskSpace = false;
                // A wait of zero keeps the failing entries from slowing the test between tries.
                downloader.RetryWaitTime = 0;

                downloader.StartDownloadProcess();

                // The expected statuses follow the order of beans: good, corrupt, missing, cached,
                // nocrc.
                Assert.Equal(new DownloadStatus[] { DownloadStatus.Downloaded, DownloadStatus.Failed, DownloadStatus.Failed, DownloadStatus.AlreadyDownloaded, DownloadStatus.Downloaded },
                    new DownloadStatus[] { ((FileToDownloadBean)beans[0]).Status, ((FileToDownloadBean)beans[1]).Status, ((FileToDownloadBean)beans[2]).Status, ((FileToDownloadBean)beans[3]).Status, ((FileToDownloadBean)beans[4]).Status });
                Assert.Equal("the installer", File.ReadAllText(dir + "good.exe"));
                Assert.Equal("the installer", File.ReadAllText(dir + "nocrc.exe"));
                Assert.False(File.Exists(dir + "corrupt.exe"));
                Assert.DoesNotContain("GET cached.xml", server.Requests);
                // Progress reaches 100 even though two of the five entries failed.
                Assert.Equal(100, downloader.Progress);
            }
        }

        private static FileToDownloadBean Bean(string url, string localPath, string crc)
        {
            FileToDownloadBean bean = new FileToDownloadBean();
            bean.ServerPath = url;
            bean.LocalPath = localPath;
            bean.CRC = crc;
            return bean;
        }
    }
}
