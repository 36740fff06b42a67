/*
 * Finds update descriptors in a local repository and turns them into Update entries for the
 * session. PreProcess resolves the configured location into shareName, expanding a %XMEDIA% or
 * %ANYDRV% prefix by probing drives through WMI. Start connects to that share, starts a thread on
 * LaunchEgather and queries descriptors matching the machine's MTM, QOS and language. PostProcess
 * converts those descriptors into Update objects stored in session.UpdateResponse. The three calls
 * must run in that order, because Start reads shareName and PostProcess reads descriptors. Cancel
 * only sets a flag, and IsFinished throws UserCancelException at its next check between steps.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Management;

using Telrevex.Helpcenter.Quest;
using Telrevex.XmlPackageProcessor;
using Tvsu.Beans;
using Tvsu.Sdk.Event;
using Tvsu.Environment;
using Telrevex.Helpcenter.LocalRepository;
using Tvsu.Util.Log;
using Tvsu.UNC_Authenticator;
using Telrevex.UNC_Authenticator;
using Telrevex.LocalRepositoryDatabase;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Index the local repository that is specified in the configuration file
	/// </summary>
	public class HelpCenterIndexRepositoryProcess : AbstractProcess
	{
		private static EnvironmentManager env = EnvironmentManager.Instance;
		private static TvsuLogger logger =  TvsuLogger.Instance;
		/// <summary>
		/// Local folder under the app data folder; PostProcess gives each update its own subfolder
		/// here as LocalPath.
		/// </summary>
		private static string TEMP_FOLDER = EnvironmentManager.GetAppDataFolder() + @"session\Repository\";
		private const string PROCESS_NAME = "HelpCenterIndexRepositoryProcess";
		private const string GROUP_PROCESS_NAME = "HelpCenterGroup";
		
		private const string DOUBLE_SLASH = @"\\";
		private string shareName ;
		/// <summary>
		/// Filled by _Start and read by PostProcess; it stays null if Start has not run, and
		/// PostProcess then reports an empty list.
		/// </summary>
		private Descriptor [] descriptors ;
		/// <summary>
		/// Set by Cancel and polled by IsFinished.
		/// </summary>
		private bool finished ;

		/// <summary>
		/// Connected to shareName in _Start and always disconnected in that method's finally block.
		/// </summary>
		IUncAuthenticator unc = new TvsuUNCAuthenticator();
		private string strRepLocation=null;
		private int indexRep=-1;
		private int totalReps=-1;
		private searchingFolderDelegate sfolderDelegate=null;

		/// <summary>
		/// nIndex and nTotal are only copied into progress events; strLocation may carry a %XMEDIA%
		/// or %ANYDRV% prefix that PreProcess expands; sfDelegate may be null.
		/// </summary>
		public HelpCenterIndexRepositoryProcess(int nIndex, int nTotal, string strLocation, searchingFolderDelegate sfDelegate)
		{
			indexRep = nIndex;
			totalReps = nTotal;
			strRepLocation = strLocation;
			this.sfolderDelegate = sfDelegate;
		}

		public HelpCenterIndexRepositoryProcess()
		{}

		/// <summary>
		/// Builds a fresh event on each read, joining the database manager's overall progress with
		/// the folder RepositoryFolderSearch is scanning right now.
		/// </summary>
		public override IEvent progress{
			get{		

				SearchLocalProcessEvent sl=new SearchLocalProcessEvent();
				sl.Progress = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Progress();
				sl.ProcessName = processName;
				sl.GroupProcessName = GroupProcessName;
				sl.indexRep = indexRep;
				sl.totalReps = totalReps;
				sl.CurrentLocalRepository = strRepLocation;
				sl.CurrentSearchingFolder = RepositoryFolderSearch.CurrentSearchingFolder;
				

				return sl;
			}
		}

		/// <summary>
		/// Get the share directory thar contains the local repository from the environment
		/// </summary>
		public override void PreProcess()
		{
			IsFinished();
			try
			{
				// this wasn't set when cli call de index process
				Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Logger = logger.Logger;
				// shareName becomes either strRepLocation unchanged or the first drive path found
				// to hold descriptors.
				shareName = SearchLocalRepository(this.strRepLocation);
				logger.Logger.Log(Telrevex.Util.Log.Level.Info,"'Share name' to use: "+shareName);
				IsFinished();
				if(sfolderDelegate!=null){
					// The delegate is called once with null and then handed to
					// RepositoryFolderSearch, so it keeps receiving folder updates during later
					// searches.
					sfolderDelegate.Invoke(null);
					RepositoryFolderSearch.sfolderDelegate = sfolderDelegate;
				}
			}
			catch (Exception ex)
			{
				logger.Logger.Log(Telrevex.Util.Log.Level.Severe,"It wasn't possible to get the local repository share name, throwing exception...");
				// Every failure in the try block is rewrapped, so a cancel detected by the
				// IsFinished check inside it surfaces as LocalRepositoryDatabaseException rather
				// than UserCancelException.
				throw new LocalRepositoryDatabaseException(ex.Message, ex);
			}
			IsFinished();
		}
		
		/// <summary>
		/// A location without a recognised prefix is returned with its original casing. A prefixed
		/// location is tried on each qualifying drive in turn, and the first drive whose path
		/// yields at least one descriptor wins; if none does, the method throws.
		/// </summary>
		protected string SearchLocalRepository(string strOriginalLocation)
		{
			string strRetVal = strOriginalLocation;
			string XMEDIA = "%XMEDIA%";
			string ANYDRV = "%ANYDRV%";
			// The prefix test and the suffix both come from this upper-cased copy, so an expanded
			// path is returned in upper case.
			strOriginalLocation = strOriginalLocation.ToUpper();

			if(strOriginalLocation.StartsWith(XMEDIA) || strOriginalLocation.StartsWith(ANYDRV))
			{
				string suffix=strOriginalLocation;
				string absolutePath=null;
				// For example, "%ANYDRV%\Repo" gives the suffix "\REPO", which on drive "D:"
				// becomes "D:\REPO".
				suffix = suffix.Replace(XMEDIA, "");
				suffix = suffix.Replace(ANYDRV, "");

				bool bAll =  strOriginalLocation.StartsWith(ANYDRV);

				if(!bAll)
					logger.Logger.Log(Telrevex.Util.Log.Level.Info,"The XMEDIA systrem variables is used, the application will start searching the local repository from all removable drives.");
				else
					logger.Logger.Log(Telrevex.Util.Log.Level.Info,"The ANYDRV systrem variables is used, the application will start searching the local repository from all drives.");

	
				// WMI DriveType 2 is removable, 3 is a local disk and 5 is a compact disc; network
				// and RAM drives are never probed.
				SelectQuery query = new SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 OR DriveType=3 OR DriveType=5");
				
				bool found=false;
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
				foreach (ManagementObject disk in searcher.Get()) 
				{
					string device = disk["DeviceID"].ToString().Trim();
					if (device.Length != 0)
					{
						// Check if the device is USB.
						bool bUSB = false;
						// A local disk counts as removable only if one of its partitions sits on a
						// physical drive reporting InterfaceType USB or 1394. Drive types 2 and 5
						// always count, so under %XMEDIA% internal fixed disks are skipped.
						if (disk["DriveType"].ToString() == "3") // local disk
						{
							foreach (ManagementObject part in new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + disk["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition").Get()) 
							{
								foreach(ManagementObject asoc in new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + part["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition").Get())
								{
									if( (asoc["InterfaceType"].ToString().ToUpper()=="USB") || 
										(asoc["InterfaceType"].ToString().ToUpper()=="1394"))
									{
										bUSB = true;
										break;
									}
								}
								if(bUSB)
									break;
							}
						}
						else
							bUSB = true;

						try
						{
							if(bAll || bUSB)
							{
								absolutePath = device + suffix;

								// A drive that cannot be read, or that throws, is passed over by
								// the empty catch and the search moves on to the next drive.
								Descriptor [] tmpDescriptors = LocalRepositoryDatabaseManager.GetDescriptors(absolutePath, null/*mtm*/, null/*brand*/, null/*language*/, null/*os*/, true);
								if(tmpDescriptors!= null && tmpDescriptors.Length > 0)
								{
									found = true;
									// Stops at the first drive with descriptors, so absolutePath
									// keeps that drive's path; on other drives it is overwritten
									// but never used unless found is set.
									break;
								}
							}
						}
						catch(System.Exception)			
						{
							// Not found or not accessible. Continuing searching.
						}
					}
				}

				if(found)
					strRetVal = absolutePath;
				else
				{
					// All removable disks didn't have the valid local repository.
					string strMsg;
					// The message depends only on which prefix was used: removable disks for
					// %XMEDIA%, local disks for %ANYDRV%.
					if(strOriginalLocation.StartsWith(XMEDIA)) 
						strMsg = "All removable disks ";
					else
						strMsg = "All local disks ";
					strMsg+= "didn't have the valid local repository,  an exception is going to be thrown";
					logger.Logger.Log(Telrevex.Util.Log.Level.Severe, strMsg);
					throw  new LocalRepositoryDatabaseException(strMsg);
				}
			}

			return strRetVal;
		}

		/// <summary>
		/// Produces one Update per descriptor that converts without error; with no descriptors,
		/// session.UpdateResponse is set to an empty list.
		/// </summary>
		public override void PostProcess()
		{
			IsFinished();
			ArrayList updates = new ArrayList();
			if (this.descriptors == null || descriptors.Length == 0)
			{
				this.session.UpdateResponse = updates;
				return;
			}
			for (int i=0; i<this.descriptors.Length; i++)
			{
				IsFinished();
				Update anUpdate = new Update();

				Descriptor descriptor = descriptors[i];
				try
				{
					// One trailing backslash is removed from shareName before the directory part
					// of the descriptor's Url is appended. For example, share "D:\REPO\" and Url
					// "\pkg1\pkg1.xml" give ServerURL "D:\REPO\pkg1\".
					string sharePath = (this.shareName.EndsWith(@"\") ? this.shareName.Substring(0,this.shareName.Length - 1) : this.shareName);
					anUpdate.ServerURL = sharePath + descriptor.Url.Substring(0,descriptor.Url.LastIndexOf("\\") + 1);
					anUpdate.FileName = descriptor.FileName;
					anUpdate.RepositoryLocation = this.strRepLocation;
					string [] urlParts = descriptor.Url.Split('\\');
					// The second-to-last Url segment is the folder holding the file:
					// "\pkg1\pkg1.xml" splits into "", "pkg1" and "pkg1.xml", giving TEMP_FOLDER +
					// "pkg1\". A Url without a backslash throws here, and the catch below then
					// skips that update.
					anUpdate.LocalPath = TEMP_FOLDER + urlParts[urlParts.Length-2] + @"\";
					logger.Logger.Log(Telrevex.Util.Log.Level.Fine,"Update info-> Url:" + anUpdate.ServerURL + ", File name: " + anUpdate.FileName + " ,Local path: " + anUpdate.LocalPath);
					// DisplayLicense is changed only when the descriptor's value compares equal to
					// "NotDisplay"; otherwise the Update keeps whatever default it has.
					if(Telrevex.Util.StringUtilities.Compare("NotDisplay", descriptor.DisplayLicense, true))
					{
						anUpdate.DisplayLicense = false;
					}
					updates.Add(anUpdate);
				}
				catch(Exception e)
				{
					// A descriptor that fails is logged and left out; the loop carries on with the
					// others.
					logger.Logger.Log(Telrevex.Util.Log.Level.Severe,"An error occured while processing the current update-> " + anUpdate.ServerURL + anUpdate.FileName,e);
				}
			}
			IsFinished();
			this.session.UpdateResponse = updates;
		}

        public override void Start()
        {
			IsFinished();
            _Start();
			IsFinished();
        }

        /// <summary>
        /// A blank share name is rejected with ConnectionFailureException. Any exception is logged
        /// and rethrown, and the share is disconnected in every case.
        /// </summary>
        private void _Start()
        {
			try
			{
				if (this.shareName.Trim() != String.Empty)
				{
					IsFinished();
					unc.Connect(this.shareName);
					// The Egather thread is started and never joined, so it runs alongside the
					// descriptor query and may outlive this method.
					Thread t = new Thread(new ThreadStart(this.LaunchEgather));
					IsFinished();
					t.Name = "Tvsu.Engine.Process.HelpCenterIndexRepositoryProcess._Start()";
					t.Start();
					IsFinished();
					
					// this wasn't set when cli call de index process
					Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Logger = logger.Logger;
					// An MTM of exactly five characters is passed whole; any other length is cut
					// to its first four, so "ABCDEFG" becomes "ABCD". An MTM shorter than four
					// characters makes Substring throw.
					if(env.MTM.Length==5)
						this.descriptors = LocalRepositoryDatabaseManager.GetDescriptors(this.shareName, env.MTM, env.QOS, env.QOSLang, "");
					else
						this.descriptors = LocalRepositoryDatabaseManager.GetDescriptors(this.shareName, env.MTM.Substring(0,4), env.QOS, env.QOSLang, "");
					IsFinished();
				}
				else
				{
					throw new ConnectionFailureException("An empty string was provided for the repository location, it is not possible to connect to such share");
				}
			}
			catch(Exception ex)
			{
				logger.Logger.Log(Telrevex.Util.Log.Level.Severe,"An enception ocurred while getting the candidate updates list from the local repository");
				throw ex;
			}
			finally
			{
				// Runs even when Connect was never reached, for example when the share name is
				// blank.
				unc.Disconnect();
			}
        }

        #region  Properties
        public override string processName
        {
            get
            {
                return HelpCenterIndexRepositoryProcess.PROCESS_NAME;
            }
        }

		public override string GroupProcessName
		{
			get
			{
				return HelpCenterIndexRepositoryProcess.GROUP_PROCESS_NAME;
			}
        }
        #endregion

		private void LaunchEgather()
		{
			logger.Logger.Log(Telrevex.Util.Log.Level.Info,"Launching Egather");
			Tvsu.Egather.EgatherParser egather = Tvsu.Egather.EgatherManager.Egather;
		}
		/// <summary>
		/// Nothing stops at once; the process ends with UserCancelException at the next IsFinished
		/// check.
		/// </summary>
		public override void Cancel()
		{
			finished = true;
		}
		private void IsFinished()
		{
			if (finished)
			{
				throw new UserCancelException("HelpCenter Index Repository Process cancelled.");
			}
		}
		/// <summary>
		/// Runs the three phases in their required order on a new Session, using the parameterless
		/// constructor.
		/// </summary>
		public static void Main()
		{
			HelpCenterIndexRepositoryProcess _process = new HelpCenterIndexRepositoryProcess();
			_process.session = new Session();
			_process.PreProcess();
			_process.Start();
			_process.PostProcess();
			Console.ReadLine();
		}
	}
}
