/*
 * Turns a share path (a local folder, a UNC path, or a drive letter mapped to a network share)
 * into an accessible location by running the external mapdrv tool with connect, store and
 * disconnect arguments, and by asking a remoting connector on localhost when mapdrv isn't enough.
 * Connect drives the flow: on import it resolves mapped drives through WMI and looks for a
 * matching registry entry under HKLM; then DriveToUncFormat decides between local and remote; then
 * it either connects with given credentials or retries with a login dialog on an STA thread. The
 * static flags, the status table and savePassword are shared by every instance in the process.
 * Each failure in Connect records the uppercased path in EnvironmentUtilities.FailedRepository
 * before throwing ConnectionFailureException. Logger has to be assigned before Connect, since the
 * logging calls don't check it for null.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;
using System.Xml.Serialization;
using System.Management;
using System.Windows.Threading;

using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;
using System.Windows.Forms;

namespace Telrevex.UNC_Authenticator
{
	public class UNCAuthenticator : IUncAuthenticator
	{
		/// <summary>
		/// These fragments are joined by plain concatenation, so their leading and trailing spaces
		/// are the only separators; for example CONNECT_ARG + "app" + SILENT_MODE_ARG gives
		/// "/connect app /s".
		/// </summary>
		private const String CONNECT_ARG = "/connect ";
		private const String STORE_ARG= "/store ";
		private const String USER_ARG = " /user ";
		private const String PASSWORD_ARG = " /pwd ";
		private const String UNC_ARG = " /unc ";
		private const String DISCONNECT_ARG = "/disconnect ";
		private const String SILENT_MODE_ARG = " /s";
		private const String TIMEOUT =	" /timeout ";
		private const string DOUBLE_SLASH = @"\\";
		/// <summary>
		/// Public and static, so one value is sent as the /timeout argument by every instance's
		/// connect and store commands.
		/// </summary>
		public static string timeOut = "30";

		private const string registryString = @"software\Evritra\MND\";

		/// <summary>
		/// Run with UseShellExecute off; InstallDirectory prepends a folder to this name.
		/// </summary>
		private String MAPDRV = "mapdrv";
		
		/// <summary>
		/// Static, so they describe the most recent connection made by any instance: through the
		/// remoting connector or through mapdrv.
		/// </summary>
		private static bool connectFromConnector = false;
		private static bool connectFromMapDrv = false;
		
		/// <summary>
		/// Shares that the remoting connector reported as connected; each share is added once, with
		/// the value true.
		/// </summary>
		private static Hashtable connectStatusTable = new Hashtable();

		private ILogger logger;
		private string appName;
		private string shareName;
		private IWindowsServiceCommandExecutor commandExecutor;
		private bool isRemoteFolder;
		/// <summary>
		/// The dialog loop runs while TryFlag &lt;= maxAttempts, so with 3 it calls _Connect up to
		/// 4 times and shows the dialog up to 3 times (only while TryFlag &lt; 3).
		/// </summary>
		private int maxAttempts = 3;
		private String userName;
		private String password;
		/// <summary>
		/// Static and only ever set to false in Connect, so one unchecked save-password box affects
		/// Shutdown for every instance afterwards.
		/// </summary>
		private static bool savePassword = true;
		private bool showDialog = true;
		/// <summary>
		/// subKeyList holds the subkey names read from HKLM, and possibleList holds those whose
		/// values match shareName; Connect clears both before the import lookup.
		/// </summary>
		private ArrayList subKeyList = new ArrayList();
		private ArrayList possibleList = new ArrayList();
		private bool runFromImport = false;
		/// <summary>
		/// Static, and DriveToUncFormat assigns it only in some branches, so its value can carry
		/// over from an earlier Connect on any instance; Connect returns early while it is true.
		/// </summary>
		private static bool thisMachine = false;
		private Icon icon;
		
		#region Dialog instance variables
		private string dialogTitle;
		private string dialogHeading;
		private string dialogUser;
		private string dialogPassword;
		private string dialogSavePassword;
		private string dialogOk;
		private string dialogCancel;

		/// <summary>
		/// Written by LoadDialog on the dialog thread and read by Connect after Join returns.
		/// </summary>
		private LoginInfo loginInfo;
		#endregion

		/// <param name="appName">application key name that the authentication gonna be performed</param>
		public UNCAuthenticator(string appName, string shareName)
		{
			this.appName = appName;
			this.shareName = shareName;
			
			if( this.appName == null )
			{
				throw new NullReferenceApplicationIDException("Application name can not be null");
			}
			
			if( this.shareName == null || this.shareName.Equals(""))
			{
				throw new ConnectionFailureException("Share name can not be null or empty");
			}
		}

		/// <summary>
		/// Turns the dialog off, so Connect takes the credential branch; an empty user name or
		/// password there falls back to a plain connect with whatever entry mapdrv already holds.
		/// </summary>
		public UNCAuthenticator(string appName, string shareName, string userName, string password)
		{
			this.appName = appName;
			this.shareName = shareName;
			this.userName = userName;
			this.password = password;
			this.showDialog = false;

			
			if( this.appName == null )
			{
				throw new NullReferenceApplicationIDException("Application name can not be null");
			}
			
			if( this.shareName == null || this.shareName.Equals(""))
			{
				throw new ConnectionFailureException("Share name can not be null or empty");
			}
		}

		public bool RunFromImport
		{
			get{ return this.runFromImport;}
			set{this.runFromImport = value;}
		}
		/// <summary>
		/// Returns without copying when the new name is empty; otherwise it creates (or opens) the
		/// destination under the same parent and copies the whole source tree into it.
		/// </summary>
		private void CopyKey(RegistryKey parentKey,
			string keyNameToCopy,
			string newKeyName)
		{
			// Create new key.
			if(newKeyName == null || newKeyName.Length == 0)
				return;
			RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

			// Open the sourceKey we are copying.
			RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);

			RecurseCopyKey(sourceKey, destinationKey);
		}
		/// <summary>
		/// Depth-first: the values at this level go first, overwriting same-named values in the
		/// destination, and then each subkey is created or opened and copied the same way.
		/// </summary>
		private void RecurseCopyKey(RegistryKey sourceKey,
			RegistryKey destinationKey)
		{
			// Copy all the values.
			foreach (string valueName in sourceKey.GetValueNames())
			{
				object objValue = sourceKey.GetValue(valueName);
				destinationKey.SetValue(valueName, objValue);
			}

			// For Each subKey 
			// Create a new subKey in destinationKey 
			// Call myself 
			foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
			{
				RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
				RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
				this.RecurseCopyKey(sourceSubKey, destSubKey);
			}
		}

		/// <summary>
		/// Every entry now in subKeyList is checked, including any left from an earlier call, which
		/// is why Connect clears the list first.
		/// </summary>
		private void GetSubKeys( RegistryKey SubKey)
		{
			subKeyList.AddRange(SubKey.GetSubKeyNames());
			for( int i = 0; i < subKeyList.Count; i++ )
			{
				DisplaySubKey( (String)subKeyList[i], this.shareName );
			}

		}
		/// <summary>
		/// Matching ignores case on both sides, so "\\srv\Share" matches "\\SRV\SHARE"; the first
		/// matching value adds subKey once and stops the scan.
		/// </summary>
		private void DisplaySubKey( String subKey , String compare)
		{
			RegistryKey AppKey = Registry.LocalMachine;
			AppKey = AppKey.OpenSubKey(registryString+subKey);
			string uncStr;
			string[] valueNames = AppKey.GetValueNames();
			foreach(string valueName in valueNames)
			{
				uncStr = AppKey.GetValue(valueName) as string;
				if(uncStr.ToUpper() == compare.ToUpper())
				{
					possibleList.Add(subKey);
					break;
				}
			}
		}
		/// <summary>
		/// set the share name
		/// </summary>
		public string ShareName
		{
			set{ this.shareName = value; }
		}
		public static bool ConnectFromConnector
		{
			get {return connectFromConnector;}
			set {connectFromConnector = value;}
		}
		public static Hashtable ConnectStatusTable
		{
			get {return connectStatusTable;}
		}
		public static bool ConnectFromMapDrv
		{
			get {return connectFromMapDrv;}
			set {connectFromMapDrv = value;}
		}

		/// <summary>
		/// A new remoting proxy is built on every get, because the local variable is always null at
		/// the check. The channel cast throws unless a TcpClientChannel named "tvsuuncchannel" is
		/// registered, and any exception yields null.
		/// </summary>
		public static UNCRemoting.Connector UNCConnector
		{
			get
			{
				UNCRemoting.Connector uncConnector = null;
				try
				{
					if (uncConnector == null) 
					{
						// Check to be sure a channel was created already
						TcpClientChannel c = (TcpClientChannel)ChannelServices.GetChannel("tvsuuncchannel");
						uncConnector = (UNCRemoting.Connector)Activator.GetObject(typeof(UNCRemoting.Connector), "tcp://localhost:20050/Connector");
					}
				}
				catch(Exception)
				{
				}

				return uncConnector;
			}
		}

		/// <summary>
		/// Import only. Paths that are too short or already UNC are left alone. Otherwise the first
		/// two characters are matched against WMI logical disks of DriveType 4 (network drive).
		/// Example: "Z: \data" with Z mapped to "\\srv\share" trims to "\data" and becomes
		/// "\\srv\share\data"; "Z:data" also gains a backslash. Errors are logged and shareName is
		/// left unchanged.
		/// </summary>
		private void GetNetWorkSharePath()
		{
			if(shareName == null || shareName.Length < 2)
				return;
			// first shareName may be the local machine folder or network folder
			if(shareName.StartsWith(DOUBLE_SLASH))
				return;
			string tempMapDriveStr = shareName.Substring(0, 2);
			string leftStr = shareName.Substring(2, shareName.Length - 2);
			leftStr = leftStr.Trim();
			
			string caption= null;
			int driveType = -1;
			try
			{
				ConnectionOptions coOptions = new ConnectionOptions();
			
				ManagementScope ms = new ManagementScope("\\\\localhost", coOptions);
				ObjectQuery oQuery = new ObjectQuery("select Caption, DriveType from Win32_LogicalDisk");
				ManagementObjectSearcher mosearcher = new ManagementObjectSearcher(ms, oQuery);
            
				ManagementObjectCollection moc = mosearcher.Get();
			
				foreach(ManagementObject mo in moc)
				{
					caption = mo["Caption"].ToString();
					driveType = int.Parse(mo["DriveType"].ToString());

					logger.Log(Level.Info, "Drive Name: " + caption + ", drive type: " + driveType);

					if(driveType == 4 && caption.ToUpper() == tempMapDriveStr.ToUpper() )
					{
						// map drive to technical network drive, dirvername.domainname
						shareName = UNCUtilities.GetVolumeUNC(tempMapDriveStr);

						if(leftStr.StartsWith(@"\"))
						{
							shareName += leftStr;
						}
                        else
							shareName = shareName + @"\" + leftStr;
						logger.Log(Level.Info, "The orginal mapped drive is: " + tempMapDriveStr + ", the new share path is: " + shareName);
						break;
					}
				}
			}
			catch(Exception e)
			{ 
				logger.Log(Level.Severe, "Can not resolve mapped drive to UNC path, Error -> " + e.Message);
			}
			
		}
		/// <summary>
		/// A null proxy or a remoting error lands in the catch and gives false. On success
		/// thisMachine becomes true, so later Connect calls on any instance return early.
		/// </summary>
		private bool ConnectWithUNCServer()
		{

			UNCRemoting.Connector connector = UNCConnector;
			
			try
			{
				connector.DoEvent(UNCRemoting.UNCAction.Connect, shareName);
				UNCRemoting.GeneralStatus connectStatus = (UNCRemoting.GeneralStatus)connector.Current;
				
				if(connectStatus.IsSuccess)
				{
					connectFromMapDrv = false;
					connectFromConnector = true;
					if( !connectStatusTable.Contains(shareName) )
					{
						connectStatusTable.Add(shareName,true);
					}
					thisMachine = true;
				}
				else
				{
					connectFromMapDrv = true;
					connectFromConnector = false;
					thisMachine = false;
				}
			
				logger.Log(Level.Info, "the share folder is in remote machine\n\rconnectFromConnector = " + connectFromConnector.ToString() 
										+ "\n\rconnectFromMapDrv = " + connectFromMapDrv.ToString()
				);
			}
			catch( Exception exc)
			{
				thisMachine = false;
				logger.Log(Level.Severe, "Create remoting channel is failed, error message: " + exc.Message);
			}
			
			return thisMachine;
		}

		/// <summary>
		/// Order matters: import resolution has to run before DriveToUncFormat so that a mapped
		/// drive already reads as UNC. After that the registry import, the credential branch or the
		/// dialog loop decides how mapdrv is called.
		/// </summary>
		public void Connect()
		{
			if( shareName == null || shareName.Equals("") )
			{	
				logger.Log(Level.Severe, "Share name set to null or empty");
				throw new ConnectionFailureException("Share name can not be null or empty");
			}
			if(runFromImport)
				GetNetWorkSharePath();
			
			//Transform a normal site address into a UNC address
			DriveToUncFormat();

			// An existing local folder, or an earlier connector success, needs no mapping.
			if( thisMachine )
			{
				connectFromConnector = false;
				connectFromMapDrv = false;
				logger.Log(Level.Info, "the share folder is in local machine\n\rconnectFromConnector = " + connectFromConnector.ToString() 
					+ "\n\rconnectFromMapDrv = " + connectFromMapDrv.ToString());
				return;
			}

			// ConnectedFlag starts nonzero so the dialog loop runs at least once.
			int TryFlag = 0, ConnectedFlag = 1, isUnableLocalShareName = 0;
			possibleList.Clear();
			subKeyList.Clear();
			RegistryKey AppKey = Registry.LocalMachine;
			// Opened writable because CopyKey creates subkeys under it; it is null when the key is
			// absent, and later uses check for that.
			AppKey = AppKey.OpenSubKey(registryString, true);
			// Each registry entry whose value equals the share is tried with "mapdrv /connect
			// <subkey> /s". The first exit code 0 copies that entry's settings under appName and
			// skips the dialog; if nothing matches, the dialog is used.
			if(runFromImport )
			{
				if(AppKey != null)
				{
					GetSubKeys(AppKey);
				}
				if(possibleList.Count == 0)
				{
					showDialog = true;
				}
				int intStatus = 1;
				bool flagShareCorrect = false;
				for( int i = 0; i < possibleList.Count; i++ )
				{
					flagShareCorrect = false;
					intStatus = ExecuteCommand(MAPDRV, CONNECT_ARG + possibleList[i].ToString() + SILENT_MODE_ARG);
					if(intStatus == 0)
					{
						if(AppKey != null)
							CopyKey(AppKey, possibleList[i].ToString(), appName);
						flagShareCorrect = true;
						showDialog = false;
						break;
					}
				}

				if(!flagShareCorrect )
				{
					showDialog = true;
				}
			}

			if( !showDialog )
			{
				// Outside import the connector is tried first, and success ends the call without
				// running mapdrv.
				if(!runFromImport && ConnectWithUNCServer())
					return;
				int exitCode = 0;
				if (userName == null || password == null  || userName.Equals("") || password.Equals("") ) 
				{
					exitCode = _Connect();

					if (exitCode != 0) 
					{
						// Failure key example: "\\srv\share\dir" becomes "\\SRV\SHARE\DIR\", and
						// GetDirectoryName gives back "\\SRV\SHARE\DIR".
						string tempPath = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + @"\");
						if(!EnvironmentUtilities.FailedRepository.ContainsKey(tempPath))
							EnvironmentUtilities.FailedRepository.Add(tempPath,tempPath);
						throw new ConnectionFailureException("Unable to access local repository");
					}
				}
				else 
				{
					StoreCredentials(userName,password);
					exitCode = _Connect();

					if (exitCode != 0) 
					{
						string tempPath = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + @"\");
						if(!EnvironmentUtilities.FailedRepository.ContainsKey(tempPath))
							EnvironmentUtilities.FailedRepository.Add(tempPath,tempPath);
						throw new ConnectionFailureException("Unable to access local repository");
					}
				}
			}
			else
			{
				// On each pass a mapdrv success copies the appName entry to "TMFDTEMPKEY" when the
				// key is open; whenever that branch isn't taken the connector is tried, and its
				// success returns at once.
				TryFlag = 0;
				while (TryFlag <= maxAttempts && ConnectedFlag != 0) 
				{
					ConnectedFlag = _Connect();
					isUnableLocalShareName = ConnectedFlag;
					if( ConnectedFlag == 0 && AppKey != null )
					{
						connectFromMapDrv = true;
						connectFromConnector = false;

						//Store new share name in Registry
						CopyKey( AppKey, appName, "TMFDTEMPKEY");
					}
					else if ( ConnectWithUNCServer()	)
					{
						return;
					}
					
					if (ConnectedFlag != 0 && TryFlag < maxAttempts) 
					{
						// A global switch that is separate from this instance's showDialog. The
						// dialog runs on its own STA thread because WinForms dialogs need one, and
						// Join blocks until it closes. A cancel stores nothing, and the loop still
						// retries.
						if(ConnectionSettings.ConnectionSettings.ShowDialog)
						{
							Thread thread = new Thread(new ThreadStart(LoadDialog));
							thread.SetApartmentState(ApartmentState.STA);
							thread.Start();
							thread.Join();

							if (!loginInfo.UserCanceled ) 
							{
								StoreCredentials(loginInfo.UserName, loginInfo.Password);
							}
						} 
						else 
						{
							logger.Log(Level.Severe,"Unable to access local repository");
							string tempPath = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + @"\");
							
							if(!EnvironmentUtilities.FailedRepository.ContainsKey(tempPath))
								EnvironmentUtilities.FailedRepository.Add(tempPath,tempPath);
							throw new ConnectionFailureException("Unable to access local repository");
						}
						
					}
					TryFlag++;
				}

				//save password user select
				if( loginInfo != null && !loginInfo.SavePassword )
					savePassword = false;

				// Reached only after maxAttempts + 1 failed _Connect calls.
				if (TryFlag > maxAttempts && ConnectedFlag != 0) 
				{
					logger.Log(Level.Severe,"Max Attemps reached");
					string tempPath = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + @"\");
					if(!EnvironmentUtilities.FailedRepository.ContainsKey(tempPath))
						EnvironmentUtilities.FailedRepository.Add(tempPath,tempPath);
					throw new ConnectionFailureException("Unable to access local repository");
				}
				
			}
		}

		//  Convert drive to UNC format
		private void DriveToUncFormat()
		{			
			// Reset on every call so that a local folder leaves it false, which makes _Connect
			// return 0 without running mapdrv.
			isRemoteFolder = false;
			string driveToResolve = "";
			if(Directory.Exists(shareName)) 
			{
				//  It is a local Folder not remote one.
				thisMachine = true;
				return;
			}

			//  Neither a UNC path nor a volume letter mapped to one
			if( !shareName.StartsWith(DOUBLE_SLASH) && (shareName.IndexOf(':') != 1 || UNCUtilities.GetVolumeUNC(shareName.Substring(0, 2)).Length == 0) ) 
			{
				logger.Log(Level.Severe, "This local folder doesn't exist:" + shareName);
				string tempPath = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + @"\");
				if(!EnvironmentUtilities.FailedRepository.ContainsKey(tempPath))
					EnvironmentUtilities.FailedRepository.Add(tempPath,tempPath);
				throw new ConnectionFailureException("This local folder doesn't exist:" + shareName);
			} 
			
			//  OK lets check if it is a UNC path
			if(shareName.StartsWith(DOUBLE_SLASH)) 
			{
				thisMachine = false;
				logger.Log(Level.Info, "Connecting to local repository at -> " + shareName);
				isRemoteFolder = true;

				return;
			}

			// look it up if we have a volume letter
			driveToResolve = shareName.Substring(0, 2);
			
			//  OK, so we can start and locate the UNC location.
			logger.Log(Level.Info, "Extracting UNC if available for -> " + driveToResolve);

			string volumeUNC = UNCUtilities.GetVolumeUNC(driveToResolve);

			//  Right we have a UNC entry for the drive.
			if(volumeUNC.Length != 0) 
			{
				logger.Log(Level.Info,"Volume letter solved to -> " + volumeUNC);

				//  If we have anything else like a subfolder after the drive we add it to the UNC
				shareName = volumeUNC + shareName.Substring(2);

				logger.Log(Level.Info,"Connecting to local repository at -> " + shareName);
				isRemoteFolder = true;
				
				return;
			} 

			//  This is the last chance for us to find a remote drive.
			driveToResolve = string.Format("{0}$",shareName.Substring(0, 1));

			isRemoteFolder = true;
		}
		
		/// <summary>
		/// Connects to another share (IUncAuthenticator)
		/// </summary>
		public void Connect(string shareName)
		{
			// Replaces the share for this instance, and then the full Connect flow runs against
			// it.
			this.shareName = shareName;
			Connect();
		}

		void IUncAuthenticator.Disconnect()
		{
			Disconnect();
		}

		public int Disconnect() 
		{ 
			// A local, non-UNC folder was never mapped, so there is nothing to undo and 0 is
			// reported. Otherwise the mapdrv entry is disconnected by appName, not by share.
			if( thisMachine && !shareName.StartsWith(DOUBLE_SLASH) )
				return 0;
			return ExecuteCommand(MAPDRV,DISCONNECT_ARG + appName);
		}
		public int StoreCredentials(String username, String password)
		{
			int index =0;
			string tmpStr="";
			
			// Indexes the last character, so shareName must be non-empty. One trailing backslash
			// is dropped, so "\\srv\share\" is sent as "\"\\srv\share\"".
			if(shareName[shareName.Length -1] == @"\"[0])
			{
				index = shareName.Length; 
				tmpStr = shareName.Substring(0, index-1 );
			}
			else
				tmpStr = shareName;
			
			string tmpShareName = "\"" + tmpStr + "\"";
			// Builds, for example, /store app /unc "\\srv\share" /user u /pwd p /timeout 30 /s,
			// and returns mapdrv's exit code, which Connect does not check.
			return ExecuteCommand(MAPDRV, STORE_ARG + appName + UNC_ARG + tmpShareName + USER_ARG + QuoteArgument(username) + PASSWORD_ARG + QuoteArgument(password) + TIMEOUT + timeOut + SILENT_MODE_ARG );
		}

		private static string QuoteArgument(string value)
		{
			// Null, empty, or values without a space, tab or quote pass through unchanged; an
			// empty password therefore adds nothing after /pwd.
			if (string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
				return value;
			// Follows the Windows command-line parsing rules: backslashes before a quote are
			// doubled and the quote is escaped, and trailing backslashes are doubled so they don't
			// escape the closing quote. Example: a"b c becomes "a\"b c".
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}

		private int _Connect()
		{
			int process=0;
			if(isRemoteFolder)
			{
				// The literal " /s" plus SILENT_MODE_ARG sends /s twice. A local folder skips the
				// call and counts as connected.
				process = ExecuteCommand(MAPDRV, CONNECT_ARG + appName + " /s /timeout " + timeOut + SILENT_MODE_ARG);
			}
			return process;
		}

		public void Shutdown()
		{
			//need to delete it if you are not going to save password
			if( !savePassword && showDialog)
			{
				StoreCredentials("", "");
			}
		}


		private int ExecuteCommand(String cmd, String args) 
		{
			// A process that can't start leaves the result at 1, so callers treat it as a failed
			// connect. WaitForExit has no timeout and blocks until mapdrv exits.
			int exitCode = 1;
			try 
			{
				ProcessStartInfo pi = new ProcessStartInfo();
				Process p = new Process();
				pi.FileName = cmd;
				pi.Arguments = args;
				pi.CreateNoWindow = true;
				pi.UseShellExecute = false;
				p.StartInfo = pi;
				p.Start();
				p.WaitForExit();
				exitCode = p.ExitCode;
				p.Close();
			}
			catch(Exception e) 
			{
				
				logger.Log(Level.Severe,String.Format("Error ocurred executing {0} command ", cmd));
				logger.Log(Level.Severe,e.Message);
			}
			return exitCode;
		}

		#region properties
		
		public IWindowsServiceCommandExecutor CommandExecutor
		{
			set { commandExecutor = value; }
		}

		/// <summary>
		/// Set to 3 by default
		/// </summary>
		public int MaxFail
		{
			// See maxAttempts for how this value maps to the number of connect calls and dialogs.
			set { maxAttempts = value; }
		}

		public string DialogTitle
		{
			set
			{ dialogTitle = value; }
		}

		public string DialogHeading
		{
			set
			{
				dialogHeading = value; }
		}

		public string DialogUser
		{
			set
			{ dialogUser = value; }
		}

		public string DialogPassword
		{
			set
			{ dialogPassword = value; }
		}

		public string DialogSavePassword
		{
			set
			{ dialogSavePassword = value; }
		}

		public string DialogOk
		{
			set
			{ dialogOk = value; }
		}

		public string DialogCancel
		{
			set
			{ dialogCancel = value; }
		}

		public ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}
		#endregion



		private void LoadDialog()
		{
			// Dialog texts that were never set are passed as null.
			loginInfo = Telrevex.UNC_Authenticator.LoginDialog.GetLoginInfo(dialogTitle,dialogHeading,dialogUser,dialogPassword,dialogSavePassword,dialogOk,dialogCancel);
		}
        public bool ShowDialog
		{
			// Overrides the constructor's default, but an import in Connect can overwrite it
			// again.
			set { showDialog = value; }
		}
		public string InstallDirectory
		{
			// Plain concatenation, so the value needs a trailing separator: "C:\tools\" gives
			// "C:\tools\mapdrv". Each further set prepends again.
			set { MAPDRV = value+MAPDRV; }
		}
	
	}


	/// <summary>
	/// Thrown by the constructors and by Connect; Connect records the failing path in
	/// FailedRepository first, but the constructors don't.
	/// </summary>
	public class ConnectionFailureException  : Exception
	{
		public ConnectionFailureException():base()
		{ 
		}
		public ConnectionFailureException( string str): base(str)
		{ 
		}
		public ConnectionFailureException( string str, Exception exc): base(str, exc)
		{
		}
	}
}
