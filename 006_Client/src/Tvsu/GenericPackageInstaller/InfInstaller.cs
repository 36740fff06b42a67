/*
 * Installs an INF driver update through a Windows service. It first refuses user-context commands
 * for non-administrators, extracts the package unless it comes from a preload repository, and
 * resolves the INF path against the package path. It then reads the hardware IDs from the INF and
 * tries each one with ExecuteInf. If none succeeds, it tries the same IDs again as compatible IDs.
 * Progress is set to 75 before path resolution and always ends at 100; any exception ends the
 * install with a failure result.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Tvsu.Beans;
using Telrevex.WindowsInstaller;
using Telrevex.Util.Log;
using Tvsu.Gur;
using Tvsu.Engine;
using Microsoft.Win32;
using Tvsu.Environment;
using System.IO;


namespace Tvsu.GenericPackageInstaller
{
	/// <summary>
	/// Installs the INF type updates
	/// </summary>
	public class InfInstaller : GenericPackageInstaller
	{
                
		/// <summary>
		/// Token that PathExpander replaces with the package's folder.
		/// </summary>
		const string PACKAGEPATH = "%PACKAGEPATH%";
		[MarshalAs(UnmanagedType.LPStr)]	
		string infFilePath;

		public InfInstaller(Update update) : base(update)
		{
            
		}

		public override bool InstallUpdate()
		{
            char[] comma = { ',' };
            bool retorno = false;
            InstallCommands commands = null;

            try
            {
                //PLHB2 and Delay Update is not stored in the repository so we not need to extract the data
                commands = update.GetInstallCommands;

                // User-context commands need an administrator. Otherwise the method returns false
                // straight away, and the finally block still sets progress to 100.
                if (commands.UserContext && !isAdministrator)
                {
                    //PLHB2 status will be set to failed because we can´t install this kind of updates
                    logger.Severe("The installation will be set to failed: you can't install under the \'User Context\' if the user belongs to a non-administrator group");
                    return false;
                }
                
                // Preload packages are already on disk, so nothing is extracted for them.
                if(update.RepositoryType != RepositoryTypes.PRELOAD)
			    {    
				    //extract
				    ExtractFiles(commands.ExtractCommand);
			    }

                progress = 75;
                 // 5.1 if is preload change the working directory to the update.Id folder
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
                    System.Environment.CurrentDirectory = update.ServerURL;

                //5.0: detect if the InfFile is a directory or file
                if (GenericPackageInstaller.FileExist(PathExpander.getExpandedPath(PACKAGEPATH + @"\" + commands.InfFile)))
                {
                    // When the INF exists under the package path, InfFile is rewritten to that
                    // expanded full path, so the existence check and the parser use it. For
                    // example, "drv\x.inf" becomes the expanded "%PACKAGEPATH%\drv\x.inf".
                    // Otherwise the name is used as it stands, relative to the current directory.
                    infFilePath = PathExpander.getExpandedPath(PACKAGEPATH + @"\" + commands.InfFile);
                    commands.InfFile = PathExpander.getExpandedPath(PACKAGEPATH + @"\" + commands.InfFile);
                }
                else
                {
                    infFilePath = commands.InfFile;
                }

                if (!FileExist(commands.InfFile))
                {
                    logger.Logger.Log(Level.Fine, string.Format("File {0} do not exist", commands.InfFile));
                    retorno = FILE_NOT_FOUND;
                }
                else
                {
                    INFParser parser = new INFParser(commands.InfFile, commands.Manufacturer, commands.DeviceDescriptors);

                    // HardwareID is a comma-separated list; "ID1,ID2" is tried as ID1, then ID2.
                    String[] HardwareIDs = parser.HardwareID.Split(comma);

                    foreach (string hardwareId in HardwareIDs)
                    {
                        logger.Info(String.Format("Installing {0} update with hardware id: {1}", update.Title, hardwareId));
                    
                        logger.Logger.Log(Level.Info, "Values to use for the INF installation (the windows service is required)-> INF path: " + commands.InfFile + ", HardwareID: " + hardwareId);

                        //If the process if the service lists the file correctly returns >0, if returns 0 try another HardwareID
                        if (Engine.WindowsServiceInstaller.ExecuteInf(EnvironmentManager.GetAppDataFolder(), commands.InfFile, hardwareId) != 0)
                        {
                            retorno = true;
                            logger.Logger.Log(Level.Fine, String.Format("{0}update with hardware ID {1} was installed succesfully under windows service", update.Title, hardwareId));
                            break;
                        }
                        else
                        {
                            logger.Logger.Log(Level.Warning, String.Format("{0} update installation failed with hardware id {1}", update.Title, hardwareId));
                        }
                    }

                    //If the update did not succes with the hardware ids, try with the compatible ids
                    if (!retorno)
                    {
                        // Runs only when every hardware ID failed. It sends the same IDs, this
                        // time matched as compatible IDs.
                        foreach (string hardwareId in HardwareIDs)
                        {
                            logger.Info(String.Format("Installing {0} update with compatible id: {1}", update.Title, hardwareId));

                            if (Engine.WindowsServiceInstaller.ExecuteInfByCompatibleID(EnvironmentManager.GetAppDataFolder(), commands.InfFile, hardwareId) != 0)
                            {
                                retorno = true;
                                logger.Logger.Log(Level.Fine, String.Format("{0}update with compatible hardware ID {1} was installed succesfully under windows service", update.Title, hardwareId));
                                break;
                            }
                            else
                            {
                                logger.Logger.Log(Level.Warning, String.Format("{0} update installation failed with hardware id {1}", update.Title, hardwareId));
                            }
                        }
                    }
                }
            }
            catch(Exception) 
            {
                // Any exception is logged and not rethrown. retorno keeps its value, which is
                // false unless an install has already succeeded.
                logger.Logger.Log(Level.Warning, String.Format("An error ocurred trying to install {0} update", update.Title));
            }
            finally
            {
                // Runs on every exit, including the early return, so callers always see the
                // progress finish at 100.
                progress = 100;
            }
			return retorno;
		}
	}
}
