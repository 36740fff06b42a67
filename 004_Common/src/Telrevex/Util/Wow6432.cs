using System;
using System.Text;
using System.Management;

namespace Telrevex.Util
{
	/// <summary>
	/// Deal with registry/driver/file redirection problem for 32/64 system.
	/// </summary>
	public class Wow6432
	{
        /// <summary>
        /// Each folder name is swapped for its trimmed counterpart. The registry segment is swapped
        /// for an empty string, which leaves a doubled backslash that registryRedirection removes.
        /// </summary>
        private const string driver = "syswow64";
		private const string program = "program files (x86)";
		private const string registry = "wow6432node";
		
		private const string trimmedDriver = "system32";
		private const string trimmedProgram = "program files";
		private const string trimmedRegistry = "";

		private const char splitter = '\\';
 
		public Wow6432()
		{

		}

		/// <summary>
		/// Detect whether the machine is 32 or 64 bit mode.
		/// </summary>
		/// <returns></returns>
        public static string detect3264()
        {
            // Returns AddressWidth as text ("32" or "64"). With several processors the last one
            // read wins, and the result is null when the query returns no rows.
            ConnectionOptions oConn = new ConnectionOptions();
            ManagementScope oMs = new ManagementScope("\\\\localhost", oConn);
            ObjectQuery oQuery = new ObjectQuery("select AddressWidth from Win32_Processor");

            //Execute the query
            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);

            //Get the results
            ManagementObjectCollection oReturnCollection = oSearcher.Get();

            string str = null;
            //With these results, you can get any information you need
            //See http://msdn2.microsoft.com/en-us/library/system.management.managementobjectcollection.aspx
            foreach (ManagementObject oReturn in oReturnCollection)
            { 
                str = oReturn["AddressWidth"].ToString(); 
            }

            return str;
        }

		/// <summary>
		/// Redirect old driver path.
		/// </summary>
		/// <param name="path">old file path</param>
		/// <returns>new file path</returns>
		public static string driverRedirection(string path)
		{
			string rt = null;
			if(path == null)
				return null;
			// trim /n, /t, /r
			path = trimOldPath(path);
			
			// redirect the method if the substring is unique.
			// or keep the original case.
			if(isUnique(path, driver))
			{
				rt = replace(path, driver, trimmedDriver);
			}
			else
			{
				rt = path;
			}
			return rt;
		}

		/// <summary>
		/// Redirect original registery path.
		/// </summary>
		/// <param name="path">old registry path</param>
		/// <returns></returns>
		public static string registryRedirection(string path)
		{
			string rt = null;
			if(path == null)
				return null;
			// trim /n, /t, /r
			path = trimOldPath(path);
			
			// redirect the method if the substring is unique.
			// or keep the original case.
			if(isUnique(path, registry))
			{
				rt = replace(path, registry, trimmedRegistry);
			}
			else
			{
				rt = path;
			}
			// Removing the wow6432node segment leaves "\\": "software\\vendor" becomes
			// "software\vendor".
			return rt.Replace("\\\\", "\\");
		}

		/// <summary>
		/// Redirect original program path.
		/// </summary>
		/// <param name="path">old registry path</param>
		/// <returns></returns>
		public static string programRedirection(string path)
		{
			string rt = null;
			if(path == null)
				return null;
			// trim /n, /t, /r
			path = trimOldPath(path);
			
			// redirect the method if the substring is unique.
			// or keep the original case.
			if(isUnique(path, program))
			{
				rt = replace(path, program, trimmedProgram);
			}
			else
			{
				rt = path;
			}
			return rt;
		}

		/// <summary>
		/// Trim the old input path.
		/// </summary>
		/// <param name="oldPath"></param>
		/// <returns></returns>
		private static string trimOldPath(string oldPath)
		{
			StringBuilder sb = new StringBuilder();
			if(oldPath == null)
				return null;
			string oldP = oldPath.Trim();
			// trim /n, /t, /r
			string[] paths = oldP.Split(splitter);
			// Empty segments are dropped and each segment is trimmed, but spaces inside a segment
			// stay: @"c:\ Syswow64 \ab c.sys" becomes @"c:\Syswow64\ab c.sys".
			for(int i=0; i<paths.Length; i++)
			{
				if(paths[i].Length != 0)
				{
					sb.Append(paths[i].Trim());
					if(i < paths.Length - 1)
						sb.Append("\\");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Check whether the substring appears in the path only one time
		/// </summary>
		/// <param name="path"> the path in which the substring is found</param>
		/// <param name="wowPath"> the sub string we want to find </param>
		/// <returns>true if the substring appears only one time.</returns>
		private static bool isUnique(string path, string wowPath)
		{
			int num = 0;
			string[] paths = path.Split(splitter);
			foreach(string subPath in paths)
			{
				// Only whole segments match, case-insensitively, so "syswow64 abc.sys" does not
				// count.
				if(subPath.ToLower() == wowPath.ToLower())
					num ++;
			}
			if(num == 1)
				return true;

			return false;
		}

		/// <summary>
		/// Replace the old path with the new path
		/// </summary>
		/// <param name="path">input path</param>
		/// <param name="oldSub">old substring</param>
		/// <param name="newSub">new substring</param>
		/// <returns>new substitued path</returns>
		private static string replace(string path, string oldSub, string newSub)
		{
			StringBuilder sb = new StringBuilder();
			string[] paths = path.Split(splitter);
			for(int i=0; i<paths.Length; i++)
			{	
				// The replacement is lower-cased while other segments keep their case:
				// @"c:\Windows\SysWOW64" becomes @"c:\Windows\system32".
				if(paths[i].ToLower() == oldSub.ToLower())
					sb.Append(newSub.ToLower());
				else
				{
					sb.Append(paths[i]);
				}
				if(i < paths.Length - 1)
					sb.Append("\\");
			}
			return sb.ToString();
		}
	
		public static void Main()
		{
			string path = null;
			path = @"c:\Windows\ Syswow64 \ drivers \ab c.sys";
			Console.WriteLine(driverRedirection(path));
			path = @"c:\windows\sysWow64\drivers\syswow64 abc.sys";
			Console.WriteLine(driverRedirection(path));
			path = @"c:\windows\syswow64\syswOW64\drivers\syswo w64abc.sys";
			Console.WriteLine(driverRedirection(path));
			path = @"c:\program files (x86)\vendor\abc.exe";
			Console.WriteLine(programRedirection(path));
			path = @"HKEY_LOCAL_MACHINE\software\wow6432node\vendor\package builder";
			Console.WriteLine(registryRedirection(path));
			Console.ReadLine();
		}
	}
}
