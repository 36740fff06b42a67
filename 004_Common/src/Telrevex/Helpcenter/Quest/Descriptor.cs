using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// A package descriptor found in a repository or in the catalog: where it is and what it is.
	/// </summary>
	public class Descriptor
	{
		private string url;
		private string fileName;
		private int size;
		private string sha256;
		private string fileDescription;
		private string version;
		private string releaseDate;
		private string mode;
		private string displayLicense;

		public Descriptor()
		{
		}

		/// <summary>
		/// The path of the descriptor, relative to the repository: \folder\file.xml
		/// </summary>
		public string Url { get { return url; } set { url = value; } }
		/// <summary>
		/// The file name with its extension. GetFiles lowercases it; FindFile does not.
		/// </summary>
		public string FileName { get { return fileName; } set { fileName = value; } }
		/// <summary>
		/// In bytes when read from the file system. It is 0 when the database entry has no size.
		/// </summary>
		public int Size { get { return size; } set { size = value; } }
		/// <summary>
		/// Not filled by the repository search or the database reader.
		/// </summary>
		public string SHA256 { get { return sha256; } set { sha256 = value; } }
		public string FileDescription { get { return fileDescription; } set { fileDescription = value; } }
		public string Version { get { return version; } set { version = value; } }
		public string ReleaseDate { get { return releaseDate; } set { releaseDate = value; } }
		public string Mode { get { return mode; } set { mode = value; } }
		/// <summary>
		/// "NotDisplay" when the license of the package is not to be shown.
		/// </summary>
		public string DisplayLicense { get { return displayLicense; } set { displayLicense = value; } }
	}
}
