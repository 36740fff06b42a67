/*
 * Describes one file as a serializable result, giving its full and short name, extension and size,
 * on top of the success flag and path from GeneralStatus.
 */
namespace UNCRemoting
{
	using System;

	/// <summary>
	/// Summary description for FileStatus.
	/// </summary>
	[Serializable]
	public class FileStatus:GeneralStatus
	{
		/// <summary>
		/// Strings start empty and the size at 0 until a setter assigns them.
		/// </summary>
		string fullName=string.Empty;
		string fileShortName=string.Empty;
		long fileSize=0;
		string extension=string.Empty;
		public FileStatus()
		{
		}
		public string Extension
		{
			set{extension=value;}
			get{return extension;}
		}

		public long FileSize
		{
			set{fileSize=value;}
			get{ return fileSize;}
		}

		public string FullName
		{
			set{fullName=value;}
			get { return fullName;}
		}

		public string FileShortName
		{
			set{fileShortName=value;}
			get { return fileShortName;}
		}

	}
}
