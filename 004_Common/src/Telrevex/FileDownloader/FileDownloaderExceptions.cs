using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// A download that could not be done.
	/// </summary>
	public class DownloadException : Exception
	{
		public DownloadException():base()
		{
		}

		public DownloadException(String msg):base(msg)
		{
		}

		public DownloadException(String msg, Exception inner):base(msg,inner)
		{
		}
	}

	/// <summary>
	/// The connection settings do not allow to connect to the server.
	/// </summary>
	public class ConnectException : Exception
	{
		/// <summary>
		/// HttpsFileDownloader lets this end the whole run instead of marking one file Failed.
		/// </summary>
		public ConnectException(String msg):base(msg)
		{
		}
	}

	/// <summary>
	/// The files to download do not fit in the free space of the disk.
	/// </summary>
	public class NotEnoughDiskSpace : Exception
	{
		public NotEnoughDiskSpace():base()
		{
		}

		/// <summary>
		/// Thrown before any file is fetched.
		/// </summary>
		public NotEnoughDiskSpace(String msg):base(msg)
		{
		}
	}
}
