using System;
using System.Management;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Telrevex.Util.Log;

namespace Telrevex.Util
{
    /// <summary>
    /// Reports whether a process runs by trying four lookups in turn; any one that finds it is
    /// enough.
    /// </summary>
    public class ProcessRunningUtil
    {

        /// <summary>
        /// get the process info by windows snapshot function
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot([In]uint dwFlags, [In]uint th32ProcessID);
        /// <summary>
        /// get the first process info by windows snapshot function
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool Process32First([In]IntPtr hSnapshot, ref PROCESSENTRY32 lppe);
        /// <summary>
        /// get the process info by windows snapshot function 
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool Process32Next([In]IntPtr hSnapshot, ref PROCESSENTRY32 lppe);
        /// <summary>
        /// close the snapshot handle
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle([In]IntPtr hObject);
        /// <summary>
        /// get the process info by cpp tool
        /// </summary>
        [DllImport(@"tools.dll", EntryPoint = "IsProcessRunning")]
        static private extern bool IsProcessRunningDll(String appName);


        // hold the private shared application log 
        private static ILogger logger = new NullLogger();

		/// <summary>
		/// Logger via which to log the process lookups.
		/// </summary>
		/// <value>The logger.</value>
		public static ILogger Logger
		{
			get
			{
				return logger;
			}
			set
			{
				if (value == null)
				{
					// Rejecting null keeps the logger usable without checks; the default is a
					// NullLogger.
					throw new NullReferenceException("The logger can not be null");
				}
				logger = value;
			}
		}
        /// <summary>The dwFlags parameter can have the following values. 
        /// For more detailed info please see tlhelp32.h in Platform SDK.
        /// </summary>
        [Flags]
        private enum SnapshotFlags : uint
        {
            /// <summary>
            /// Only Process is passed to CreateToolhelp32Snapshot.
            /// </summary>
            HeapList = 0x00000001,
            Process = 0x00000002,
            Thread = 0x00000004,
            Module = 0x00000008,
            Module32 = 0x00000010,
            Inherit = 0x80000000,
            All = 0x0000001F
        }
        /// <summary>
        /// CharSet.Auto must match the imported snapshot functions, or szExeFile is read with the
        /// wrong character width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct PROCESSENTRY32
        {
            /// <summary>
            /// Matches the fixed buffer of szExeFile, which is marshaled inline as 260 characters.
            /// </summary>
            const int MAX_PATH = 260;
            internal UInt32 dwSize;
            internal UInt32 cntUsage;
            internal UInt32 th32ProcessID;
            /// <summary>
            /// IntPtr keeps the layout correct on both 32-bit and 64-bit processes.
            /// </summary>
            internal IntPtr th32DefaultHeapID;
            internal UInt32 th32ModuleID;
            internal UInt32 cntThreads;
            internal UInt32 th32ParentProcessID;
            internal Int32 pcPriClassBase;
            internal UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            internal string szExeFile;
        }

        #region public method

        public static void Main()
        {

        }
        /// <summary>
        /// tell if a process is running base on its name in windows system
        /// </summary>
        /// <param name="processName">the name of the process to know if its running or not</param>
        /// <returns>true if the process is running, false if the process is not running</returns>
        public static bool IsProcessRunning(String processName)
        {
            // Short-circuits: the first lookup that returns true stops the rest. The tool lookup
            // runs only when the other three failed, and it has no try/catch, so a failure to load
            // tools.dll propagates to the caller.
            return (IsProcessRunningByName(processName) || IsProcessRunningByWMI(processName) ||
                IsProcessRunningBySnapShot(processName) || IsProcessRunningByTool(processName));
        }
        #endregion public method

        #region private method
        /// <summary>
        /// tell if a process is running base on its name in windows system by system.diagnostic.process
        /// </summary>
        /// <param name="processName">the name of the process to know if its running or not</param>
        /// <returns>true if the process is running, false if the process is not running</returns>
        private static bool IsProcessRunningByName(String processName)
        {
            bool result = false;
            try
            {
                // Expects the name without extension: "notepad" matches, "notepad.exe" does not.
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes != null && processes.Length > 0)
                {
                    logger.Log(Level.Info, "find process: " + processName + " by Sysem.Diagnostics");
                    result = true;
                }
            }
            catch (Exception e)
            {
                logger.Log(Level.Severe, "Can't get the process from system. error message: " + e.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// tell if a process is running base on its name in windows system by WMI query
        /// </summary>
        /// <param name="processName">the name of the process to know if its running or not</param>
        /// <returns>true if the process is running, false if the process is not running</returns>
        private static bool IsProcessRunningByWMI(String processName)
        {
            bool result = false;
            object executablePath = null;
            string query = "SELECT * FROM Win32_Process";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

                // Enumerates every process and stops at the first match.
                foreach (ManagementObject item in searcher.Get())
                {

                    PropertyDataCollection Property = item.Properties;
                    executablePath = Property["ExecutablePath"].Value;
                    // Compared case-insensitively by file name without extension; processes whose
                    // ExecutablePath is null are skipped.
                    if (executablePath != null && Path.GetFileNameWithoutExtension(executablePath.ToString()).ToUpper() == processName.ToUpper())
                    {
                        logger.Log(Level.Info, "find process: " + processName + " by WMI");
                        result = true;
                        break;
                    }

                }
            }
            catch (Exception e)
            {
                logger.Log(Level.Severe, "Can't get the process from WMI. error message: " + e.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// tell if a process is running base on its name in windows system by snapshot api
        /// </summary>
        /// <param name="processName">the name of the process to know if its running or not</param>
        /// <returns>true if the process is running, false if the process is not running</returns>
        private static bool IsProcessRunningBySnapShot(String processName)
        {
            bool result = false;
            try
            {


                PROCESSENTRY32 pe32;
                pe32 = new PROCESSENTRY32();
                // dwSize must be set before Process32First, or the call fails.
                pe32.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
                IntPtr hProcessList;

                //CreateToolhelp32Snapshot is the win32 api, that capture the process data
                hProcessList = CreateToolhelp32Snapshot((uint)SnapshotFlags.Process, 0);
                if (Process32First(hProcessList, ref pe32))
                {
                    do
                    {
                        // Unlike the WMI lookup, this comparison is case-sensitive.
                        if (processName == Path.GetFileNameWithoutExtension(pe32.szExeFile))
                        {
                            logger.Log(Level.Info, "find process: " + processName + " by Snapshot");
                            result = true;
                            break;
                        }
                    }
                    while (Process32Next(hProcessList, ref pe32));
                }
                else
                {
                    logger.Log(Level.Severe, "Can't get the process from snapshot. error code: {0}" + Marshal.GetLastWin32Error());
                    result = false;
                }
                // Closed whether or not a match was found.
                CloseHandle(hProcessList);

            }
            catch (Exception e)
            {
                logger.Log(Level.Severe, "Can't get the process from snapshot. error message: " + e.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// tell if a process is running base on its name in windows system by C++ tool
        /// </summary>
        /// <param name="processName">the name of the process to know if its running or not</param>
        /// <returns>true if the process is running, false if the process is not running</returns>
        private static bool IsProcessRunningByTool(String processName)
        {
            bool result = false;
            // tools.dll must be on the DLL search path when this is first called.
            result = IsProcessRunningDll(processName);
            if (result)
            {
                logger.Log(Level.Info, "find process: " + processName + " by Tool");
            }
            else
            {
                // Logged as Severe because this is the last lookup; false here means no lookup
                // found the process.
                logger.Log(Level.Severe, "can't find process: " + processName + " by Tool");
            }
            return result;
        }
        #endregion private method
    }
}
