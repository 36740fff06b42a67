/*
 * Reads the free bytes of one logical disk through the WMI Win32_LogicalDisk class. It returns 0
 * when no instance matches or the query fails.
 */
using System;
using System.Management;

namespace Telrevex.Util
{
    public class DiskUtilities
    {
		private const string SCOPE = "Win32_LogicalDisk";
        private const string NAME = "Name";
        private const string FREE_SPACE = "FreeSpace";

        private DiskUtilities()
        {
        }
		
		/// <summary>
		/// The drive is matched against each instance's Name, so pass the form WMI reports, such as
		/// "c:". The loop stops at the first match.
		/// </summary>
		public static long AvailableDiskSpace(string drive)
		{
		    long availableDiskSpace = 0;
		    
		    try
		    {
				ManagementClass managementClass = new ManagementClass(SCOPE);
		        ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
 
		        foreach (ManagementObject managementObject in managementObjectCollection)
		        {
		        	string name = managementObject.GetPropertyValue(NAME) as string;
		            if (StringUtilities.Compare(drive, name, true))
		            {
				        // WMI reports FreeSpace as an unsigned 64-bit value boxed as ulong, so it
				        // must be unboxed as ulong before the cast to long.
				        availableDiskSpace = (long)(ulong)managementObject.GetPropertyValue(FREE_SPACE);
				        break;
		            }
		        }
		    } 
		    catch (Exception e)
		    {
		        // The error is only printed here, and the method still returns 0 for it.
		        Console.WriteLine("An exception ocurred while getting the available disk space. Error-> " + e.Message);
		    }
		    
            return availableDiskSpace;
		}
		
		/// <summary>
		/// Console entry point that prints the free bytes of drive c:.
		/// </summary>
		public static void Main() {
			long diskSpace = AvailableDiskSpace("c:");
			Console.WriteLine(diskSpace);
		}
    }
}
