/*
 * Reports a folder query result, adding names of files and subfolders to the success flag and
 * path; both lists start empty rather than null.
 */
namespace UNCRemoting
{
	using System;

	/// <summary>
	/// Summary description for FileOrFolderStatus.
	/// </summary>
	[Serializable]
	public class FileOrFolderStatus:GeneralStatus
	{
		string[] files=new string[0];
		string[] folders=new string[0];
		public FileOrFolderStatus()
		{
		}
		public string[] Files
		{
			set{files=value;}
			get{ return files;}
		}

		public string[] Folders
		{
			set{folders=value; }
			get { return folders; }
		}

	}
}
