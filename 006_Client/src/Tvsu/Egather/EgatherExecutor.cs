/*
 * Runs the eGatherer tool (ia.exe) in one of three profiles, waits for it to finish, turns its
 * exit code into an exception and wraps the XML file it wrote in an EgatherParser. The tool is not
 * started directly: the command is handed to the TvsuCommandLauncher.exe helper in the install
 * directory. Each public Execute method supplies an output file and an argument string.
 * ExecuteEgather first waits for an IA process that is already running, then calls
 * RunAsWindowsService, and the exit code decides whether a parser is returned or an exception is
 * thrown. All paths and argument strings are static and are built once from the install directory.
 */
using System;
using System.Diagnostics;

using Tvsu.Util.Log;
using Tvsu.Environment;
using Tvsu.Egather.Exceptions;
using System.IO;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Windows.Forms;
using Telrevex.Util;

namespace Tvsu.Egather
{
    /// <summary>
    /// Executes the Egather and parses the result
    /// </summary>
    public class EgatherExecutor
    {
        //Constant the contains the name of the tva executable file
        const String EGATHERFILE = "ia.exe";
        /// <summary>
        /// Base names of the output files: the same name goes to ia.exe after -filename, and ".XML"
        /// is appended when the result is read back.
        /// </summary>
        const String EGATHERFILECOMPLETE = "sysreco";
        const String EGATHERFILEMIN = "sysrecomin";
        const string windowsService = "TvsuCommandLauncher.exe";

        /// <summary>
        /// Switch fragments for the launcher command line; each starts with a space so they can be
        /// joined straight after the previous value.
        /// </summary>
        const string ACTION_PARAM = " /execute ";
        const string DIRECTORY_PARAM = " /directory ";
        const string INSTALL_TYPE_PARAM = " /type COMMAND";
        const string ARGS_PARAM = " /arguments ";
        const string TIMEOUT = " /timeout 300000"; //5 mins
        const string SECURITY_CODE = " /securitycode ";

        // get install directory       
        static string tvsuDirectory = Tvsu.Environment.EnvironmentManager.InstallDirectory;
        static string installDirectory = Tvsu.Environment.EnvironmentManager.InstallDirectory;
        /// <summary>
        /// Directory holding ia.exe and its output files; it is also passed to the launcher as the
        /// working directory.
        /// </summary>
        static string egatherPath = installDirectory + "egather" + Path.DirectorySeparatorChar;
        /// <summary>
        /// The complete and medium profiles write to the same sysreco file and differ only in that
        /// the complete one also requests DEVICE_MANAGER_SETTINGS.
        /// </summary>
        static string egatherCompleteArgs = "-filename\"" + egatherPath + EGATHERFILECOMPLETE + "\" -silent -local -section SYSTEM_SUMMARY REGIONAL_SETTINGS SMBIOS_INFORMATION Firmware_Information Installed_Software SMBIOS_INFORMATION DEVICE_DRIVERS_AND_SERVICES IDE_DEVICE_INFORMATION DEVICE_MANAGER_SETTINGS -p device_manager enable_hardwareid"; //this will run complete Egather options
        static string egatherMediumArgs = "-filename\"" + egatherPath + EGATHERFILECOMPLETE +  "\" -silent -local -section SYSTEM_SUMMARY REGIONAL_SETTINGS SMBIOS_INFORMATION Firmware_Information Installed_Software SMBIOS_INFORMATION DEVICE_DRIVERS_AND_SERVICES IDE_DEVICE_INFORMATION -p device_manager enable_hardwareid"; //this will run medium Egather options
        /// <summary>
        /// The minimal profile uses -probes instead of -section and writes to its own sysrecomin
        /// file, so its output never overwrites the other two.
        /// </summary>
        static string egatherMinimalArgs = "-filename\"" + egatherPath + EGATHERFILEMIN + "\" -probes REGIONAL_SETTINGS GATHERER_INFORMATION SYSTEM_SUMMARY -local"; //this will run minimal version

        TvsuLogger tvsuLogger = TvsuLogger.Instance;
     
        
        /// <summary>
        /// Default constructor, do nothing
        /// </summary>
        public EgatherExecutor()
        {}


        /// <summary>
        /// Starts the launcher with the command, its arguments and its working directory, waits
        /// without a time limit for the launcher to exit and returns the launcher's exit code; any
        /// exception while starting or waiting is logged and reported as -1, which ExecuteEgather
        /// turns into an EgatherRuntimeException.
        /// </summary>
        private int RunAsWindowsService(string directory, string command, string arguments)
        {
            int exitCode = 9;
            try
            {
                
                //Replace the quotes to avoid exceptions when calling other apps from the SC
                directory = directory.Replace("\"", "\"\"\"");
                command = command.Replace("\"", "\"\"\"");
                arguments = arguments.Replace("\"", "\"\"\"");

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                
                // Each quote in the arguments has already become three quotes, so
                // -filename"<path>sysreco" arrives as -filename"""<path>sysreco""", and the
                // finished string reads " /execute ia.exe /arguments ... /directory ... /type
                // COMMAND /timeout 300000".
                string argStr = ACTION_PARAM + command + ARGS_PARAM + arguments + DIRECTORY_PARAM + directory + INSTALL_TYPE_PARAM + TIMEOUT;

                ProcessStartInfo processStartInfo;
                processStartInfo = new ProcessStartInfo(tvsuDirectory + windowsService, argStr);
                
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // With UseShellExecute false, the launcher file is started directly from
                // tvsuDirectory rather than through the shell.
                processStartInfo.UseShellExecute = false;

                p.StartInfo = processStartInfo;

                tvsuLogger.Info(argStr);
                tvsuLogger.Info("FileName Path: " + p.StartInfo.FileName.ToString());

                p.Start();
                // WaitForExit() without a timeout blocks until the process exits, so this loop
                // body normally runs once.
                while (!p.HasExited)
                {
                    p.WaitForExit();
                }

                // ExitCode is read before Close, because Close releases the process resources it
                // depends on.
                exitCode = p.ExitCode;
                p.Close();
            }

            catch (Exception ex)
            {
                this.tvsuLogger.Severe("Error executing command.", ex);
                return -1;
            }
            return exitCode;
        }


