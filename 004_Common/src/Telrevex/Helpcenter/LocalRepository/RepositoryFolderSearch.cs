/*
 * Finds package descriptor XML files in a repository share and returns them as Descriptor entries.
 * GetPackagesFromFolder walks each top-level subfolder with FindFile. FindFile records the XML
 * files whose names start with their folder's name and descends into child folders only when a
 * folder has none. Results accumulate in the static FileList, so two searches running at once
 * would share it. Listing goes through the UNC connector when UNCAuthenticator reports a connector
 * connection without a mapped drive, and through System.IO otherwise. GetPackages instead lists
 * every XML file in the share, optionally recursing, using System.IO only.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

using Telrevex.Util.Log;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepository;

using System.Globalization;


namespace Telrevex.Helpcenter.LocalRepository
{
	/// <summary>
	/// Receives the repository folder being searched (null when the search ends).
	/// </summary>
	public delegate void searchingFolderDelegate(string folder);

	/// <summary>
	/// Summary description for repositoryFolderSearch.
	/// </summary>
	public class RepositoryFolderSearch
	{
		private static ILogger logger = null;

		public static ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}
		private const string XML_EXTENSION = ".xml";
		private static ArrayList FileList;

		/// <summary>
		/// Set to each folder FindFile enters, and sfolderDelegate, when assigned, is called with
		/// that same folder, so a listener can follow the search.
		/// </summary>
		public static string CurrentSearchingFolder = null;
		public static searchingFolderDelegate sfolderDelegate = null;

		private static string[] GetDirectoryFromShareFolder(string folderName)
		{
			string[] result = new string[]{};
			// The connector path sends a request with DoEvent and then reads the reply from
			// Current, so those two calls must stay together and in this order.
			if(Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector && !Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv)
			{
				UNCRemoting.Connector c = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
				c.DoEvent(UNCRemoting.UNCAction.GetSubFolder, folderName);
				UNCRemoting.FileOrFolderStatus fs = (UNCRemoting.FileOrFolderStatus) c.Current;

				result = fs.Folders;
			}
			else
			{
				result = System.IO.Directory.GetDirectories(folderName);
			}

			// logger starts null and is used here unconditionally, so Logger must be assigned
			// before any search runs.
			logger.Log(Level.Fine, 
				"get sub folder of share folder: "+folderName
				+"\n\rconnectFromConnector = "+Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector.ToString()
				+"\n\rconnectFromMapDrv = "+Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv.ToString());

			return result;
		}

		public static Descriptor[] GetPackagesFromFolder(string shareName)
		{
			string[] childDirs=GetDirectoryFromShareFolder(shareName);

			// Reset on each call, which drops the results of any previous search.
			FileList = new ArrayList();

			if(childDirs.Length == 0)
			{
				logger.Log(Level.Severe,"The local repository folder is empty, an exception is going to be thrown");
				// Returns null rather than an empty array when the share has no subfolders. XML
				// files placed directly in the share are never examined by this path.
				return null;
			}

			for(int i=0;i<childDirs.Length;i++)
			{
				try
				{
					// A failure inside one subfolder is logged and skipped, so the remaining
					// subfolders are still searched.
					FindFile(childDirs[i],shareName);
				}
				catch(Exception e)
				{
					logger.Log(Level.Severe,"An error ocurred while accesing a directory under "+shareName+" for the directory "+childDirs[i]);
					Console.WriteLine("An error ocurred while accesing the repository contents. Message->"+e.Message);
				}
			}
			return FileList.ToArray(typeof(Descriptor)) as Descriptor[];
		}

		private static string[] FilesInFolder(string folder)
		{
			string[] result = new string[]{};
			if(Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector && !Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv)
			{
				UNCRemoting.Connector c = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
				c.DoEvent(UNCRemoting.UNCAction.GetFilesInFolder, folder);
				UNCRemoting.FileOrFolderStatus fs = (UNCRemoting.FileOrFolderStatus) c.Current;

				result = fs.Files;
			}
			else
			{
				result = System.IO.Directory.GetFiles(folder);
			}

			logger.Log(Level.Fine, 
				"get files from a folder: "+folder
				+"\n\rconnectFromConnector = "+Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector.ToString()
				+"\n\rconnectFromMapDrv = "+Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv.ToString());

			return result;
		}

		private static string[] ChildFoldersInFolder(string folder)
		{
			string[] result = new string[]{};
			if(Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector && !Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv)
			{
				UNCRemoting.Connector c = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
				c.DoEvent(UNCRemoting.UNCAction.GetSubFolder, folder);
				UNCRemoting.FileOrFolderStatus fs = (UNCRemoting.FileOrFolderStatus) c.Current;

				result = fs.Folders;
			}
			else
			{
				result = System.IO.Directory.GetDirectories(folder);
			}

			logger.Log(Level.Fine, 
				"get child folders from a folder: "+folder
				+"\n\rconnectFromConnector = "+Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector.ToString()
				+"\n\rconnectFromMapDrv = "+Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv.ToString());

			return result;
		}

		private static void FindFile(string folder,string shareName)
		{
			CurrentSearchingFolder = folder;
			if(sfolderDelegate != null)
				sfolderDelegate(folder);

			ArrayList allFilesInFolder = new ArrayList(FilesInFolder(folder));
			Descriptor d = new Descriptor();
			bool anyValidPackage = false;

			foreach(string fName in allFilesInFolder)
			{
				string extension = string.Empty;
				string fullname = string.Empty;
				string fileName = string.Empty;
				int flength = 0;

				// Each file is queried individually through the connector to get its size and
				// names, which costs one request per file.
				if(Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromConnector && !Telrevex.UNC_Authenticator.UNCAuthenticator.ConnectFromMapDrv)
				{
					UNCRemoting.Connector c = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
					c.DoEvent(UNCRemoting.UNCAction.QueryFile, fName);
					UNCRemoting.FileStatus fs = (UNCRemoting.FileStatus) c.Current;

					extension = fs.Extension;
					flength = (int)fs.FileSize;
					fullname = fs.FullName;
					fileName = fs.FileShortName;
				}
				else
				{
					System.IO.FileInfo fs = new FileInfo(fName);

					extension = fs.Extension;
					flength = (int) fs.Length;
					fileName = fs.Name;
					fullname = fs.FullName;
				}

				if(extension.ToLower(CultureInfo.InvariantCulture) == XML_EXTENSION)
				{
					// Example: folder \\srv\repo\pkgA gives parentFolder pkgA, so pkga_1.xml is
					// taken and readme.xml is not. A folder path ending in a separator would give
					// an empty parentFolder, which every name starts with.
					string[] subfolders=folder.Split(Path.DirectorySeparatorChar);
					string parentFolder=subfolders[subfolders.Length-1];

					if(fileName.ToLower(CultureInfo.InvariantCulture).StartsWith(parentFolder.ToLower(CultureInfo.InvariantCulture)))
					{
						if(logger.IsLoggable(Level.Fine))
							logger.Log(Level.Fine,"Adding to candidate list->"+fullname);
						d=new Descriptor();
						fullname = fullname.ToLower(CultureInfo.InvariantCulture);
						string share = shareName.ToLower(CultureInfo.InvariantCulture);
						d.Size=flength;
						d.FileName=fileName;
						// Url is the path relative to the share, lowercased, with a leading
						// backslash. For example, share \\srv\repo and file
						// \\srv\repo\pkgA\pkgA_1.xml give \pkga\pkga_1.xml. Only the share's
						// length is cut off, so fullname must begin with the share text.
						d.Url=fullname.Substring(share.Length).Replace(Path.DirectorySeparatorChar, '\\');
						d.Url = d.Url.StartsWith(@"\")?d.Url:@"\"+d.Url;
						FileList.Add(d);
						anyValidPackage =true;
					}
				}

			}

			// Child folders are searched only when this folder held no matching XML, so a package
			// folder's own subfolders are never scanned.
			if(!anyValidPackage)
			{
				string[] childFolders=ChildFoldersInFolder(folder);

				foreach(string sub in childFolders)
					FindFile(sub,shareName);
			}
		}

		/// <summary>
		/// Lists only the given folder, always through System.IO, and keeps every .xml file
		/// regardless of its name. Unlike in FindFile, Url here holds the full lowercased path.
		/// </summary>
		private static ArrayList GetFiles(string shareName)
		{
			ArrayList FileList=new ArrayList();
			Descriptor d=new Descriptor();
			DirectoryInfo xmlsLocDir = new DirectoryInfo(shareName);
			ArrayList allFilesInFolder = new ArrayList(xmlsLocDir.GetFiles());

			foreach(FileInfo fs in allFilesInFolder)
			{
				if(string.Compare(fs.Extension,XML_EXTENSION,true,CultureInfo.InvariantCulture) == 0)
				{
					d=new Descriptor();
					d.Url=fs.FullName.ToLower();
					d.Size=(int)fs.Length;
					d.FileName=fs.Name.ToLower();
					FileList.Add(d);
				}
			}

			return FileList;
		}

		/// <summary>
		/// Depth-first: the folder's own files are added before each subfolder is visited, and the
		/// same list is passed down and returned.
		/// </summary>
		public static ArrayList GetPackagesFromSubfolder(string shareName,ArrayList descriptorList)
		{
			string[] allSubfolders=Directory.GetDirectories(shareName);

			descriptorList.AddRange(GetFiles(shareName));

			foreach(string folderName in allSubfolders)
				descriptorList = GetPackagesFromSubfolder(folderName,descriptorList);

			return descriptorList;
		}

		public static Descriptor[] GetPackages(string shareName,bool searchPackageInSubfolder)
		{
			ArrayList FileList=new ArrayList();

			if(!searchPackageInSubfolder)
				FileList=GetFiles(shareName);
			else
				FileList=GetPackagesFromSubfolder(shareName,new ArrayList());

			return FileList.ToArray(typeof(Descriptor)) as Descriptor[];
		}
	}
}
