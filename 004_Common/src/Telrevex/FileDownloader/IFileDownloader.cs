using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Downloads one file, described by a FileToDownloadBean, through one kind of connection.
	/// See FactoryFileDownloader.
	/// </summary>
	public interface IFileDownloader
	{
		ConnectionSettingsBean connectionSettingsBean { set; }

		FileToDownloadBean fileToDownloadBean { set; }

		bool AllowRedirect { get; set; }

		string[] Certificates { get; set; }

		int BlockSize { get; set; }

		ILogger Logger { get; set; }

		string Method { get; set; }

		bool WriteResponseErrorStream { set; }

		/// <summary>
		/// HttpsFileDownloader reads this as an HttpStatusCode once StartDownload returns.
		/// </summary>
		int ResponseStatus { get; }

		long DownloadedBytes { get; }

		void AddHeader(string header, string val);

		string GetHeader(string header);

		void SetDownloadDelegate(downloadingDelegate downDelegate);

		/// <summary>
		/// Callers read ResponseStatus and headers after this returns; CancelDownload is called
		/// from another thread.
		/// </summary>
		void StartDownload();

		void CancelDownload();
	}
}