        /// <summary>
        /// Private method that executes a given cmd and wait for the output while the cmd is running
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sArgs"></param>
        /// <returns>its Exit Code</returns>
        private int RunCmd(string cmd, string sArgs)
        {
            // Unlike RunAsWindowsService, starts the command directly in a normal window; on an
            // exception it logs the error and returns the current exitCode, which is still 9 if
            // the failure happened before an exit code was read.
            int exitCode = 9;
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();

                ProcessStartInfo processStartInfo;
                // A null or empty argument string selects the single-argument ProcessStartInfo
                // constructor.
                if (sArgs == null || sArgs == "")
                {
                    processStartInfo = new ProcessStartInfo(cmd);
                }
                else
                {
                    processStartInfo = new ProcessStartInfo(cmd, sArgs);
                }
                
                processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
                
                p.StartInfo = processStartInfo;

                tvsuLogger.Info("\nFileName Path: {0}\n" + p.StartInfo.FileName.ToString());

                p.Start();

                while (!p.HasExited)
                {
                    p.WaitForExit();
                }

                exitCode = p.ExitCode;
                p.Close();

            }
            catch (Exception e)
            {
                tvsuLogger.Warning("eGatherer recognition proccess was interrupted");
                tvsuLogger.Warning("Exception: {0}", e);
                return exitCode;
            }
            return exitCode;
        }


        /// <summary>
        /// Private method that executes the Egather and returns its parser object
        /// </summary>
        private EgatherParser ExecuteEgather(string fileOutput, string args)
        {
            int exitCode = 9;

            // check if IA is currently running
            try
            {
                // Before a new run, waits up to 120000 ms (two minutes) for the first running
                // process named IA to exit. After that wait, or if listing the processes fails,
                // execution continues anyway.
                Process[] procs = System.Diagnostics.Process.GetProcesses();
                foreach (Process p in procs)
                {
                    if (Telrevex.Util.StringUtilities.Compare(p.ProcessName, "IA", true))
                    {
                        p.WaitForExit(120000); break;
                    }
                }
            }
            catch (Exception)
            {
                this.tvsuLogger.Severe("An error occurred while checking if IA is running.");
            }



            // For example, a minimal run passes "ia.exe", egatherPath as the directory and
            // egatherMinimalArgs to the launcher.
            exitCode = RunAsWindowsService(egatherPath, EGATHERFILE, args);
            tvsuLogger.Info("RC eGatherer: " + exitCode);
            
            // Only exit code 0 counts as success. Code 1 becomes an EgatherIOException. Code -1,
            // which RunAsWindowsService also returns when the launcher itself could not run,
            // becomes an EgatherRuntimeException. Any other code, for example 5, becomes an
            // EgatherGeneralException carrying that code.
            if (exitCode != 0)
            {
                if (exitCode == 1)
                {
                    tvsuLogger.Severe("Failed to open or write the output file -> " + args);
                    throw new EgatherIOException("Failed to open or write the output file");
                }
                else if (exitCode == -1)
                {
                    tvsuLogger.Severe("Failed to execute TVIA program.");
                    throw new EgatherRuntimeException("Failed to execute TVIA program");
                }
                else
                {
                    tvsuLogger.Severe("Internal error " + exitCode + ", program abort.");
                    throw new EgatherGeneralException("internal error " + exitCode + ", program abort()");
                }
            }            
            // The parser is built from the expected output path only after a zero exit code, so a
            // failed run never yields a parser.
            return new EgatherParser(fileOutput);
        }


        #region Public methods
        
        /// <summary>
        /// Executes the complete version of the Egather
        /// </summary>
        /// <returns>The EgatherParser object</returns>
        public EgatherParser ExecuteEgatherComplete()
        {
            // Complete and medium both read sysreco.XML, so its contents come from whichever of
            // the two ran last.
            return ExecuteEgather(egatherPath + EGATHERFILECOMPLETE + ".XML", egatherCompleteArgs);
        }

        /// <summary>
        /// Executes the medium version of the Egather
        /// </summary>
        /// <returns>The EgatherParser object</returns>
        public EgatherParser ExecuteEgatherMedium()
        {
            return ExecuteEgather(egatherPath + EGATHERFILECOMPLETE + ".XML", egatherMediumArgs) ;
        }

        /// <summary>
        /// Executes the minimal version of the Egather
        /// </summary>
        /// <returns>The EgatherParser object</returns>
        public EgatherParser ExecuteEgatherMinimal()
        {
            return ExecuteEgather(egatherPath + EGATHERFILEMIN + ".XML", egatherMinimalArgs);
        }
        #endregion
    }    
}
