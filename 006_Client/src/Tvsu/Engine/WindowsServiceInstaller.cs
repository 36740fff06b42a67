/*
 * Runs commands, shell programs and INF installs by proxy. Each public method picks an
 * InstallationType and calls CommonExecutor, which validates and escapes its inputs, makes sure
 * the SUService Windows service is running, then starts TvsuCommandLauncher.exe from the install
 * directory with the request packed into command-line switches. It waits for that launcher and
 * returns its exit code, or Int32.MinValue when no exit code was obtained.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;

namespace Tvsu.Engine
{
    /// <summary>
    /// A utility class which will install or start a service  
    /// based on a .exe file path and a service name
    /// </summary>
    public class WindowsServiceInstaller
    {
        private static string rendavanDirectory = EnvironmentManager.InstallDirectory;
        private static TvsuLogger logger =  TvsuLogger.Instance;
        private const string windowsService = "TvsuCommandLauncher.exe"; //name may change
        /// <summary>
        /// The member name, through ToString, is sent as the /type switch value.
        /// </summary>
        private enum InstallationType{COMMAND, SHELL, INF, INF_BY_COMPATIBLE_ID};
        private const string ACTION_PARAM = " /execute ";
        private const string DIRECTORY_PARAM = " /directory ";
        private const string INSTALL_TYPE_PARAM = " /type ";
        private const string ARGS_PARAM = " /arguments ";
        private const string SECURITY_CODE = " /securitycode " ;
        private const string HIDE_WINDOW = " /hide" ;
        /// <summary>
        /// Private constructor, since every member is static.
        /// </summary>
        private WindowsServiceInstaller(){}

        /// <summary>
        /// Synchronized on a static method locks the type, but only this overload carries the
        /// attribute. Calls entering through the hideWindow or reboot overloads are therefore not
        /// serialized with one another.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        private static int CommonExecutor(string directory, string command, string arguments, InstallationType type)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, command, arguments, type, false, Telrevex.XmlPackageProcessor.RebootType.Default);
        }
        private static int CommonExecutor(string directory, string command, string arguments, InstallationType type, bool hideWindow)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, command, arguments, type, hideWindow, Telrevex.XmlPackageProcessor.RebootType.Default);
        }

		private static int CommonExecutor(string directory, string command, string arguments, InstallationType type, bool hideWindow, Telrevex.XmlPackageProcessor.RebootType reboot)
		{
			// Int32.MinValue is returned for an empty directory, an empty command, or any
			// exception before the exit code is read.
			int returnValue = Int32.MinValue;
			try
			{ 
				ServiceController service =null;					
				if (directory == null || directory == "")
				{
					logger.Warning("The directory cannot be empty");
					return returnValue;
				}
				// Each double quote becomes three, so a"b is sent as a"""b. The same is done to
				// command and arguments.
				directory = directory.Replace("\"", "\"\"\"");
				
				if (command == null || command == "")
				{
					logger.Warning("The command or inf file cannot be empty");
					return returnValue;
				}
				command = command.Replace("\"", "\"\"\"");
				
				if (arguments != null)
				{
					arguments = arguments.Replace("\"", "\"\"\"");
				}
				else 
				{
					arguments = "";
				}

				logger.Info("I recived this info:\nDirectory: "+directory+"\nCommand: "+command +"\nArguments: "+ arguments+"\nInstall type: "+type.ToString());
			
				// A StartPending service is only awaited, while a stopped one is started first.
				// WaitForStatus has no timeout here, so this blocks until the service is running.
				service = new ServiceController("SUService", "."); 
				if (service.Status == ServiceControllerStatus.StartPending)
				{
					service.WaitForStatus(ServiceControllerStatus.Running);
				}		
				else if (service.Status != ServiceControllerStatus.Running)
				{
					service.Start();
					service.WaitForStatus(ServiceControllerStatus.Running);
				}

				// Only with RebootForced and a command naming .MSU or .MSI: "forcerestart" is
				// swapped for "norestart", or " /norestart " is appended, and
				// ExitWindows.BNeedReboot is set. For other commands the arguments are left
				// unchanged.
				if (reboot == Telrevex.XmlPackageProcessor.RebootType.RebootForced)
				{

					if (command.ToUpper().IndexOf(".MSU") > -1 || command.ToUpper().IndexOf(".MSI") > -1)
					{
						if (arguments.IndexOf("forcerestart") > -1)
						{
							arguments = arguments.Replace("forcerestart","norestart");							
						}
						else 
						{
							arguments += " /norestart ";						
						}
						ExitWindows.BNeedReboot = true;
					}
			}

				System.Diagnostics.Process proc  = new System.Diagnostics.Process();
				
				// For example, command "setup.exe", arguments "/s", directory "C:\x" and COMMAND
				// give " /execute setup.exe /arguments /s /directory C:\x /type COMMAND", with "
				// /hide" appended when hideWindow is true.
				string cmd = ACTION_PARAM + command + ARGS_PARAM + arguments + DIRECTORY_PARAM + directory + INSTALL_TYPE_PARAM + type.ToString();
				if (hideWindow)
				{
					cmd += HIDE_WINDOW;
				}
				System.Diagnostics.ProcessStartInfo info = new ProcessStartInfo(rendavanDirectory + windowsService, cmd);	
				info.UseShellExecute = false;
				proc.StartInfo = info;
				
				logger.Info("File name path: "+proc.StartInfo.FileName.ToString());		
				logger.Info("Arguments: "+cmd);						

				proc.Start();

				// MSU/MSI installs wait up to 50,000,000 ms (about 13.9 hours), and everything
				// else waits 2,700,000 ms (45 minutes). If the launcher is still running when the
				// wait ends, reading ExitCode throws, and the catch returns Int32.MinValue.
				if(command.ToUpper().IndexOf(".MSU") > -1 || command.ToUpper().IndexOf(".MSI") > -1)
				{
					proc.WaitForExit(50000000);
				}
				else
				{
					proc.WaitForExit(2700000);
				}
				returnValue = proc.ExitCode;
				proc.Close();           
				service.Close();
			}
			catch(System.Exception e)
			{
				logger.Severe("Error executing command: " + command,  e);
				return returnValue;
			}
			return returnValue;
		}

        public static int ExecuteCommand(string directory, string command, string arguments)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, command, arguments, WindowsServiceInstaller.InstallationType.COMMAND);
        }
        public static int ExecuteCommand(string directory, string command, string arguments,  Telrevex.XmlPackageProcessor.RebootType reboot)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, command, arguments, WindowsServiceInstaller.InstallationType.COMMAND, false , reboot);
        }
        public static int ExecuteHideCommand(string directory, string command, string arguments)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, command, arguments, WindowsServiceInstaller.InstallationType.COMMAND, true);
        }

        /// <summary>
        /// Adds a second catch around CommonExecutor and returns Int32.MinValue on any exception
        /// escaping it.
        /// </summary>
        public static int ExecuteShell(string directory, string command, string arguments)
        {
            int returnValue = Int32.MinValue;
            try
            {           
                returnValue = WindowsServiceInstaller.CommonExecutor(directory, command, arguments, WindowsServiceInstaller.InstallationType.SHELL);               
            }
            catch(System.Exception e)
            {
                logger.Warning("Error extracting the executable file name", e);
            }
            return returnValue;
        }

        /// <summary>
        /// The hardware ID travels in the /arguments switch; the INF file travels as the /execute
        /// command.
        /// </summary>
        public static int ExecuteInf(string directory, string infFile, string hardwareId)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, infFile, hardwareId, WindowsServiceInstaller.InstallationType.INF);
        }
        public static int ExecuteInfByCompatibleID(string directory, string infFile, string hardwareId)
        {
            return WindowsServiceInstaller.CommonExecutor(directory, infFile, hardwareId, WindowsServiceInstaller.InstallationType.INF_BY_COMPATIBLE_ID);
        }

        /// <summary>
        /// Launches calc.exe as a shell program relative to the current directory.
        /// </summary>
        public static void Main()
        {
            ExecuteShell(@".", @"\calc.exe", "");
        }
    }
}
