using System;
using Microsoft.Win32;

namespace Telrevex.Util
{
	/// <summary>
	/// Reads and writes single registry values.
	/// </summary>
	public class RegistryUtilities
	{
		public enum REGUTIL_KEYS
		{
			HKEY_USERS,
			HKEY_CURRENT_USER,
			HKEY_LOCAL_MACHINE
		}

		private RegistryUtilities()
		{
		}

		private static RegistryKey GetRoot(REGUTIL_KEYS root)
		{
			switch (root)
			{
				case REGUTIL_KEYS.HKEY_USERS:
					return Registry.Users;
				case REGUTIL_KEYS.HKEY_CURRENT_USER:
					return Registry.CurrentUser;
				// Any value other than HKEY_USERS or HKEY_CURRENT_USER falls back to
				// HKEY_LOCAL_MACHINE, including an int cast to REGUTIL_KEYS that is outside the
				// enum.
				default:
					return Registry.LocalMachine;
			}
		}

		/// <summary>
		/// Reads a value as a string.
		/// </summary>
		/// <returns>the value, or null when the key or the value does not exist</returns>
		public static string ReadSZ(REGUTIL_KEYS root, string key, string name)
		{
			using (RegistryKey regKey = GetRoot(root).OpenSubKey(key))
			{
				// OpenSubKey returns null for a missing key, so a missing key and a missing value
				// both give null.
				if (regKey == null)
				{
					return null;
				}
				object value = regKey.GetValue(name);
				return value == null ? null : value.ToString();
			}
		}

		/// <summary>
		/// Writes a value, creating the key when it does not exist.
		/// Values other than numbers (DWORD) are written as their string.
		/// </summary>
		/// <returns>true if the value was written</returns>
		public static bool WriteRegistryValue(REGUTIL_KEYS root, string key, string name, object value)
		{
			try
			{
				using (RegistryKey regKey = GetRoot(root).CreateSubKey(key))
				{
					// Only a boxed int is kept as a number (DWORD); long, bool and the rest become
					// strings. A null value throws here, and the catch turns that into false.
					regKey.SetValue(name, value is int ? value : value.ToString());
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Deletes a value.
		/// </summary>
		/// <returns>true if the value was deleted or did not exist</returns>
		public static bool DeleteRegName(REGUTIL_KEYS root, string key, string name)
		{
			try
			{
				using (RegistryKey regKey = GetRoot(root).OpenSubKey(key, true))
				{
					if (regKey != null)
					{
						// Passing false means a missing value raises no exception, so it still
						// counts as success.
						regKey.DeleteValue(name, false);
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
