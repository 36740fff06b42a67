using System;
using System.Xml.Serialization;
using System.IO;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Representation for a file to dowload for the HttpsFileDownloader
	/// </summary>
    [Serializable]
	public class FileToDownloadBean
	{
		string serverPath;
		string localPath;
		DownloadStatus status;
		string crc;
		long size;
        /// <summary>
        /// Starts empty rather than null, unlike the other string fields.
        /// </summary>
        string repositoryLocation = string.Empty;

		/// <summary>
		/// Default constructor
		/// </summary>
		public FileToDownloadBean()
		{
		}

		/// <summary>
		/// The url to download the file from.
		/// </summary>
		public string ServerPath
		{
			get { return serverPath; }
			set { serverPath = value; }
		}

		/// <summary>
		/// The path of the file in the file system.
		/// </summary>
		public string LocalPath
		{
			get{ return localPath; }
			set{ localPath = value ; }
		}

        /// <summary>
        /// This function will return the TempFilePath where the file will be downloaded to
        /// </summary>
        public string TempLocalPath
        {
            // Every read touches the file system: it creates the shared TvsuSession folder and a
            // per-file subfolder when missing, so a plain read can fail with I/O or access errors.
            get
            {
                string tempDownloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TvsuSession");
                if (!Directory.Exists(tempDownloadPath))
                {
                    Directory.CreateDirectory(tempDownloadPath);
                }

                // The subfolder is named after LocalPath's parent folder, e.g. C:\dl\abc\file.exe
                // gives <CommonApplicationData>\TvsuSession\abc\file.exe. Files whose parents
                // share a name land in one folder. A null LocalPath makes Path.Combine throw.
                string folderParent = Path.GetDirectoryName(localPath);
                string Id = Path.GetFileName(folderParent);
                Id = Path.Combine(tempDownloadPath, Id);
                if (!Directory.Exists(Id))
                {
                    Directory.CreateDirectory(Id); 
                }

                string fileName = Path.GetFileName(localPath);
                string sFilePath = Path.Combine(Id, fileName);
                return sFilePath;
            }
        }

        /// <summary>
        /// The current status of the file.
        /// </summary>
        public DownloadStatus Status
        {
            get { return status; }
            set { status = value; }
        }

		/// <summary>
		/// The CRC of the file to download.
		/// </summary>
		public string CRC
		{
			get { return crc; }
			set { crc = value; }
		}

		/// <summary>
		/// The size of the file to download in Bytes.
		/// </summary>
		public long Size
		{
			get { return size; }
			set { size = value; }
		}

        /// <summary>
        /// The parent location in bigfix where it will look for the files to download
        /// </summary>
        public string RepositoryLocation
        {
            get { return repositoryLocation; }
            set { repositoryLocation = value; }
        }

		public override string ToString()
		{
            return "URL: " + ServerPath + " , Local destination: " + LocalPath + " , Size: " + Size + " , CRC: " + CRC + " , Status: " + Status;
		}
	}
}
