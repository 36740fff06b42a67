/*
 * Runs a full program launch. It exits without administrator rights and enforces a single running
 * instance. It then prepares the machine: native temp cleanup, removal of an autorun entry,
 * handling of a pending uts.exe update client, first-run service setup and the shared data folder.
 * Finally it dispatches on the first command-line argument to the GUI, command-line, scheduler,
 * continue-after-reboot, search or history path. The install directory and the previous launch
 * arguments are read from the registry once, when the static fields initialize. Each recognized
 * launch path writes its arguments back to the registry, and a later duplicate instance reads them
 * in ShowSingletonMessage to choose its message. Main's finally always releases the singleton
 * mutex, closes the splash, deletes the session folder and, unless a duplicate is exiting, kills
 * UNCServer.exe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvsu.Util;
using Telrevex.Util;
using Tvsukernel.Logic;
using Dialogs = Tvsukernel.Dialogs;
using Tvsukernel.Dialogs.SchedulerWithAdvanceOption;
using UtilTool = Tvsu.Util.Tools;
using Microsoft.Win32;

namespace Tvsukernel
{
    public class Startup
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE that holds the install directory and the last
        /// launch arguments, with the scheduler and runtime preferences in subkeys below it.
        /// </summary>
        private const string REGISTRY_TVSU_ROOT_ENTRY = @"Software\Evritra\System Update";
        private const string REGISTRY_INSTALL_DIRECTORY_ENTRY = "InstallationDir";
        /// <summary>
        /// Mode keywords matched against the first argument after every '/' and '-' is stripped.
        /// PACKAGE is compared case-insensitively through ToUpper, and CM goes through
        /// StringUtilities.Compare. The others must match with the exact casing shown.
        /// </summary>
        private const string TELREVEX = "TELREVEX";
        private const string SCHEDULER = "SCHEDULER";
        private const string GUI = "GUI";
        private const string MESSAGE = "MESSAGE";
        private const string COMMANDLINE = "CM";
        private const string CONTINUE_INSTALLING = "CONTINUEINSTALL";
        private const string BEGIN_SEARCH = "BeginSearch";
        private const string SHOWHISTORY = "ShowHistory";
        private const string PACKAGE = "PACKAGE";
        private const String FIREWALL_REGISTRY_STANDARD = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile\AuthorizedApplications\List";
        private const String FIREWALL_REGISTRY_DOMAIN = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\DomainProfile\AuthorizedApplications\List";

        private static readonly string INSTALL_DIRECTORY = GetInstallDirectory;
        private static readonly string UTS_FILE_DIRECTORY = INSTALL_DIRECTORY + @"\newclient";
        private static readonly string UTS_FILE = UTS_FILE_DIRECTORY + @"\uts.exe";
        private static readonly string UTS_CONFIG_FILE = UTS_FILE_DIRECTORY + @"\uts.exe.config";
        private static readonly string UTS_TEMP_DIRECTORY = Directory.GetParent(UTS_FILE).FullName + @"\temp";
        private static readonly string UTS_TEMP_FILE = UTS_TEMP_DIRECTORY + @"\uts.exe";
        private static readonly string UTS_CONFIG_TEMP_FILE = UTS_TEMP_DIRECTORY + @"\uts.exe.config";
        private const string APPNAME = "Tvsu";
        private CommandLineParameters cmdLine = null;

        /// <summary>
        /// Arguments stored by an earlier launch through SetLastLaunchArgs, read once at type
        /// initialization, so a duplicate instance sees what the running one wrote. The value is
        /// null if only the value is missing and "" if the key is missing.
        /// </summary>
        private static readonly string LAUNCH_ARGS = GetLastLaunchArgs;
        private const string LAST_LAUNCH_ARGS = "LastLaunchedArgs";
        private const string REGISTRY_TVSU_RUNTIME = @"\Preferences\UCSettings\RunTime";

        private const string INVOKE_STYLE = "InvokeStyle";
        private const string UNC_SERVER_NAME = "UNCServer.exe";

        private const string UNC_TEMP_PATH = @"C:\TvsuSession";

        [DllImport("tvsutil.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern void CleanTemp();
        [DllImport("tvsutil.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern Int32 KillProcess(string process);
        [DllImport("tvsutil.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool GetSystemInfoData(StringBuilder pOut);

        static App app = null;
        /// <summary>
        /// Cleared only when this process is a duplicate, so its exit leaves UNCServer.exe running
        /// for the first instance.
        /// </summary>
        private static bool bKillUNCServer = true;
        public static App MyApp
        {
            get { return app; }
            set { app = value; }
        }

        public static bool BKillUNCServer 
        {
            get { return bKillUNCServer; }
            set { bKillUNCServer = value; }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            }
            catch
            {

            }

            // Without administrator rights the process ends silently: no dialog is shown, and the
            // try/finally below is never entered, so no cleanup runs.
            if (!EnvironmentUtilities.IsAdministrator)
            {
                return;
            }

            try
            {
                try
                {
                    try
                    {
                        Process[] pname =
                                 System.Diagnostics.Process.GetProcessesByName("Tvsukernel");

                        // More than one Tvsukernel process means another is running or closing.
                        // The 3-second wait comes before the singleton check, so an instance that
                        // is just closing can release the singleton mutex first.
                        if ((pname != null) && (pname.Length > 1))
                        {
                            System.Threading.Thread.Sleep(3000);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // A duplicate shows its message and returns. The finally still disposes the
                    // mutex handle and deletes the session folder, but it skips the UNCServer
                    // kill.
                    if (Telrevex.Singleton.AmIFirst(Startup.APPNAME) == false)
                    {
                        BKillUNCServer = false;
                        ShowSingletonMessage(args);
                        return;
                    }

                    //Need to add the item in Win GDI ResClean File Black List
                    //这里实际上是创建了一个System.Windows.Controls.RichTextBox对象，从而完全WPF文件
                    //的加载，这样resclean就不会删除下面这个文件了
                    try
                    {
                        System.Windows.Controls.RichTextBox EMPTY_BOX = new System.Windows.Controls.RichTextBox();
                    }
                    catch (Exception)
                    { }

                    //Important function for TVSU
                    CleanTemp();

                    // Removes the TVSUAfterExternalReboot value from the machine Run key, so that
                    // entry does not start the program again at the next logon.
                    RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "TVSUAfterExternalReboot");

                    // The UTS check runs before the remaining setup steps. When uts.exe is handed
                    // off, the later steps run only if control comes back from SUExitEnvironment.
                    LaunchUTS();

                    CheckFirstRun();

                    CheckFolderExist();

                    Startup startup = new Startup();
                    startup.LaunchApplication(args);
                }
                catch (Exception)
                {
                    // Any exception in setup or launch ends the program quietly, and the finally
                    // still runs its cleanup.
                    return;
                }
            }
            finally
            {
                // Dispose singleton app mutex.
                Telrevex.Singleton.Dispose();
                UtilTool.KillSplash();

                try
                {
                    if (Directory.Exists(UNC_TEMP_PATH))
                        Directory.Delete(UNC_TEMP_PATH, true);
                }
                catch (Exception)
                {
                }

                if (bKillUNCServer)
                {
                    KillProcess(Startup.UNC_SERVER_NAME);
                }
            }
        }

        private static void CheckFolderExist()
        {
            string sAllUsers = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE"); // C:\ProgramData
            try
            {
                // Tries the SystemUpdate folder under ALLUSERSPROFILE first. If that folder still
                // does not exist afterwards, it falls back to the same folder under
                // CommonApplicationData. Creation failures in either step are ignored.
                if (!Directory.Exists(sAllUsers + "\\Evritra\\SystemUpdate"))
                {
                    Directory.CreateDirectory(sAllUsers + "\\Evritra\\SystemUpdate");
                }
            }
            catch (Exception)
            { }

            if (Directory.Exists(sAllUsers + "\\Evritra\\SystemUpdate") == false)
            {
                try
                {
                    if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\SystemUpdate\\"))
                    {
                        Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\SystemUpdate\\");
                    }
                }
                catch (Exception)
                { }
            }

        }

        private static void ExecuteCommand(string path, string arg)
        {

            if (new FileInfo(path).Exists)
            {
                Process myProcess = new Process();
                ProcessStartInfo info = new ProcessStartInfo(path, arg);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo = info;

                try
                {
                    myProcess.Start();
                    while (!myProcess.HasExited)
                    {
                        myProcess.WaitForExit();
                    }

                    int ret = myProcess.ExitCode;

                    myProcess.Close();

                }
                catch (Exception)
                {
                }


            }

        }


        /// <summary>
        /// Runs only in a duplicate instance. The mode is the first argument with every '/' and '-'
        /// removed, so "/TELREVEX" and "-TELREVEX" both give TELREVEX. With no arguments the mode
        /// is "".
        /// </summary>
        private static void ShowSingletonMessage(string[] mode)
        {
            String myMode = "";
            if (mode.Length > 0)
            {
                myMode = mode[0].Replace("/", "");
                myMode = myMode.Replace("-", "");

            }
            if (TELREVEX == myMode)
            {
                Tvsukernel.Logic.GUIManager.InitializeGUI();
                string str = "";
                // The running instance's stored arguments get the same stripping, e.g.
                // "/BeginSearch" becomes "BeginSearch". An empty result or BeginSearch picks the
                // close message. Any text containing SCHEDULER in any case, such as "-scheduler",
                // picks the scheduler-running message.
                if (LAUNCH_ARGS.Length > 0)
                {
                    str = LAUNCH_ARGS.Trim().Replace("/", "");
                    str = str.Replace("-", "");
                }

                if (str == "" || str == BEGIN_SEARCH)
                {
                    Dialogs.Messages.ShowStaticMessage(ResourceManager.GetString("AU_SU_CLOSE_MESSAGE"), ResourceManager.ActiveUpdateName, Dialogs.Messages.MessageType.INFORMATION, false);
                }
                else if (str.ToUpper().IndexOf(SCHEDULER) >= 0)
                {

                    Dialogs.Messages.ShowStaticMessage(ResourceManager.GetString("AU_SCHEDULER_IS_RUNNING_MESSAGE"), ResourceManager.ActiveUpdateName, Dialogs.Messages.MessageType.INFORMATION, false);
                }
                else
                {
                    Dialogs.Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Dialogs.Messages.MessageType.ERROR, false);
                }
            }

            else if (!StringUtilities.Compare(myMode, COMMANDLINE, true))
            {
                Tvsukernel.Logic.GUIManager.InitializeGUI();
                Dialogs.Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Dialogs.Messages.MessageType.ERROR, false);
            }
        }

        /// <summary>
        /// Joins the arguments with single spaces and stores them as LastLaunchedArgs through
        /// RegistryUtil's command string. For example, {"/CM", "-search"} is written as "/CM
        /// -search", and LAUNCH_ARGS reads this back in a later process.
        /// </summary>
        private void SetLastLaunchArgs(string[] arguments)
        {
            string val = "";
            for (int i = 0; i < arguments.Length; i++)
            {
                val += arguments[i] + " ";
            }
            RegistryUtil.ExecuteRegistryOperation(@"/add /path HKEY_LOCAL_MACHINE\" + REGISTRY_TVSU_ROOT_ENTRY + @" /key " + LAST_LAUNCH_ARGS + " /value " + val.Trim() + " /type sz");
        }

        /// <summary>
        /// Creates each missing level of the Scheduler key path in turn, then writes the default
        /// notify-mode values. When RunOn or RunAt is missing or empty, it first starts the service
        /// and runs "susetsched.exe create", waiting for it to exit. Any exception abandons the
        /// remaining steps silently.
        /// </summary>
        private static void CreateUserDefaultSchedulerReg()
        {

            // Default Scheduler values for Notify mode.
            String frequency = "MONTHLY";
            String notifyOptions = "NOTIFY";
            String schedulerAbility = "YES";
            String schedulerLock = "SHOW";
            String searchMode = "RECOMMENDED";
            try
            {
                Random myRandomDate = new Random();
                // Next(1000) % 23 gives 0..22, and the loop rejects 0, so the hour is 1..22; e.g.
                // 500 % 23 = 17. Minute and second use % 59, giving 1..58, and the day uses % 28,
                // giving 1..27, so every month contains the chosen day.
                Int32 Hour = myRandomDate.Next(1000) % 23;
                while (Hour == 0)
                {
                    Hour = myRandomDate.Next(1000) % 23;
                }
                Int32 Minute = myRandomDate.Next(1000) % 59;
                while (Minute == 0)
                {
                    Minute = myRandomDate.Next(1000) % 59;
                }
                Int32 Second = myRandomDate.Next(1000) % 59;
                while (Second == 0)
                {
                    Second = myRandomDate.Next(1000) % 59;
                }
                String sRunAt = Hour.ToString("00") + ":" + Minute.ToString("00") + ":" + Second.ToString("00");
                Int32 RunDay = myRandomDate.Next(1000) % 28;
                while (RunDay == 0)
                {
                    RunDay = myRandomDate.Next(1000) % 28;
                }
                RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update", true);
                if (reg == null)
                {
                    reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra", true).CreateSubKey("System Update");
                }
                reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences", true);
                if (reg == null)
                {
                    reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update", true).CreateSubKey("Preferences");
                }
                reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings", true);
                if (reg == null)
                {
                    reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences", true).CreateSubKey("UserSettings");
                }
                reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true);
                if (reg == null)
                {
                    reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings", true).CreateSubKey("Scheduler");
                }
                if (reg.GetValue("RunOn") == null || reg.GetValue("RunOn").ToString() == "" || reg.GetValue("RunAt") == null || reg.GetValue("RunAt").ToString() == "")
                {
                    UtilTool.StartService();
                    String installDir = Tvsu.Environment.EnvironmentManager.InstallDirectory;
                    if (installDir.EndsWith("\\"))
                        installDir = installDir.Substring(0, installDir.Length - 1);
                    Process susetsched = new Process();
                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    processInfo.FileName = installDir + "\\susetsched.exe";
                    processInfo.Arguments = "create";
                    processInfo.CreateNoWindow = true;
                    susetsched.StartInfo = processInfo;
                    susetsched.Start();
                    while (!susetsched.HasExited)
                    {
                        susetsched.WaitForExit();
                    }
                }

                // These five values are overwritten every time this method runs. RunOn and RunAt
                // below are filled only if they are still missing after susetsched.exe, so an
                // existing run time is kept.
                reg.SetValue("Frequency", frequency);
                reg.SetValue("NotifyOptions", notifyOptions);
                reg.SetValue("SchedulerAbility", schedulerAbility);
                reg.SetValue("SchedulerLock", schedulerLock);
                reg.SetValue("SearchMode", searchMode);

                if (reg.GetValue("RunOn") == null || reg.GetValue("RunOn").ToString() == "" || reg.GetValue("RunAt") == null || reg.GetValue("RunAt").ToString() == "")
                {
                    reg.SetValue("RunOn", RunDay.ToString());
                    reg.SetValue("RunAt", sRunAt);
                }
                reg.Close();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Reports false when the Scheduler key or any of its five values is missing, which makes
        /// LaunchApplication write the defaults. If reading throws, it reports true and no defaults
        /// are written.
        /// </summary>
        private static bool UserSchedulerExist()
        {

            bool bExist = true;
            try
            {

                if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler") == null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("Frequency") == null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("NotifyOptions") == null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("SchedulerAbility") == null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("SchedulerLock") == null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("SearchMode") == null)
                {

                    bExist = false;
                }
            }
            catch (Exception)
            {
            }
            return bExist;
        }

        private static void SetFireWallValues()
        {
            try
            {
                string keyValName = GetInstallDirectory + "tvsu.exe";
                string keyVal = GetInstallDirectory + "tvsu.exe:*:Enabled:Evritra System Update";

                RegistryKey Reg_Std = Registry.LocalMachine.OpenSubKey(FIREWALL_REGISTRY_STANDARD, true);
                Reg_Std.SetValue(keyValName, keyVal);
                Reg_Std.Close();

                RegistryKey Reg_Dom = Registry.LocalMachine.OpenSubKey(FIREWALL_REGISTRY_DOMAIN, true);
                Reg_Dom.SetValue(keyValName, keyVal);
                Reg_Dom.Close();
            }
            catch (Exception)
            {
            }

        }

        private static String GetSecurityCode()
        {
            StringBuilder info = new StringBuilder(256);
            GetSystemInfoData(info);
            return info.ToString();
        }

        /// <summary>
        /// When newclient holds uts.exe, moves it and its config into newclient\temp and starts it
        /// from there. Once it starts, kills UNCServer.exe and calls SUExitEnvironment. When the
        /// folder exists without uts.exe, deletes the folder.
        /// </summary>
        private static void LaunchUTS()
        {
            if (File.Exists(Startup.UTS_FILE))
            {
                if (!Directory.Exists(Startup.UTS_TEMP_DIRECTORY))
                {
                    Directory.CreateDirectory(Startup.UTS_TEMP_DIRECTORY);
                }
                try
                {
                    // A failed move is ignored, and the start below still uses the temp path. If
                    // no copy is there, the start throws, the exception is swallowed and startup
                    // goes on.
                    File.Move(Startup.UTS_FILE, Startup.UTS_TEMP_FILE);
                    if (File.Exists(Startup.UTS_CONFIG_FILE))
                    {
                        File.Move(Startup.UTS_CONFIG_FILE, Startup.UTS_CONFIG_TEMP_FILE);
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    Process utsProc = new Process();
                    utsProc.StartInfo.FileName = Startup.UTS_TEMP_FILE;
                    bool started = utsProc.Start();
                    if (started)
                    {
                        KillProcess(Startup.UNC_SERVER_NAME);
                        Tvsu.Util.Tools.SUExitEnvironment();
                    }
                }
                catch (Exception)
                {

                }
            }
            else if (Directory.Exists(UTS_FILE_DIRECTORY))
            {
                // Retries every 5 seconds until the folder is gone, so startup blocks for as long
                // as deletion keeps failing.
                do
                {
                    try
                    {
                        Directory.Delete(UTS_FILE_DIRECTORY, true);
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(5000);
                    }
                }
                while (Directory.Exists(UTS_FILE_DIRECTORY));
            }
        }

        /// <summary>
        /// Returns "" when the root key is missing, because the null key throws and the exception
        /// is caught. Returns null when the value is missing or is not a string.
        /// </summary>
        private static String GetInstallDirectory
        {
            get
            {
                try
                {
                    RegistryKey rootKey =
                        Registry.LocalMachine.OpenSubKey(REGISTRY_TVSU_ROOT_ENTRY);

                    return rootKey.GetValue(REGISTRY_INSTALL_DIRECTORY_ENTRY) as String;
                }
                catch (Exception)
                {

                }

                return "";
            }
        }

        /// <summary>
        /// Same lookup rules as GetInstallDirectory, applied to the LastLaunchedArgs value.
        /// </summary>
        private static String GetLastLaunchArgs
        {
            get
            {
                try
                {
                    RegistryKey rootKey =
                        Registry.LocalMachine.OpenSubKey(REGISTRY_TVSU_ROOT_ENTRY);

                    return rootKey.GetValue(LAST_LAUNCH_ARGS) as String;
                }
                catch (Exception)
                {

                }

                return "";
            }
        }

        /// <summary>
        /// Sets the MANUAL style both in the SDK and in the registry before opening the main
        /// window, so both report the same invoke style.
        /// </summary>
        private void LaunchGUI()
        {
            SuSdk.StartMode = "MANUAL";
            this.SetInvokeStyleInRegistry("MANUAL");
            Logic.GUIManager.StartGUI();
        }

        private void LaunchScheduler(String[] arguments)
        {
            PrintArray("Launching SCHEDULER with parameters", arguments);
        }

        /// <summary>
        /// Defaults to MANUAL and switches to SCHEDULER if any argument ends with lowercase
        /// "scheduler", e.g. {"-search", "-scheduler"}. The check is case-sensitive and stops at
        /// the first match. The arguments, without the mode word, then go to CommandLineParameters.
        /// </summary>
        private void LaunchCommandLine(String[] arguments)
        {
            PrintArray("Launching COMMAND LINE with parameters", arguments);
            SuSdk.StartMode = "MANUAL";
            this.SetInvokeStyleInRegistry("MANUAL");
            foreach (string item in arguments)
            {
                if (item.EndsWith("scheduler"))
                {
                    SuSdk.StartMode = SCHEDULER;
                    this.SetInvokeStyleInRegistry(SCHEDULER);
                    break;
                }
            }

            cmdLine = new CommandLineParameters();
            cmdLine.StartCommandLineParameters(arguments);

        }

        private void LaunchContinueInstallingAfterReboot(String[] arguments)
        {
            ContinueAfterReboot cda = new ContinueAfterReboot();
            cda.StartAfterReboot(arguments);
        }

        private void LaunchSearchingAfterUTS()
        {
            SuSdk.StartMode = "MANUAL";
            this.SetInvokeStyleInRegistry("MANUAL");
            Logic.GUIManager.StartSearchProgressGUI();
        }

        private void PrintArray(String title, String[] arrayPrint)
        {
            try
            {
                StringBuilder strDebug = new StringBuilder(title);
                strDebug.Append(" ");
                for (int i = 0; i < arrayPrint.Length; i++)
                {
                    strDebug.Append(arrayPrint[i]);
                    strDebug.Append(" ");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the scheduler defaults if any are missing, then picks a launch path from the
        /// first argument. With no arguments it records them and opens the GUI.
        /// </summary>
        private void LaunchApplication(String[] args)
        {

            if (!UserSchedulerExist())
            {
                CreateUserDefaultSchedulerReg();
            }

            if (args == null || args.Length == 0)
            {
                SetLastLaunchArgs(args);

                LaunchGUI();
                return;
            }

            PrintArray("User Parameters: ", args);

            // Every '/' and '-' is removed, not just a leading one, e.g. "/CONTINUE-INSTALL"
            // becomes "CONTINUEINSTALL".
            string firstArg = args[0];
            firstArg = firstArg.Replace("/", "");
            firstArg = firstArg.Replace("-", "");

            // The first Remove deletes an element equal to the stripped word, which matches only
            // when args[0] had no prefix. Otherwise the second Remove drops args[0] as written.
            // For {"/CM", "-x"}, the first Remove finds nothing, the count stays 2, and removing
            // "/CM" leaves {"-x"}. A lone {"/CM"} leaves an empty array.
            ArrayList tempSet = new ArrayList(args);
            tempSet.Remove(firstArg);
            String[] arguments;
            if (tempSet.Count == 0)
            {
                arguments = new string[] { };
            }
            else
            {
                tempSet.Remove(args[0]);
                arguments = (String[])tempSet.ToArray(typeof(string));
            }

            // For TELREVEX and PACKAGE this method only records the arguments and starts nothing.
            // A first argument that matches no keyword is neither recorded nor launched.
            if (TELREVEX == firstArg)
            {
                SetLastLaunchArgs(args);
            }
            else if (PACKAGE == firstArg.ToUpper())
            {
                SetLastLaunchArgs(args);
            }
            else if (SCHEDULER == firstArg)
            {
                SetLastLaunchArgs(args);
                LaunchScheduler(arguments);
            }
            else if (StringUtilities.Compare(COMMANDLINE, firstArg, true))
            {
                SetLastLaunchArgs(args);

                this.LaunchCommandLine(arguments);
            }
            else if (CONTINUE_INSTALLING == firstArg)
            {
                SetLastLaunchArgs(args);
                this.LaunchContinueInstallingAfterReboot(arguments);
            }
            else if (BEGIN_SEARCH == firstArg)
            {
                SetLastLaunchArgs(args);
                this.LaunchSearchingAfterUTS();
            }
            else if (SHOWHISTORY == firstArg)
            {
                SetLastLaunchArgs(args);
                Tvsukernel.Logic.GUIManager.StartHistoryGUI();

            }
        }

        /// <summary>
        /// Writes InvokeStyle under the root key's Preferences\UCSettings\RunTime subkey. A failure
        /// is ignored, so the launch continues even if the style was not stored.
        /// </summary>
        private void SetInvokeStyleInRegistry(String val)
        {
            try
            {
                RegistryUtil.ExecuteRegistryOperation(@"/add /path HKEY_LOCAL_MACHINE\" + REGISTRY_TVSU_ROOT_ENTRY + REGISTRY_TVSU_RUNTIME + @" /key " + INVOKE_STYLE + " /value " + val + " /type sz");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Treats a missing FirstTimeRun, or "true" in any case, as a first run. It then sets up
        /// the service trigger start with the install directory and writes "false" only on success,
        /// so a failed attempt is repeated on the next launch. An exception resets the flag to
        /// "true" for the same reason.
        /// </summary>
        private static void CheckFirstRun()
        {
            try
            {
                if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("FirstTimeRun") == null ||
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("FirstTimeRun").ToString().ToUpper() == "TRUE")
                {
                    bool bSuccess = false;

                    bSuccess = Tvsu.Util.Tools.SetServiceTriggerStart(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue(REGISTRY_INSTALL_DIRECTORY_ENTRY).ToString());

                    if (bSuccess)
                    {
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update", true).SetValue("FirstTimeRun", "false");
                    }
                }
            }
            catch
            {
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update", true).SetValue("FirstTimeRun", "true");
            }
        }

    }
}
