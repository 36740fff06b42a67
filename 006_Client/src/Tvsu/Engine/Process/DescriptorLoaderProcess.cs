/*
 * Runs as a background process that turns each requested update in the session into a fully loaded
 * Update. For each one it parses the descriptor file, lowercases file names, picks a schema by
 * descriptor version, validates the descriptor, and decides whether the installers come from a
 * support center over HTTP, a local repository or a preload. PreProcess must run before Start so
 * the request list is taken from the session. PostProcess hands the built list back to the session
 * and clears two static UNC connection flags. A failure on one update is logged and that update is
 * skipped, unless it is the local-repository access failure or a user cancel, which end the run.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using Tvsu.UNC_Authenticator;
using Telrevex.UNC_Authenticator;
using Tvsu.Environment;
using Tvsu.Beans;
using Telrevex.FileDownloader;
using Tvsu.Sdk.Event;
using Tvsu.Util.Log;
using Telrevex.XmlPackageProcessor;
using LocalRepository = Telrevex.Helpcenter.LocalRepository;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// A background process implementation that loads the descripor file containing update details.
	/// </summary>
	public class DescriptorLoaderProcess : AbstractProcess
	{
		//Private Variables
		private bool cancel = false;
        /// <summary>
        /// Set by PreProcess from the session request and read by Start and the progress getter, so
        /// PreProcess must run first or the foreach in Start meets a null list.
        /// </summary>
        private IList updatesList = null;
		private IList updatesResponse = null;
        /// <summary>
        /// Counts the updates Start has begun, including ones that later fail, because it is
        /// incremented before the try.
        /// </summary>
        private int updateLoad = 0;
        /// <summary>
        /// Optional callback given the server URL of each non-HTTP update before its repository
        /// type is decided; it stays null with the parameterless constructor.
        /// </summary>
        private LocalRepository.searchingFolderDelegate sfolderDelegate;
		private TvsuLogger tvsuLogger = TvsuLogger.Instance;			
		private const string SCHEMA229 = "PCDSchema2_29.xsd";
		private const string SCHEMA230 = "PCDSchema2_30.xsd";
		private const string SCHEMA230X = "PCDSchema2_30X.xsd";
		private const string HTTPS = "HTTPS://";
        private string groupProcessName = "DownloaderGroup";
        private string ProcessName = "DescriptorLoaderProcess";

        public DescriptorLoaderProcess() { }

        public DescriptorLoaderProcess(LocalRepository.searchingFolderDelegate sfDelegate)
        {
            sfolderDelegate = sfDelegate;
        }

        public override IEvent progress 
        {
            get 
            {
                CommonProcessEvent evt = new CommonProcessEvent();
                evt.GroupProcessName = GroupProcessName;
                evt.ProcessName = processName;

                // Integer percentage: with 10 requested and 3 started, 3 * 100 / 10 = 30. Because
                // updateLoad is non-zero only after an item has been taken from the list, the list
                // cannot be empty at the division.
                if (updatesList != null && updateLoad != 0)
                    evt.Progress = updateLoad * 100 / updatesList.Count;
                else
                    evt.Progress = 0;
                return evt;
            }
        }
        public override string GroupProcessName
        {
            get { return groupProcessName; }
        }

        public override string processName
        {
            get { return ProcessName; }
        }
        public override void PreProcess()
        {
            updatesList = session.UpdateRequest;
        }
        public override void PostProcess()
        {
                session.UpdateResponse = updatesResponse;
                // Resets the static flags so a later run does not start with the connector or
                // mapped-drive state left by this one.
                UNCAuthenticator.ConnectFromConnector = false;
                UNCAuthenticator.ConnectFromMapDrv = false;
        }
       
		/// <summary>
		/// Main method of the process which is responsible for downloading the package from the specified location.
		/// </summary>
		public override void Start() 
		{
            Update update = new Update();            
            DataBase dbResult = DataBase.Instance;
            updatesResponse = new ArrayList();

            string imgCmd = String.Empty;


            foreach (Update u in updatesList)
            {
                // Cancel takes effect only between updates, and the exception is thrown outside
                // the try so the per-update catch does not absorb it.
                if (cancel)
                {
                    tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Warning, "The user was cancel the operation");
                    throw new UserCancelException("The user was cancel the operation");
                }

                updateLoad++;

                try
                {                    
                    // Builds the update from its descriptor file at LocalPath plus FileName, then
                    // copies the location, server and license settings over from the request
                    // entry.
                    update = new Update(u.LocalPath + u.FileName);                   
                    update.LocalPath = u.LocalPath;
                    update.ServerURL = u.ServerURL;
                    update.RepositoryLocation = u.RepositoryLocation;
                    update.DisplayLicense = u.DisplayLicense;

					// Any of the four lists may be null on its own, which RenameFiles handles.
					if (update.Package.Files != null)
					{
						RenameFiles(update.Package.Files.Installers);
						RenameFiles(update.Package.Files.Licenses);
						RenameFiles(update.Package.Files.Readmes);
						RenameFiles(update.Package.Files.Externals);
					}
                    string schemaPath;
					// Versions 200 and 229 both use the 2.29 schema and mark the package
					// compatible, while 230 and 230X use their own schemas and mark it not
					// compatible. Upper-casing means 230x matches 230X. Any other version throws,
					// so the catch logs it and the update is skipped.
					switch (update.Package.PCDDescriptorVersion.ToUpper())
					{
						case "200":
							schemaPath = SCHEMA229;
							update.Package.compatiblePackage = true;
							break;

						case "229":
							schemaPath = SCHEMA229;
							update.Package.compatiblePackage = true;
							break;
						case "230":
							schemaPath = SCHEMA230;
							update.Package.compatiblePackage = false;
							break;
					
						case "230X":
							schemaPath = SCHEMA230X;
							update.Package.compatiblePackage = false;
							break;

						default:
							throw new Exception ("Error PCDDescriptor Version in the update with local path = " + 
								 update.LocalPath + "  and file name = " + update.FileName);
					}

                    if (!PackageProcessor.ValidateDescriptor(update.LocalPath + u.FileName,
                     EnvironmentManager.InstallDirectory +  schemaPath))
                   {
                       throw new Exception("Error validating the update with local path = " +
                            update.LocalPath + "  and file name = " + update.FileName);
                   }

					// Any server URL starting with HTTP in any letter case, HTTPS included, means
					// a support-center repository, and no file checks are made.
					if (update.ServerURL.ToUpper().StartsWith("HTTP"))
					{
						update.RepositoryType = RepositoryTypes.SUPPORTCENTER;
					}
					else
					{
                        // GET THE KEY FOR INSTALL SERVER URL
                        if (sfolderDelegate != null)
                            sfolderDelegate(update.ServerURL);

						// Driver-upgrade packages count as local without their installer files
						// being checked.
						if (update.Package.Severity.Equals(SeverityType.driver_upgrade))
							update.RepositoryType = RepositoryTypes.LOCAL;
						else
						{
							// Starts true, so an update with no installer files counts as local.
							bool IsLocal = true;

							foreach (FileToDownloadBean file in update.GetInstallerFiles())
							{
								string path = file.ServerPath;

								// With the connector active and no mapped drive, the path is cut
								// back to its folder by dropping the last backslash segment and
								// keeping a trailing separator, so a\b\setup.exe becomes a\b\. A
								// failed disk-space query there falls back to a direct UNC
								// connect.
								if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
								{
									string[] spath = path.Split('\\');
									StringBuilder fpath = new StringBuilder();
									for (int i = 0; i < spath.Length-1; i++) 
									{
										fpath.Append(spath[i]);
										fpath.Append(Path.DirectorySeparatorChar);
									}
									string psecurepath = fpath.ToString();
									
									UNCRemoting.Connector connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
									connector.DoEvent(UNCRemoting.UNCAction.DiskSpaceLeft, psecurepath);
									UNCRemoting.GeneralStatus generalStatus = (UNCRemoting.GeneralStatus)connector.Current;
									
									if ( !generalStatus.IsSuccess ) 
									{
										tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info,  "Can not connect to share folder via UNCServer " + psecurepath + ", try to use UNC.");
										IUncAuthenticator gAuthenticator = new TvsuUNCAuthenticator();
										gAuthenticator.Connect(psecurepath);
									}
								}
								else if (!Directory.Exists(Path.GetDirectoryName(path)))
								{
									// Without the connector, a folder that cannot be seen directly
									// gets a UNC connect before the file test below.
									tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info,  "Can not open " + path + ", try to use UNC.");
									IUncAuthenticator gAuthenticator = new TvsuUNCAuthenticator();
									gAuthenticator.Connect(Path.GetDirectoryName(path));
								}
								
								// Through the connector, the Open result decides whether the file
								// is present. Otherwise File.Exists decides. The first file not
								// found stops the loop and marks the update as not local.
								if (UNCAuthenticator.ConnectFromConnector && !UNCAuthenticator.ConnectFromMapDrv)
								{
									UNCRemoting.Connector connector = UNCAuthenticator.UNCConnector;
									connector.DoEvent(UNCRemoting.UNCAction.Open, path);
									UNCRemoting.GeneralStatus generalStatus = (UNCRemoting.GeneralStatus)connector.Current;
									
									IsLocal = generalStatus.IsSuccess;
									tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info,  "Can not open " + path + " with UNCServer.");
									if (IsLocal)
										continue;
									else
										break;
								}
								else if (!File.Exists(path))
								{
									IsLocal = false;
									tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info,  "Can not open " + path );
									break;
								}

							}

							if (IsLocal)
							{
								update.RepositoryType = RepositoryTypes.LOCAL;
							}
							else
							{
								// Verify if preload repository
								
								InstallCommands iCmd = update.GetInstallCommands;
								imgCmd = String.Empty;

                                if (iCmd != null)
								{
									// For selfinstall packages the INF file is the name checked;
									// for other types it is the install command line.
									if (update.Package.Install.Type == InstallType.selfinstall) // RFE 96402
										imgCmd = iCmd.InfFile;
									else
										imgCmd = iCmd.InstallCommand;
								}

								// Sets the process-wide current directory so the relative names
								// tested by CmdFileExist resolve against the server URL.
								System.Environment.CurrentDirectory = update.ServerURL;

								// An update whose installers are neither all present nor found as
								// a preload command file throws here and is skipped by the catch.
								if (CmdFileExist (imgCmd) )
									update.RepositoryType = RepositoryTypes.PRELOAD;
								else
									throw new Exception ("Error validating the update with local path = " + 
										update.LocalPath + "  and file name = " + update.FileName + ", the update is not LOCAL or PRELOAD.") ;

							}
						}
					}
				
                    // Only updates that reach this point are added to both the response and the
                    // database.
                    update.XMLFileSize = u.XMLFileSize;
                    updatesResponse.Add(update);

					dbResult.Add(update);					

				} 
				catch(Exception e1)
				{
                    tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info,  "Getting the file " + e1.Message);
                    // Only this connection failure, matched by its exact message, is rethrown;
                    // every other error is logged and the loop moves on to the next update.
                    if (e1 is ConnectionFailureException && e1.Message == "Unable to access local repository")
						throw e1;
				}
			}			
		}


		/// <summary>
		/// Lowercases any file name that has an upper-case letter, for example Setup.EXE becomes
		/// setup.exe, and logs each rename. A null list is only logged.
		/// </summary>
		private void RenameFiles(FileList list) {
			if (list != null) {
				foreach (FileElement f in list) 
				{					
					if (string.Compare(f.Name, f.Name.ToLower(), false) != 0)
					{
						f.Name = f.Name.ToLower();
						tvsuLogger.Info ("Renaming the files: " + (list.Type).ToString() + " successfully.");

					}
				}
			} 
			else 
				tvsuLogger.Info ("The list is not exist.");
		}

		/// <summary>
		/// Cancel the background process. 
		/// </summary>
		public override void Cancel() 
		{
            // Only sets the flag; Start checks it before its next update.
            cancel = true;
		}

		/// <summary>
		/// Verify that the file is located either in the local or in the server path.
		/// </summary>
		/// <param name="cmdLine">The file to be detected</param>
		/// <returns>true if the file is detected or false otherwise</returns>
		private bool CmdFileExist(string cmdLine) 
		{
			// Splits on spaces and commas and tests the first token as given and with .exe, .com
			// and .bat appended, so "setup /s" checks setup, setup.exe, setup.com and setup.bat.
			// Failing that, any later token that names an existing file also counts.
			char[] separators = new char[]{' ',','};
			string[] fileName = cmdLine.Split(separators);

			string exeFile = String.Format("{0}.exe", fileName[0]);
			string comFile = String.Format("{0}.com", fileName[0]);
			string batFile = String.Format("{0}.bat", fileName[0]);

			if (File.Exists(fileName[0]) || 
				File.Exists(exeFile)		|| 
				File.Exists(comFile)		|| 
				File.Exists(batFile)	) 
				return true;

			if (fileName.Length > 1)
			{
				for (int i=1; i<fileName.Length; i++)
				{
					if (File.Exists(fileName[i])) 
						return true;
				}
			}
	
			return false;
		}

		/// <summary>
		/// Stand-alone entry point that asks the SDK singleton for system properties and then for
		/// applicable updates, passing nulls.
		/// </summary>
		public static void Main() {
            Tvsu.Sdk.SuSdk suSdk = Tvsu.Sdk.SuSdk.Instance;
            suSdk.GetSystemProperties();
            suSdk.GetApplicableUpdates(null, null);
		}
	}
}
