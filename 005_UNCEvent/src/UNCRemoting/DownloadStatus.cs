namespace UNCRemoting
{
	using System;

	/// <summary>
	/// Summary description for DownloadStatus.
	/// </summary>
	[Serializable]
	public class DownloadStatus:GeneralStatus
	{
		/// <summary>
		/// Stays 0 until set; the setter stores any value as given.
		/// </summary>
		long size=0;
		public DownloadStatus()
		{
		}

		public long DownloadSize
		{
			set{size=value;}
			get{ return size;}
		}
	}
}
