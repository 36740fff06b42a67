namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Receives the number of bytes downloaded so far for the current file.
	/// </summary>
	public delegate void downloadingDelegate(long size);

	/// <summary>
	/// Base of the downloaders that report their progress to a downloadingDelegate.
	/// </summary>
	public class DownloadReporter
	{
		/// <summary>
		/// Null when nobody listens; subclasses assign it.
		/// </summary>
		protected downloadingDelegate downDelegate;

		/// <summary>
		/// Reports the bytes downloaded so far for the current file, if somebody listens.
		/// </summary>
		protected void ReturnDownloadedSize(long size)
		{
			// The delegate is optional; with none set, progress is simply not reported.
			if (downDelegate != null)
			{
				downDelegate(size);
			}
		}
	}
}
