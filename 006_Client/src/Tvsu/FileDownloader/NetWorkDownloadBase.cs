using System;
using System.Collections;

using Telrevex.ConnectionSettings;
using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.FileDownloader
{
	/// <summary>
	/// What the downloaders through the network (https and socks) share: the request they send,
	/// the status of the server's response and the status of the download that follows from it.
	/// </summary>
	public abstract class NetWorkDownloadBase
	{
		public const string HEAD_METHOD = "HEAD";
		protected const string ACCEPT = "Accept";
		protected const string CONTENT_TYPE = "Content-Type";
		protected const string CONTENT_LENGTH = "Content-Length";
		protected const string USER_AGENT = "User-Agent";
		/// <summary>
		/// The milliseconds of a unit of retryWaitTime
		/// </summary>
		protected const int SECOND = 1000;

		protected static EnvironmentManager em = EnvironmentManager.Instance;

		protected TvsuLogger logger = TvsuLogger.Instance;
		protected ConnectionSettingsBean connectionBean;
		protected IDictionary requestHeaders = new Hashtable();
		protected Hashtable responseHeaders;
		protected string[] certificates;
		protected bool cancel = false;
		protected string userAgent = em.HTTPCustomHeader;
		protected bool allowAutoRedirect = true;
		protected string method = "GET";
		protected int blockSize = 4096;
		protected string requestString;
		/// <summary>
		/// With both at 0, SocksDownload makes one attempt, and a 5xx response ends as Failed.
		/// </summary>
		protected int retryLimit = 0;
		protected int retryWaitTime = 0;
		protected int responseStatus = 0;

		public TvsuLogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		public string[] Certificates
		{
			get { return certificates; }
			set { certificates = value; }
		}

		public bool AllowRedirect
		{
			get { return allowAutoRedirect; }
			set { allowAutoRedirect = value; }
		}

		public string Method
		{
			get { return method; }
			set { method = value; }
		}

		public int BlockSize
		{
			get { return blockSize; }
			set { blockSize = value; }
		}

		public string Request
		{
			get { return requestString; }
			set { requestString = value; }
		}

		/// <summary>
		/// The status code of the server's response; -1 when the host was not found
		/// </summary>
		public int ResponseStatus
		{
			get { return responseStatus; }
		}

		public void AddRequestHeader(string header, string value)
		{
			requestHeaders[header] = value;
		}

		protected bool IsAlreadyDownload(FileDownloadInfo fileInfo)
		{
			return fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded;
		}

		/// <summary>
		/// Also marks the file as Cancel whenever the flag is set.
		/// </summary>
		protected bool IsCancel(FileDownloadInfo fileInfo)
		{
			if (cancel)
			{
				fileInfo.DlStatus = FileDownloadStatus.Cancel;
			}
			return cancel;
		}

		/// <summary>
		/// Sets the status of the download from the status of the server's response: finished when the server
		/// sent the file, not found, to retry when the server failed for a while, or failed.
		/// </summary>
		protected void checkHttpsStatus(FileDownloadInfo fileInfo)
		{
			// 206 answers a range request, so a partial response also counts as finished.
			if (responseStatus == 200 || responseStatus == 206)
			{
				fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
			}
			else if (responseStatus == 404)
			{
				fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
			}
			else if (responseStatus >= 500)
			{
				fileInfo.DlStatus = FileDownloadStatus.NeedRetryAgain;
			}
			else
			{
				fileInfo.DlStatus = FileDownloadStatus.Failed;
			}
			logger.Info("Response status " + responseStatus + " for " + fileInfo.Bean.ServerPath + ": " + fileInfo.DlStatus);
		}
	}
}
