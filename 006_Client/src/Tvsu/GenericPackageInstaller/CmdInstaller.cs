/*
 * Installs an update by running its install command through WindowsServiceInstaller and judging
 * the code it returns. InstallUpdate refuses user-context installs for non-administrators and runs
 * the extract command unless the repository is a preload. It then splits the expanded install
 * command into the inherited cmd and args fields with GetCmdArgs and runs it. Finally it checks
 * the returned code against either a list of accepted codes or a list of failure bit masks. The
 * inherited progress field moves from 25 to 50 during extraction, then to 75 and 100.
 */
using System;
using Telrevex.Util.Log;
using Tvsu.Util.Log;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Util;
using Telrevex.Util;
using Tvsu.Gur;

namespace Tvsu.GenericPackageInstaller
{
	public class CmdInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Holds the launcher's return code. It is always assigned before the checks below run,
		/// because any exception in the try returns false first.
		/// </summary>
		private long output = long.MinValue;	 
		
		public CmdInstaller(Beans.Update update) : base(update)
		{} 
		
		public override bool InstallUpdate()
		{
           	InstallCommands installComs = null;
            bool result = false;
            bool rcIsValid = false;
            
            int i = 0;
			
			try
			{			
                // First get the install commands...
                installComs = update.GetInstallCommands;                                          	

                // This is checked before anything is extracted or run, so a user-context package
                // on a non-administrator account fails with nothing executed.
                if (installComs.UserContext && !isAdministrator)
                {
                    logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");

                    return false;
                }
                
                // Preload updates skip extraction, so their progress goes straight from 25 to 75.
                if(update.RepositoryType != RepositoryTypes.PRELOAD)
                {
					ExtractFiles(installComs.ExtractCommand);
                }

                progress = 75;

                // The install command is expanded first and then split into cmd and args. Those
                // fields are what the ExecuteCommand calls below receive.
                GetCmdArgs(PathExpander.getExpandedPath(installComs.InstallCommand, true),
                    ref cmd, ref args);
               
                if (!FileExist(cmd))
                {
                    result = FILE_NOT_FOUND;
                }
				
				logger.Logger.Log(Level.Info, string.Format("Update {0} is being install using Windows Service", update.Title));
                // Preload updates pass update.ServerURL as the first argument where other updates
                // pass update.LocalPath. When the package declares a reboot, its type is passed as
                // an extra argument.
                if(update.RepositoryType == RepositoryTypes.PRELOAD)
                {
                    if(update.Package.Reboot!=null)
                    {
                         output = WindowsServiceInstaller.ExecuteCommand(update.ServerURL, cmd, args, update.Package.Reboot.Type);
                    }
                    else
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.ServerURL, cmd, args);
                    }
                }
                else
                {
                    // process execution result...
                    // launcher process
                    if(update.Package.Reboot!=null)
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args, update.Package.Reboot.Type);
                    }
                    else
                    {
                        output = WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);      
                    }                   	
                }
			}
			catch (Exception)
			{
				logger.Logger.Log(Level.Severe, string.Format("An error ocurred trying to install {0} update", update.Title));
				return false;
			}
			finally
			{
				// This runs on every path out of the try, including the early false returns, so
				// Progress reads 100 once InstallUpdate has returned.
				progress = 100;
			}
			
            // In RC mode the install succeeds when output equals any extracted code. With codes
            // {0, 5}, an output of 5 gives true and an output of 1 leaves it false. A malformed RC
            // string gives false without comparing.
            if(installComs.ReturnType == Telrevex.XmlPackageProcessor.ReturnCodeType.RC)
            {
                // verify return code...
                rcIsValid = StringUtilities.ValidateReturnCode(installComs.RC);
                if (!rcIsValid)
                {
                    result = false;
                    logger.Logger.Log(Level.Info, string.Format("Error format of return codes"));
                }
                else
                {
                    // validates if output is equal to any of return codes in install_commands node
                    long[] etRc = new long[0];
                    etRc = StringUtilities.ExtractDataFromRCString(installComs.RC);
                    for (i = 0; i < etRc.Length; i++)
                    {
                        if (etRc[i] == output)
                        {
                            result = true;
                            break;
                        }
                    }

                    logger.Logger.Log(Level.Info, string.Format("Expected return code: " + installComs.RC + ", Installation return code: " + output));
                }
            }
            else if(installComs.ReturnType == Telrevex.XmlPackageProcessor.ReturnCodeType.RCFAILURE)
            {
                rcIsValid = StringUtilities.ValidateRCfailure(installComs.RCfailure);
                if (!rcIsValid)
                {
                    result = false;
                    logger.Logger.Log(Level.Info, string.Format("Error format of failure return codes"));
                }
                else
                {
                    long res = 0;
                    long[] etRc = new long[0];
                    etRc = StringUtilities.ExtractDataFromRCFailureString(installComs.RCfailure);
                    for (i = 0; i < etRc.Length; i++)
                    {
                        res = (etRc[i] & output);
                        if (res == 0)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                            string binaryString = System.Convert.ToString(res, 2);
                            System.Collections.ArrayList bitsPresents = new System.Collections.ArrayList();
                            for (i = binaryString.Length; i > 0; i--)
                            {
                                string bit = binaryString.Substring(i - 1, 1);
                                if (bit == "1")
                                {
                                    bitsPresents.Add(binaryString.Length + 1 - i);
                                }
                            }
                           
                            break;
                        }
                    }

                    logger.Logger.Log(Level.Info, string.Format("Expected failure return code: " + installComs.RCfailure + ", Installation return code: " + output));
                }            
            }
            
			return result;
		}
		
	}
}
