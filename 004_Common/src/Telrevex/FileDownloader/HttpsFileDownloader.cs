/*
 * Downloads a list of file beans one at a time over HTTP(S), using IFileDownloader objects built
 * for each URL from the connection settings, and reports byte-level progress that another thread
 * can poll. StartDownloadProcess merges entries that share a CRC, fills in missing sizes with HEAD
 * requests and checks disk space. For each file it then skips a matching local copy, runs a GET
 * with retries and re-checks the CRC, and at the end copies each kept file to its duplicates'
 * paths. The finished flag is shared with Cancel and Progress, and Logger and
 * ConnectionSettingsHandler must be set before a run.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;
using System.IO;
using Telrevex.Util.Log;
using Telrevex.Util;
using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{

	/// <summary>
	/// Summary description for HttpsFileDownloader.
	/// </summary>
	public class HttpsFileDownloader 
	{
		/// <summary>
		/// Milliseconds per second; retryWaitTime holds seconds and is multiplied by this before
		/// Thread.Sleep.
		/// </summary>
		private const int SECOND = 1000;
		private const string GET_METHOD = "GET";
		private const string USER_AGENT = "User-Agent";

		private ILogger logger = null;
		private IList fileToDownloadBeanList = null;
		private IConnectionSettings connectionSettings = null;
		private string[] certificates = null;
		/// <summary>
		/// Handed to every GET downloader as its BlockSize; the BlockSize setter changes it.
		/// </summary>
		private int blockSize = 4096;
		/// <summary>
		/// Number of extra attempts for statuses other than success or Forbidden/NotFound/Gone;
		/// with the default of 2 a file gets at most three GET attempts.
		/// </summary>
		private int retryLimit = 2;
		private int retryWaitTime = 5;
		/// <summary>
		/// Sum of file sizes built by SetTotalBytes; it is only ever added to, never cleared.
		/// </summary>
		private long totalBytes = 0;
		/// <summary>
		/// Bytes of files that are done, skipped or failed; the bytes of the transfer in progress
		/// are added only when DownloadedBytes or Progress is read.
		/// </summary>
		private long downloadedBytes = 0;
		private bool checkAvailableDiskSpace = true;
		private string userAgent = null;

		/// <summary>
		/// Stop flag shared with Cancel, IsCancelled and Progress; it is checked between steps, so
		/// a cancel takes effect at the next check, and it is also set when a run completes.
		/// </summary>
		private bool finished = false;
		/// <summary>
		/// Set while a GET runs so Cancel can abort it and progress can include its partial bytes;
		/// null between files.
		/// </summary>
		private IFileDownloader currentDownloader = null;
		private downloadingDelegate downDelegate = null;
		public HttpsFileDownloader(IList fileBeans)
		{
            fileToDownloadBeanList = fileBeans;
		}

		public HttpsFileDownloader()
		{
		}

		/// <summary>
		/// Keeps, in the original order, the first bean for each non-empty CRC and every bean
		/// without a CRC; later beans with a CRC already seen go to same, and unique maps each CRC
		/// to the kept bean's LocalPath, which later serves as the copy source. E.g. A(crc X), B(no
		/// crc), C(crc X) give [A, B], same = [C], unique = {X: A.LocalPath}.
		/// </summary>
		private IList RearrangeFileList(IList fileToDownloadBeanList, Hashtable unique, ArrayList same)
		{
			ArrayList realFilesToDownload = new ArrayList();
			FileToDownloadBean fileToDownloadBean = null;
			for (int t = 0; t < fileToDownloadBeanList.Count; t++)
			{
				fileToDownloadBean = (FileToDownloadBean)fileToDownloadBeanList[t];
				try
				{
					if (fileToDownloadBean.CRC != null && fileToDownloadBean.CRC.Length > 0)
					{
						if (!unique.ContainsKey(fileToDownloadBean.CRC))
						{
							realFilesToDownload.Add(fileToDownloadBean);
							unique.Add(fileToDownloadBean.CRC, fileToDownloadBean.LocalPath);
						}
						else
						{
							same.Add(fileToDownloadBean);
						}
					}
					else
					{
						realFilesToDownload.Add(fileToDownloadBean);
					}
				}
				catch (Exception e) { logger.Log(Level.Info, e.Message); }
			}
			return realFilesToDownload;
		}

        /// <summary>
        /// Replaces the list with this single bean, stores the delegate that every downloader
        /// receives, clears the stop flag and runs the download on the calling thread; a null bean
        /// does nothing.
        /// </summary>
        public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            if (bean != null)
            {
                FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.downDelegate = downDelegate;
                // Needed because a previous completed or cancelled run leaves finished true, which
                // would make StartDownloadProcess return at once.
                Reset();
                StartDownloadProcess();
            }
        }

		private void Reset()
		{
			finished = false;
		}

		public void StartDownloadProcess()
		{
			ArrayList alreadyDownloadedFiles = new ArrayList();

			// A null list is logged and thrown as DownloadException; an empty list returns without
			// setting finished, so Progress keeps reporting 0 for it.
			if (fileToDownloadBeanList == null)
			{
				DownloadException e = new DownloadException("The list of files to download is null");
				Logger.Log(Level.Severe, e.Message, e);
				throw e;
			}

			if (fileToDownloadBeanList.Count == 0)
			{
				return;
			}

			// The validator receives the names through a static field and is installed through
			// ServicePointManager, which is process-wide, so it applies to every later request in
			// the process.
			if (Certificates != null)
			{
				CertificateValidator.certificates = Certificates;
				ServicePointManager.CertificatePolicy = new CertificateValidator();
			}

			if (finished)
			{
				return;
			}
			Hashtable unique = new Hashtable();
			ArrayList sameFilesToDownload = new ArrayList();
			// Runs before SetTotalBytes so duplicate beans get no HEAD request and are not counted
			// in totalBytes.
			fileToDownloadBeanList = RearrangeFileList(fileToDownloadBeanList, unique, sameFilesToDownload);
			// Can throw NotEnoughDiskSpace, which ends the run before any file is fetched.
			SetTotalBytes(fileToDownloadBeanList);

			if (finished)
			{
				return;
			}
			for (int i = 0; i < fileToDownloadBeanList.Count && !finished; i++)
			{
				FileToDownloadBean fileBean = (FileToDownloadBean)fileToDownloadBeanList[i];

                // Entries whose ServerPath starts with two backslashes are passed over entirely:
                // no status change and no byte accounting.
                if (!fileBean.ServerPath.StartsWith(@"\\"))
                {
                    // Beans that SetTotalBytes already marked Failed skip the local check and fall
                    // into the skip branch below.
                    if (fileBean.Status != DownloadStatus.Failed)
                    {
                        try
                        {
                            if (finished)
                            {
                                return;
                            }
                            // The list guards against two beans with the same LocalPath. CacheFile
                            // returns true when the file on disk already has the expected hash,
                            // and deletes it when the hash differs, so the GET below starts from
                            // no file.
                            if (alreadyDownloadedFiles.Contains(fileBean.LocalPath) || CacheFile(fileBean))
                            {
                                fileBean.Status = DownloadStatus.AlreadyDownloaded;
                                if (!alreadyDownloadedFiles.Contains(fileBean.LocalPath))
                                {
                                    alreadyDownloadedFiles.Add(fileBean.LocalPath);
                                }
                            }
                            if (finished)
                            {
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(Level.Severe, e.Message, e);
                        }
                    }

                    // Skipped and failed files still add their Size, so the downloaded count can
                    // reach totalBytes.
                    if (fileBean.Status == DownloadStatus.AlreadyDownloaded || fileBean.Status == DownloadStatus.Failed)
                    {
                        this.downloadedBytes += fileBean.Size;
                        if (finished)
                        {
                            return;
                        }
                        continue;
                    }

					try
					{
						// A new downloader is built for every file from the settings chosen for
						// its URL.
						ConnectionSettingsBean connSettings = connectionSettings.GetConnectionForURL(fileBean.ServerPath);
						IFileDownloader fileDownloader = FactoryFileDownloader.GetInstance(connSettings);
						fileDownloader.connectionSettingsBean = connSettings;

						fileDownloader.AllowRedirect = true;
						fileDownloader.fileToDownloadBean = fileBean;
						fileDownloader.Certificates = Certificates;
						fileDownloader.BlockSize = blockSize;
						logger.Log(Level.Info, "Https unique identifier: User-Agent," + userAgent);
						if (userAgent != null)
						{
							fileDownloader.AddHeader(USER_AGENT, userAgent);
						}
						fileDownloader.Logger = Logger;
						fileDownloader.WriteResponseErrorStream = false;
						fileDownloader.Method = GET_METHOD;
						int retry = 0;
						bool exit = false;
						HttpStatusCode httpStatus;
						do
						{
							if (finished)
							{
								return;
							}
							// Published before StartDownload so that Cancel on another thread can
							// abort this transfer and Progress can read its partial byte count.
							currentDownloader = fileDownloader;
							fileDownloader.SetDownloadDelegate(this.downDelegate);
							
							fileDownloader.StartDownload();

							if (finished)
							{
								return;
							}
							httpStatus = (HttpStatusCode) fileDownloader.ResponseStatus;
							switch (httpStatus)
							{
								case HttpStatusCode.OK:
								case HttpStatusCode.Created:
								case HttpStatusCode.NoContent:
								case HttpStatusCode.ResetContent:
								case HttpStatusCode.PartialContent: {
									currentDownloader = null;
									
									exit = true;
									fileBean.Status = DownloadStatus.Downloaded;

									if (Logger.IsLoggable(Level.Info))
									{
										Logger.Log(Level.Info, "Download finished succesfully with code: " + (HttpStatusCode) fileDownloader.ResponseStatus);
									}
								}
									break;
								// These statuses end retrying at once: retry is set above
								// retryLimit, which makes the loop condition false.
								case HttpStatusCode.Forbidden:
								case HttpStatusCode.NotFound:
								case HttpStatusCode.Gone: {
									currentDownloader = null;
									
									retry = retryLimit + 1;
									fileBean.Status = DownloadStatus.Failed;
									logger.Log(Level.Warning, "Download failed because the file " + fileBean.ServerPath + @" can't be retrieved from the server. Error: " + (HttpStatusCode) fileDownloader.ResponseStatus);
								}
									break;
								// Any other status is retried. With retryLimit 2, the first
								// failure gives retry 1 (logged as attempt #0) and a pause, the
								// second gives retry 2 and another pause, and the third gives
								// retry 3 > 2, so the file is marked Failed and the loop ends.
								default: {
									retry++;

									if (retry <= retryLimit)
									{
										logger.Log(Level.Warning, "Failed request in attempt #" + (retry - 1) + ", wait for " + retryWaitTime + " seconds.");
										Thread.Sleep(retryWaitTime * SECOND);
									}
									else
									{
										fileBean.Status = DownloadStatus.Failed;
									}
								}
									break;
							}
							// After a successful transfer the hash is checked again with
							// CacheFile; on a mismatch CacheFile deletes the file and the bean is
							// marked Failed, unless that LocalPath was already recorded as good.
							if (exit)
							{
								if (finished)
								{
									return;
								}
								if (fileBean.CRC != null && fileBean.CRC != "")
								{
									if (!CacheFile(fileBean) && !alreadyDownloadedFiles.Contains(fileBean.LocalPath))
									{
										fileBean.Status = DownloadStatus.Failed;
										Logger.Log(Level.Warning, fileBean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from Quest");
									}
									else if (!alreadyDownloadedFiles.Contains(fileBean.LocalPath))
									{
										alreadyDownloadedFiles.Add(fileBean.LocalPath);
									}
								}							
								if (finished)
								{
									return;
								}
							}
						}
						while ((retry <= retryLimit) && !exit && !finished);
						// Adds the file's Size whether it ended Downloaded or Failed, and clears
						// currentDownloader in the same locked block.
						lock (this)
						{
							this.downloadedBytes += fileBean.Size;
							currentDownloader = null;
						}
					}
					catch (Exception e)
					{
						// Connection, download, proxy and certificate errors are rethrown and end
						// the whole run with finished still false. Any other error only marks this
						// file Failed, counts its Size and moves on to the next file.
						if (e is ConnectException)
						{
							throw new ConnectException(e.Message);
						}
						else if (e is DownloadException)
						{
							throw e;
						}
						else if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException)
						{
							throw e;
						}
						else if (e is SocksConnectionException || e is ProxyConnectionException || e is CertificateValidationException)
						{
							throw e;
						}
						this.downloadedBytes += fileBean.Size;
						fileBean.Status = DownloadStatus.Failed;
						Logger.Log(Level.Severe, "An exception ocurred while downloading " + fileBean.ServerPath + "\n\tStatus set to FAILED", e);
					}
                }
			}

			// Copies each kept file to the paths of its duplicates. A destination that already
			// exists is left as it is, and a failed copy is logged as a warning before the next
			// duplicate is tried.
			for (int t = 0; t < sameFilesToDownload.Count; t++)
			{
				FileToDownloadBean fx = (FileToDownloadBean)sameFilesToDownload[t];
				if (unique.ContainsKey(fx.CRC))
				{
					string fromFile = (string)unique[fx.CRC];
					string toFile = fx.LocalPath;
					if (!File.Exists(toFile))
					{
						try
						{
							File.Copy(fromFile, toFile, true);
						}
						catch (Exception e)
						{
							logger.Log(Level.Warning, e.Message);
							continue;
						}
						logger.Log(Level.Info, "copy file from: " + fromFile + " To: " + toFile);
					}
				}
			}
			// Marks completion, so Progress returns 100, and IsCancelled returns true although
			// nothing was cancelled.
			finished = true;
		}

		/// <summary>
		/// Sets the flag first so the loop stops at its next check, then aborts the transfer in
		/// progress if there is one; meant to be called from another thread while
		/// StartDownloadProcess runs.
		/// </summary>
		public void Cancel()
		{
			finished = true;
			if (currentDownloader != null)
			{
				currentDownloader.CancelDownload();
			}
		}

		public bool IsCancelled
		{
			get { return finished; }
		}		

		/// <summary>
		/// Fills in Size for beans that have none, using a HEAD request; a bean whose returned size
		/// is zero or negative is marked Failed and adds nothing. E.g. a bean with size 0 whose
		/// server reports 2048, plus one with size 1000, give totalBytes 3048.
		/// </summary>
		private void SetTotalBytes(IList beans)
		{
			for (int i = 0; i < beans.Count; i++)
			{
				if (finished)
				{
					break;
				}
				if (((FileToDownloadBean)beans[i]).Size == 0)
				{
					long fileSize = GetFileSize(((FileToDownloadBean)beans[i]).ServerPath);
					if (fileSize <= 0)
					{
						((FileToDownloadBean)beans[i]).Status = DownloadStatus.Failed;
					}
					else
					{
						((FileToDownloadBean)beans[i]).Size = fileSize;
						totalBytes += fileSize;
					}
				}
				else
				{
					totalBytes += ((FileToDownloadBean)beans[i]).Size;
				}
			}

			// Only the volume of the first bean's LocalPath is checked, taken as the text up to
			// and including the first volume separator (e.g. "c:/test/x.exe" gives "c:"); the run
			// throws when the total is equal to or greater than the free space there.
			if (checkAvailableDiskSpace && totalBytes > 0 && beans.Count > 0)
			{
				string path = ((FileToDownloadBean)beans[0]).LocalPath;
				string vol = path.Substring(0, path.IndexOf(Path.VolumeSeparatorChar) + 1);
				if (totalBytes >= DiskUtilities.AvailableDiskSpace(vol))
				{
					throw new NotEnoughDiskSpace("Insufficient disk space");
				}
			}
			logger.Log(Level.Info, "Total amount of bytes to download: " + totalBytes);
		}

		/// <summary>
		/// Use the Content-Length header to determine the size of the file
		/// to download, if the size is 0 and the header doesn't exist then the
		/// file was not found.
		/// </summary>
		public long GetFileSize(string url)
		{
			// Sends a HEAD request through a downloader set up like the GET path, but with an
			// empty LocalPath. A missing header gives -1, and so do a WebException and a malformed
			// number (long.Parse throws into the general catch). A proxy connection failure
			// becomes ConnectException, while connection, download, proxy-auth and certificate
			// errors are rethrown.
			ConnectionSettingsBean connSettings = null;
			try
			{
				FileToDownloadBean file = new FileToDownloadBean();
				file.ServerPath = url;
				connSettings = connectionSettings.GetConnectionForURL(url);
				IFileDownloader fileDownloader = FactoryFileDownloader.GetInstance(connSettings);
				file.LocalPath = "";
				fileDownloader.connectionSettingsBean = connSettings;
				fileDownloader.Certificates = Certificates;
				fileDownloader.fileToDownloadBean = file;
				fileDownloader.AllowRedirect = true;
				fileDownloader.Method = "HEAD";
				fileDownloader.WriteResponseErrorStream = false;
				
				logger.Log(Level.Info, "Https unique identifier: User-Agent," + userAgent);
				if (userAgent != null)
				{
				fileDownloader.AddHeader(USER_AGENT, userAgent);
				}
				fileDownloader.Logger = Logger;

				fileDownloader.StartDownload();
				string sizeStr = fileDownloader.GetHeader("Content-Length");
				
				if (sizeStr != null)
				{
					return long.Parse(sizeStr);
				}
				else
				{
					return -1;
				}
			}
			catch (System.Net.WebException we)
			{
				logger.Log(Level.Fine, we.Status + ", " + (int) we.Status);
                return -1;
			}
			catch (Exception e)
			{
				if (e is ProxyConnectionException)
				{
					throw new ConnectException(e.Message);
				}
				else if (e is ConnectException)
				{
					throw e;
				}
				else if (e is DownloadException)
				{
					throw e;
				}
				else if (e is ProxyAuthenticationException || e is ProxyAuthenticationCanceledException || e is CertificateValidationException)
				{
					throw e;
				}

				logger.Log(Level.Fine, "An exception ocurred while getting the Content-Length header for " + url, e);
				return -1;
			}
		}

		/// <summary>
		/// A URL that the Uri constructor cannot parse is logged at Fine level and gives false, and
		/// so does any scheme that doesn't compare equal to https.
		/// </summary>
		private bool IsHttpsProtocol(string url)
		{
			try
			{
				Uri downloadedUrl = new Uri(url);
				if (!StringUtilities.Compare(downloadedUrl.Scheme, Uri.UriSchemeHttps, true))
				{
					return false;
				}
			}
			catch (Exception e)
			{
				if (logger.IsLoggable(Level.Fine))
				{
					logger.Log(Level.Fine, "Invalid url: " + url + ", exception: " + e.Message);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true only when LocalPath exists and its hash matches the bean's CRC. Files
		/// ending in .xml (any case) are hashed with SHA-256 and all others with GetCrc, so the
		/// expected value must be of the matching kind. A side effect is that it deletes the local
		/// file when the hash differs, or when the bean has no CRC at all.
		/// </summary>
		private bool CacheFile(FileToDownloadBean fileBean)
		{
			FileInfo file = new FileInfo(fileBean.LocalPath);
            if (fileBean.CRC != null && fileBean.CRC != "")
            {
                if (file.Exists)
                {
                    string crc = string.Empty;

                    if (string.CompareOrdinal(file.Extension.ToUpper(), ".XML") == 0)
                    {
                        crc = CrcGenerator.GetSHA256Hash(fileBean.LocalPath);
                    }
                    else
                    {
                        crc = CrcGenerator.GetCrc(fileBean.LocalPath);
                    }

                    logger.Log(Level.Info, fileBean.LocalPath + " is already in the local file system with CRC->" + crc + ", we will proceed to check the CRC against the current specified CRC for this download-> " + fileBean.CRC);
                    if (StringUtilities.Compare(crc, fileBean.CRC, true))
                    {
                        if (logger.IsLoggable(Level.Fine))
                        {
                            logger.Log(Level.Fine, fileBean.LocalPath + " CRC matched with the local file CRC, this file won't be downloaded");
                        }
                        return true;
                    }
                    logger.Log(Level.Severe, fileBean.LocalPath + " CRC " + fileBean.CRC + " didn't matched with the local file CRC" + crc + ", this file will be downloaded and the current file in the client system will be deleted.");
                    File.Delete(fileBean.LocalPath);
                }
            }
            else if (File.Exists(fileBean.LocalPath))
            {
                logger.Log(Level.Warning, fileBean.LocalPath + " does not have a CRC, since it's not a candidate file to be cached, it will be erased.");
                File.Delete(fileBean.LocalPath);
            }

			return false;
		}

		/// <summary>
		/// StartDownloadProcess replaces this with the merged list, so after a run it no longer
		/// holds the duplicate beans.
		/// </summary>
		public IList FileToDownloadBeanList
		{
			get { return fileToDownloadBeanList; }
			set { fileToDownloadBeanList = value; }
		}

		public string[] Certificates
		{
			get { return certificates; }
			set { certificates = value; }
		}

		public long TotalBytes
		{
			get { return totalBytes; }
		}

		public long DownloadedBytes
		{
			get
			{
				if (currentDownloader != null)
				{
					return currentDownloader.DownloadedBytes + downloadedBytes;
				}
				return downloadedBytes;
			}
		}

		/// <summary>
		/// Counts only finished files, leaving out the bytes of the transfer in progress.
		/// </summary>
		public long RemainingBytes
		{
			get { return totalBytes - downloadedBytes; }
		}

		/// <summary>
		/// Percent of totalBytes, truncated: e.g. 1500 of 4000 bytes gives 37. Returns 100 once
		/// finished is set, whether by completion or by Cancel, and 0 if the calculation throws.
		/// </summary>
		public int Progress
		{
			get 
			{
                try
                {
                    if (finished)
                    {
                        return (100);
                    }

                    if (currentDownloader == null)
                    {
                        if (totalBytes == 0)
                        {
                            return (0);
                        }
                        return (int)((double)downloadedBytes / (double)totalBytes * 100);
                    }
                    else
                    {
                        if (downloadedBytes == 0 && currentDownloader == null)
                        {
                            return (0);
                        }
                        double d = ((double)(downloadedBytes + currentDownloader.DownloadedBytes) / (double)totalBytes * 100);
                        return ((int)d); 
                    }
                }
                catch 
                {
                    return (0);
                }

			}
		}

		public int BlockSize
		{
			set { blockSize = value; }
		}

		public int RetryLimit
		{
			set { retryLimit = value; }
		}

		public int RetryWaitTime
		{
			set { retryWaitTime = value; }
		}

		public ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		/// <summary>
		/// Must be set before a run: GetConnectionForURL is called on it for every GET and HEAD
		/// request.
		/// </summary>
		public IConnectionSettings ConnectionSettingsHandler
		{
			set { connectionSettings = value; }
		}

		public bool CheckAvailableDiskSpace
		{
			set { checkAvailableDiskSpace = value; }
		}

		public string UserAgent
		{
			set { userAgent = value; }
		}

        /// <summary>
        /// Sample run: two beans with size 0 get their sizes from HEAD requests, the download runs
        /// on a worker thread, and this thread polls progress through ProgressClass.
        /// </summary>
        public static void Main()
        {
            FileToDownloadBean fileBean1 = new FileToDownloadBean();
            fileBean1.LocalPath = "c:/test/downloads/pack1.exe";
            fileBean1.ServerPath = "https://localhost/pack1.exe";
            fileBean1.CRC = "7256F21C1AFE0FAC766FC124D3D43CEFF986A045";
            fileBean1.Size = 0;

            FileToDownloadBean fileBean2 = new FileToDownloadBean();
            fileBean2.LocalPath = "c:/test/downloads/java.zip";
            fileBean2.ServerPath = "https://localhost/java.zip";
            fileBean2.CRC = "BD889FC6F07E0D62AC0FF733F688B89B0CF94EEE";
            fileBean2.Size = 0;

            ArrayList list = new ArrayList();
            list.Add(fileBean1);
            list.Add(fileBean2);

            string[] certificates = new string[3];
            certificates[0] = ".oldvendor.example";
            certificates[1] = "localhost";
            certificates[2] = ".vendor.example";

            HttpsFileDownloader downloader = new HttpsFileDownloader();
            downloader.fileToDownloadBeanList = list;
            downloader.Certificates = certificates;
            downloader.BlockSize = 1024;

            Thread secondThread = new Thread(new ThreadStart(downloader.StartDownloadProcess));
            secondThread.Start();
            new ProgressClass(downloader);
        }
	}

    /// <summary>
    /// The constructor itself does the work: it prints progress every 500 ms until Progress reaches
    /// 100, then waits for a line of console input.
    /// </summary>
    class ProgressClass
    {
        public ProgressClass(HttpsFileDownloader downloader)
        {
            try
            {
                Console.WriteLine("Start: " + downloader.Progress);
                while (downloader.Progress < 100)
                {
                    Console.Write("Progress: " + downloader.Progress + "%. ");
                    if (downloader.TotalBytes != 0)
                    {
                        Console.Write(downloader.DownloadedBytes + " / " + downloader.TotalBytes);
                    }
                    Console.WriteLine();
                    Thread.Sleep(500);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + ", " + e.StackTrace);
                Console.ReadLine();
            }
            Console.WriteLine("Fuera del while");
            Console.ReadLine();
        }
    }
}
