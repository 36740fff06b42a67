using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using Tvsu.Service.Common.CommandExecutor;
using Tvsu.Service.Common.NamedPipes;
using Tvsu.Service.Common.Util;
using Microsoft.Win32;
using Tvsu.Service.Client.CommandExecutor;

namespace Tvsu.Service.Client
{
  public class CommandLauncher
  {
    private const string subKey =
      @"SOFTWARE\Microsoft\.NETFramework";

    static private string installUtil = null;

    private const string TVSU_SERVICE_FILE = "SUService.exe";
    private const string INSTALL_UTIL_FILE2_0 = "v2.0.50727\\installUtil.exe";
    private const string INSTALL_UTIL_FILE4_0 = "v4.0.30319\\installUtil.exe";
    private const string KEY_NAME = "InstallRoot";

    private const string INSTALL = "/i";
    private const string UNINSTALL = "/u";

    private const string EXECUTE = "/execute";

    private const string SERVICENAME="suservice";
    private const string STOP="stop" ;
    private const string DELETE="delete" ;

    private const string SERVICE_CONTROLLER="sc.exe" ;

    private const string DIR = "/directory";
    private const string ARGUMENTS = "/arguments";
    private const string INSTALL_TYPE = "/type";

    private const string SECURITY_CODE = " /securitycode ";

    //we ensure the logger is loaded first statically
    private static Mutex commandLauncherMutex = null;
    private static ServiceLogger serviceLogger = ServiceLogger.Instance;

    private const int lengthOfSecurityCode = 40;

    CommandLauncher() {}

    /// <summary>
    /// Return codes: -1 means no arguments, -2 means the tool was not found or the service stop
    /// failed. int.MinValue covers an exception or an unknown verb; any other value is the child
    /// process or service result.
    /// </summary>
    public static int Main(string[] args)
    {
      try
      {
        if(args.Length == 0)
        {
          return -1;
        }
        string arg = args[0];	
        if(arg.Equals(INSTALL))
        {
          installUtil = SearchForDotNetFramework();
          if(FileExists(installUtil))
          {
            return InstallService(installUtil, TVSU_SERVICE_FILE);
          }
          else
          {
            return -2;
          }
        }
        else if (arg.Equals(UNINSTALL))
        {
          //in vista, we need to unregister the service
          if(Tvsu.Service.Common.Util.Environment.IsWindowsVista)
          {
            // stop the service using the sc command:
            // this way, the risk of problems due to incorrect unregistration of the service are minimal
            try
            {						
              // InstallService returns int.MinValue only when sc.exe could not be started. Any sc
              // exit code, including one for a service that is already stopped, goes on to the
              // delete.
              int code=InstallService(SERVICE_CONTROLLER,STOP+" "+SERVICENAME);
              if(code!=int.MinValue)
              {
                // unregister the service
                return InstallService(SERVICE_CONTROLLER,DELETE+" "+SERVICENAME);
              }
              else
              {
                serviceLogger.Severe("Error when uninstallation: Can not stop the service.");
                return -2;
              }
            }
            catch(Exception e)
            {
              // After this is logged, control falls through to return int.MinValue.
              serviceLogger.Severe("Error in uninstallation", e);
            }
          }
          else
          {
            installUtil = SearchForDotNetFramework();
            if(FileExists(installUtil))
            {
              return InstallService(installUtil, "/u "+TVSU_SERVICE_FILE);
            }
            else
            {
              return -2;
            }
          }
        }
        else if(arg.Equals(EXECUTE))
        {
          return ExecuteCommandLine(BuildCommandLine(args));
        }
      }
      catch (Exception e)
      {
        serviceLogger.Severe("Error launching command",e);
      }
      return int.MinValue;
    }

    /// <summary>
    /// Joins all arguments, "/execute" included, with single spaces and drops the trailing space.
    /// For example, {"/execute","a","b"} becomes "/execute a b". Quoting of arguments that contain
    /// spaces is not kept.
    /// </summary>
    private static string BuildCommandLine(string[] arguments)
    {
      int i = 0;
      string command = "";
      for(i = 0; i < arguments.Length; i++)
      {
        command = command + arguments[i] + " ";
      }
      return command.Remove((command.Length - 1),1);
    }

