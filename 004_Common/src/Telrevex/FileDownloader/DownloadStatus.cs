namespace Telrevex.FileDownloader
{
	/// <summary>
	/// The status of a FileToDownloadBean. A new bean has none of these (0): not downloaded yet.
	/// </summary>
	public enum DownloadStatus
	{
		/// <summary>
		/// Starts at 1 so that 0 can mean not downloaded yet.
		/// </summary>
		Downloaded = 1,
		AlreadyDownloaded,
		Failed
	}
}
