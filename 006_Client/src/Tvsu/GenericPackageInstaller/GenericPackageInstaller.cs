/*
 * Base class for update installers. It holds the update, a progress value, a cmd/args pair and
 * whether the current user is an administrator, and leaves InstallUpdate to subclasses. Static
 * helpers split a command line into program and arguments: they test growing space-separated
 * prefixes against the file system, with or without .exe or .com. They also look in every
 * directory named by an environment variable value. ExtractFiles uses them to run an update's
 * extract command before the subclass runs the install command.
 */
using System;
using System.Collections;
using System.IO;
using Tvsu.Util.Log;
using Telrevex.Util.Log;
using Tvsu.Beans;
using Tvsu.Engine;
using Telrevex.Util;
using Tvsu.Gur;

namespace Tvsu.GenericPackageInstaller
{
	public abstract class GenericPackageInstaller : IUpdateInstaller
	{
		protected Beans.Update update;
		protected int progress = 25;
		protected TvsuLogger logger = TvsuLogger.Instance;
		protected string cmd ="";
		protected string args ="";
		protected bool isAdministrator;
		
        protected bool FILE_NOT_FOUND = false;
        
        public abstract bool InstallUpdate();
		
		public GenericPackageInstaller(Beans.Update update)
		{			
			// A null update is rejected before anything is logged or stored. The administrator
			// flag is read once here and kept for the installer's lifetime.
			if(update == null)
			{
				throw new NullReferenceException("Null parameter passed to Generic Package Installer Constructor");
			}
			
			this.update = update;
			logger.Logger.Log(Level.Info, string.Format("Update Local Directory: {0}", update.LocalPath));
            isAdministrator = EnvironmentUtilities.IsAdministrator;
		}		
	
		public int Progress
		{
			get
			{
				return progress;
			}
		}
		
		public static bool FileExist(string fileName)
		{
			return System.IO.File.Exists(fileName);
		}
		
		/// <summary>
		/// Whether the program of a command exists as GetCmdArgs looks for it: the file, the file with
		/// the .exe or .com extension, or in the search path
		/// </summary>
		public static bool CmdExist(string cmd)
		{
			return FileExist(cmd) || FileExist(cmd + ".exe") || FileExist(cmd + ".com") || ExistsInEnvironment(cmd);
		}
		
		/// <summary>
		/// Any error, including an extract command whose program can't be found, is logged and
		/// swallowed, so the caller carries on with the install. The local cmd and args hide the
		/// fields of the same names, which stay unchanged.
		/// </summary>
		protected void ExtractFiles(string extractCommand)
		{
			progress = 50;
			
			if (extractCommand == null || extractCommand.Length == 0)
			{
				logger.Logger.Log(Level.Info, string.Format("Extract command {0} do not exist", extractCommand));
				return;
			}
			
			string args = "";
			string cmd = "";
            	
			try
			{			
				GetCmdArgs(extractCommand, ref cmd, ref args);
				
				if (!CmdExist(cmd))
				{
					logger.Logger.Log(Level.Severe, string.Format("File {0} not found", cmd));
					
					throw new FileNotFoundException("File not found");
				}
				
				WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);
				
				logger.Logger.Log(Level.Info, string.Format("{0} Extract command was executed sucessfully in {1} update", extractCommand, update.Title));
			}
			catch (Exception )
			{
			   logger.Logger.Log(Level.Severe, string.Format("An error ocurred extracting {0} command", extractCommand));
			}		
		}
		
		/// <summary>
		/// This grows the program name one space-separated token at a time until the prefix
		/// resolves. For "C:\Program Files\Tool\setup.exe /s", "C:\Program" alone fails, so cmd
		/// becomes "C:\Program Files\Tool\setup.exe" once that file exists.
		/// </summary>
		public static void GetCmdArgs(string cmdLine, ref string cmd, ref string args)
		{
			char[] arrSeparator = {' '};
			string[] arrCmdunits = cmdLine.Split(arrSeparator);
			
			string cmdName = "";
			
			foreach(string cmdunit in arrCmdunits)
			{
				cmdName += cmdunit;
				
				string fileExtension = string.Format("{0}.exe", cmdName);
				string fileExtensionCom = string.Format("{0}.com", cmdName);
				
				if (System.IO.File.Exists(cmdName) || System.IO.File.Exists(fileExtension) || System.IO.File.Exists(fileExtensionCom) || ExistsInEnvironment(cmdName))
				{
					break;
				}
				
				cmdName += " ";
			}
			
			cmd = cmdName;
			
			// If no prefix resolved, cmdName is the whole line plus a trailing space, so args is
			// null and cmd keeps that space. args is also null when the program is the entire
			// line.
			if (cmdName.Length >= cmdLine.Length)
			{
				args = null;
				return;
			}
			
			// args keeps the separating space, " /s" in the example above.
			args = cmdLine.Substring(cmdName.Length);
		}
		
		/// <summary>
		/// This is captured once when the class is first used, so later changes to environment
		/// variables are not seen.
		/// </summary>
		private static System.Collections.ICollection environmentValues = System.Environment.GetEnvironmentVariables().Values;
		
		/// <summary>
		/// The values of all environment variables are searched, not only PATH. Each value is
		/// expanded, split on ';', and every entry is tried as a folder holding the command,
		/// command.exe or command.com. A failing entry is printed and the search moves on.
		/// </summary>
		private static bool ExistsInEnvironment(string command)
		{
			bool exists = false; 
			
			foreach (string envPaths in environmentValues)
			{
				string[] paths = System.Environment.ExpandEnvironmentVariables(envPaths).Split(';');
					
				foreach(string path in paths)
				{												
					string pathToCmd = path+ @"\" + command;
					try
					{
						System.Console.WriteLine("Searching for: " + pathToCmd );
						
						if(System.IO.File.Exists(pathToCmd) ||
						   System.IO.File.Exists(pathToCmd + ".exe") ||
						   System.IO.File.Exists(pathToCmd + ".com"))
						{
							System.Console.WriteLine("Command found at: " + pathToCmd);
							exists = true;
							return exists;					
						}
					}
					catch (Exception e)
					{
						System.Console.WriteLine("An error ocurred while accesing " + pathToCmd +  ". Error->" + e.Message);
					}
				}
			}
			
			return exists;
		}

		/// <summary>
		/// Console check that prints whether RunDll32 is found through the environment directories.
		/// </summary>
		private static void Main()
		{
			string test = "RunDll32";
			System.Console.WriteLine("Exists " + test + "? -> " + ExistsInEnvironment(test));
		}
	}
}