    private static bool FileExists(string file)
    {
      return File.Exists(file);
    }

    /// <summary>
    /// The 2.0 tool is preferred over 4.0. InstallRoot must end with a backslash. The method
    /// returns "" when neither file exists, which the caller maps to -2.
    /// </summary>
    private static string SearchForDotNetFramework()
    {
      installUtil=ReadRegKey(KEY_NAME)+INSTALL_UTIL_FILE2_0;
      if(FileExists(installUtil))
      {
        return installUtil;
      }
      installUtil=ReadRegKey(KEY_NAME)+INSTALL_UTIL_FILE4_0;
      if(FileExists(installUtil))
      {
        return installUtil;
      }
			
      return "";
    }

    private static int ExecuteCommandLine(string command)
    {
      int returnCode = int.MinValue;
      DateTime dt = DateTime.Now;
      // VistaAdmin has to be a separate final argument. BuildCommandLine then puts exactly one
      // space before it, and the removal below depends on that.
      if (command.EndsWith("VistaAdmin"))
      {			
        serviceLogger.Info(
          "The current user is a Vista Administrator, the request will be handled by suservice -System context-");

        //we need to execute the command as the service Admin (under System context);
        //the request is sent via a named pipe to the TVSU Service.
        // do not open this connection until you need it
        Tvsu.Service.Common.InterProcessComm.IInterProcessConnection
          clientPipe=null;

        try
        {
          // wait for the service to start before connecting
          WaitForService();

          // create a mutex to put a wait handle in case another commandlauncher is installing/uninstalling an SU
          CreateCommandlauncherMutex(command); 	

          // remove VistaAdmin from the command
          command=command.Remove(command.LastIndexOf(" "),11);

          // use the pipe connection making sure the action can be interrupted
          clientPipe=new Tvsu.Service.Common.NamedPipes.ClientPipeConnection("SUPipeServer",".");
          clientPipe.Connect();
          clientPipe.Write(command);
          // The service reply must be an integer string. Otherwise the parse throws and returnCode
          // stays int.MinValue.
          returnCode = int.Parse(clientPipe.Read());
          clientPipe.Close();
        }
        catch(Exception e)
        {
          // in non error situations, dispose function will not do anything because we already closed the connection
          // if there was an error and we are stuck in the middle of an opperation, Dispose will break the connection
          if (clientPipe != null)
          {
            clientPipe.Dispose();
          }

          serviceLogger.Severe("Error executing command(VistaAdmin-after a call to suservice): ",e);
        }
        finally
        {
          // release the mutex
          ReleaseCommandLauncherMutex();
        }
      }
      else if (!Tvsu.Service.Common.Util.Environment.IsAdministrator)
      {		
        // Unlike the VistaAdmin case, the command is forwarded unchanged.
        serviceLogger.Info("The current user is a limited user, the request will be handled by suservice -System context-");

        //we need to execute the command as the service Admin (under System context);
        //the request is sent via a named pipe to the TVSU Service
        // do not open this connection until you need it
        Tvsu.Service.Common.InterProcessComm.IInterProcessConnection
          clientPipe=null;

        try
        {
          // wait for the service to start before connecting
          WaitForService();				

          // create a mutex to put a wait handle in case another commandlauncher is installing/uninstalling an SU
          CreateCommandlauncherMutex(command);

          // use the pipe connection making sure the action can be interrupted
          clientPipe=new Tvsu.Service.Common.NamedPipes.ClientPipeConnection("SUPipeServer",".");
          clientPipe.Connect();
          clientPipe.Write(command);
          returnCode = int.Parse(clientPipe.Read());
          clientPipe.Close();
        }
        catch(Exception e)
        {
          // in non error situations, dispose function will not do anything because we already closed the connection
          // if there was an error and we are stuck in the middle of an opperation, Dispose will break the connection
          if (clientPipe != null)
          {
            clientPipe.Dispose();
          }

          serviceLogger.Severe("Error executing command(Limited user-after a call to suservice): ",e);
        }
        finally
        {
          // release the mutex
          ReleaseCommandLauncherMutex();
        }
      }
      else //user has an Administrator credentials, execute the command normally		
      {

        serviceLogger.Info("The current user is an administrator, we'll install under the administrator context");

        try
        {				
          // Administrators run the command in this process without the service or the mutex.
          Executor commandExecutor =
            ClientExecutor.Instance(command);
          returnCode = int.Parse(commandExecutor.Execute());
        }
        catch (Exception e)
        {
          serviceLogger.Severe("Error executing command(under Administrator context in TvsuCommandLauncher): " +
            command, e);
        }
      }				
      serviceLogger.Info("Command execution duration was: "+DateTime.Now.Subtract(dt).TotalMilliseconds.ToString()+" Miliseconds");
      return returnCode;
    }

