using System;
using System.Collections;
using System.Security.Principal;

namespace Telrevex.Util
{
	/// <summary>
	/// Facts about the system and the session that the components share.
	/// </summary>
	public class EnvironmentUtilities
	{
		private static Hashtable failedRepository = new Hashtable();
		private static string contentMode;

		private EnvironmentUtilities()
		{
		}

		/// <summary>
		/// Whether the current user is an administrator.
		/// </summary>
		public static bool IsAdministrator
		{
			get
			{
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				// With UAC on, this is true only in an elevated process, since the filtered token
				// lacks the Administrators group.
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		/// <summary>
		/// Whether the system is Windows Vista or a later Windows.
		/// </summary>
		public static bool IsWindowsVista
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				// Vista is NT 6.0; every later Windows also has major version 6 or above.
				return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
			}
		}

		/// <summary>
		/// The repositories that could not be reached in this session, keyed by their upper-cased path.
		/// </summary>
		public static Hashtable FailedRepository
		{
			// Returns the live table, so an entry added by one caller is seen by all for the rest
			// of the process.
			get { return failedRepository; }
		}

		/// <summary>
		/// The content mode of the session.
		/// </summary>
		public static string ContentMode
		{
			// Null until a caller sets it.
			get { return contentMode; }
			set { contentMode = value; }
		}
	}
}
