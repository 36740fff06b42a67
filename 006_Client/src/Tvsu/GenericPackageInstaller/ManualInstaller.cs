/*
 * Installs an update by running its manual install command through WindowsServiceInstaller, either
 * as an executable or as a shell command. InstallUpdate first refuses a user-context install when
 * the user is not an administrator. It then expands the command path, splits it into the inherited
 * cmd and args fields, extracts files if the command is missing, and checks again that the command
 * exists. Every exception is caught, logged, and reported as false.
 */
using System;
using Instsrv = Tvsu.Engine;
using Log = Tvsu.Util.Log;
using Beans = Tvsu.Beans;
using Tvsu.GenericPackageInstaller;
using Tvsu.Beans;
using Tvsu.ConnectionSettings;
using Telrevex.Util.Log ;

namespace Tvsu.GenericPackageInstaller
{
	/// <summary>
	/// Represents the installer for our packages = updates...
	/// </summary>
	public class ManualInstaller : GenericPackageInstaller
	{
		public ManualInstaller(Update update):base(update)
		{
			
		}

		/// <summary>
		/// Installs this update
		/// </summary>
		/// <returns>True or false, depending on the execution for the update.</returns>
		public override bool InstallUpdate()
		{	
			try
			{
				ManualInstallCommands manualCommand = update.GetManualInstallCommands;

				if(manualCommand.UserContext && ! this.isAdministrator){
						logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");
						return false;
				}
							
				// Expansion happens before splitting, so the existence checks below test the
				// expanded command path.
				GetCmdArgs(Tvsu.Gur.PathExpander.getExpandedPath(manualCommand.ManualInstallCommand, true), ref cmd, ref args);

				// Preloaded updates are never extracted. They run in place from ServerURL instead
				// of LocalPath.
				if( update.RepositoryType != RepositoryTypes.PRELOAD && ! CmdExist(cmd) )
				{
                    ExtractFiles(manualCommand.ExtractCommand);
				}
								
				//check if the manual install file exists
				if(! CmdExist(cmd))
				{
					// Reached either for a preload whose file is absent or when extraction did not
					// produce the command.
					logger.Logger.Log(Level.Info, string.Format("Update {0} manual install file is not exist", update.Title));
					return FILE_NOT_FOUND;					
			    }

				logger.Logger.Log(Level.Info, string.Format("Update {0} is being install using Windows Service", update.Title));

                // Any other install type runs nothing and falls through to return true.
                if(update.Package.ManualInstall.Type==Telrevex.XmlPackageProcessor.ManualInstallType.EXEecutable )			
                {
                    if(update.RepositoryType == RepositoryTypes.PRELOAD)
                    {
                        Instsrv.WindowsServiceInstaller.ExecuteCommand(update.ServerURL, cmd, args);		
                    }
                    else
                    {
                        Instsrv.WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);	
                    }
                }
				else if(update.Package.ManualInstall.Type==Telrevex.XmlPackageProcessor.ManualInstallType.SHEll)
                {
                    if(update.RepositoryType == RepositoryTypes.PRELOAD)
                    {
                        Instsrv.WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd, args);		
                    }
                    else
                    {
                        Instsrv.WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd, args);	
                    }  
                }	
			}
			catch(Exception exc)
			{
				// Failures thrown by ExecuteCommand or ExecuteShell also land here, so callers
				// only see false.
				logger.Logger.Log(Level.Warning, string.Format("An error ocurred trying to install {0} update", update.Title) );
				return false;
			}
            
			return true;
		}


	}
}