    /// <summary>
    /// Commands for uacsdk.exe skip the mutex and only pause, so the mutex stays null and the later
    /// release does nothing.
    /// </summary>
    private static void CreateCommandlauncherMutex(string cmd)
    {
      if (cmd.IndexOf("uacsdk.exe") != -1)
      {
        // Sleep for 1 second (follow up the start_service event)
        Thread.Sleep(1000);

        return;
      }

      try
      {
        bool createdNew;
        // The name has no Global\ prefix, so launchers are serialized only within the same
        // session. The field is assigned before WaitOne, so the finally block can release it even
        // if WaitOne throws AbandonedMutexException, which still grants ownership.
        commandLauncherMutex=new Mutex(true,"TvsuCommandLauncher", out createdNew);
        if (!createdNew)
        {
          // wait until this mutex is released
          commandLauncherMutex.WaitOne();
        }
      }
      catch(Exception e)
      {
        serviceLogger.Severe("CreateCommandlauncherMutex exception:"+e.Message);
      }
    }

    private static void ReleaseCommandLauncherMutex()
    {
      try
      {
        if(commandLauncherMutex!=null)
        {
          // The field is cleared so that a second release call does nothing instead of releasing a
          // mutex that is no longer held.
          commandLauncherMutex.ReleaseMutex();
          commandLauncherMutex=null;
        }
      }
      catch(Exception e)
      {
        serviceLogger.Severe("ReleaseCommandLauncherMutex exception:"+e.Message);
      }
    }

    private static void WaitForService()
    {
      System.ServiceProcess.ServiceController sc=new System.ServiceProcess.ServiceController("SUService", ".");

      // Waits up to 5 minutes. If the service is not running by then this throws, and callers log
      // it and return int.MinValue.
      sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0,5,0));
    }

    private static string ReadRegKey(string KeyName)
    {
      string result = "";
      try
      {
        RegistryKey RootKey = Registry.LocalMachine;
        RegistryKey SubKey = RootKey.OpenSubKey(subKey);
        //If the RegistrySubKey doesn't exist -> (null)
        if (SubKey == null)
        {
          return result;
        }
        else
        {
          // A missing value makes GetValue return null; the exception is caught below and "" is
          // returned.
          result = SubKey.GetValue(KeyName).ToString();
          serviceLogger.Info("Reading registry " + KeyName);
        }
      }
      catch (Exception e)
      {
        serviceLogger.Severe("Error reading registry key: " + KeyName, e);
      }
      return result;
    }

    /// <summary>
    /// Runs any command, not only installers, and returns its exit code. int.MinValue means it
    /// could not be started or awaited.
    /// </summary>
    private static int InstallService(string cmd, string args)
    {
      int result = int.MinValue;
      try
      {
        Process process = new Process();
        ProcessStartInfo startInfo = new ProcessStartInfo(cmd, args);
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo = startInfo;
        process.Start();
        while(!process.HasExited)
        {
          process.WaitForExit();
        }
        result = process.ExitCode;
        process.Close();
        serviceLogger.Info("service install return code:" + result);	
      }
      catch(Exception e)
      {
        serviceLogger.Severe("Error installing service",e);
      }
      return result;
    }
  }
}
