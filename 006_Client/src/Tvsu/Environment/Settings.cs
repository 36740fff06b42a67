/*
 * Reads and writes registry values of string, multi-string, DWORD and binary type for the client,
 * and imports and exports .reg files through regedit. The getters first try the query with WOW64
 * redirection disabled (when EnvironmentManager.RegSwitch is set), then retry with redirection
 * enabled. They log failures at Fine and rethrow them. The string setters are gated by
 * MatchingTable.WriteOrNot. On a non-administrator, non-Vista account they append entries to the
 * su.reg text file instead of writing the registry. BackupUserSettings exports the UserSettings
 * subtree to usersettings.reg, and RestoreUserSettings imports and then deletes that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text;

using Microsoft.Win32;
using Tvsu.Helpers;
using Telrevex.Util;
using Tvsu.Gur;
using Tvsu.Util.Log;
using Telrevex.Util.Log;

 
namespace Tvsu.Environment
{
	public class Settings
	{
        
         #region properities
        
        protected string path;//path for the reg file
        /// <summary>
        /// Static fields shared by every caller. getRegistryValueSZ and getRegistryValueSZM
        /// overwrite them on each call and return them.
        /// </summary>
        private static String val = "";
        private static String[] valArray;
        static Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
		/// <summary>
		/// Registry text file that collects writes made by non-administrator users; ImportRegFile
		/// can apply it later.
		/// </summary>
		public static string RegFile = (EnvironmentManager.InstallDirectory + @"session\su.reg");
        /// <summary>
        /// Target of BackupUserSettings and source of RestoreUserSettings.
        /// </summary>
        private static string UserSettingsRegFile = (EnvironmentManager.InstallDirectory +"usersettings.reg");
        #endregion

		public Settings()
		{
			path = "";
		}

        public Settings(string filepath)
        {
            this.path = filepath;
        }
        //util for get registry key


        public static RegistryKey getRegistryKey(string root)
        {
            RegistryKey rootKey= null;

            // Maps a hive name to its root key. Any other string, such as "HKLM", gives null, and
            // every setter then does nothing.
            switch (root)
            {
                case "HKEY_CLASSES_ROOT":
                    rootKey = Registry.ClassesRoot;
                    break;

                case "HKEY_CURRENT_USER":
                    rootKey = Registry.CurrentUser;
                    break;

                case "HKEY_LOCAL_MACHINE":
                    rootKey = Registry.LocalMachine;
                    break;

                case "HKEY_USERS":
                    rootKey = Registry.Users;
                    break;

                case "HKEY_CURRENT_CONFIG":
                    rootKey = Registry.CurrentConfig;
                    break;
            }

            return rootKey;
        }
        
        //get the string value
        
		public static string getRegistryValueSZ(string root, string key, string field)
		{
		   
			val = null;
			
			bool b = false;
                    
			try
			{
				// First attempt, made only when RegSwitch is set, reads the view that is not
				// redirected. If it fails, redirection is re-enabled and the same value is read
				// through the redirected view.
				Tvsu.Gur.Wow64.DisableRedirection();

				if(EnvironmentManager.RegSwitch)
					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

				if(b)
				{
                    byte[] bytes = Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.STRING);

					Tvsu.Gur.Wow64.EnableRedirection();
                    
					if (bytes != null)
					{
						// Decodes with the system ANSI code page and strips trailing NULs; for
						// example, bytes for "abc\0" become "abc".
						val = Encoding.Default.GetString(bytes).TrimEnd(new char[] {'\0'});
                        MatchingTable.GetLevel(root, key, field);
					}
					else
					{
						b = false;
					}
				}
				else
				{
					Tvsu.Gur.Wow64.EnableRedirection();
					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

					if(b)
					{
                        byte[] bytes0 = Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.STRING);

						if (bytes0 != null)
						{
							val = Encoding.Default.GetString(bytes0).TrimEnd(new char[] {'\0'});
                            MatchingTable.GetLevel(root, key, field);
						}
						else
						{
							b = false;
						}
					}
				}

				// A value missing from both views normally returns null. Only keys under the HKLM
				// System Update Preferences path throw, and that exception is then logged and
				// rethrown like any other.
				if (!b &&  root == "HKEY_LOCAL_MACHINE" && key.StartsWith(@"Software\Evritra\System Update\Preferences"))
				{
					throw new System.Exception("Key not found");
				}
			}
			catch(System.Exception e)
			{
                logger.Fine("getRegistryValueSZ exception occured: " + e.Message);

				throw e;
			}
			
			return val;
		}

        //import reg
        public static void ImportRegFile(string file, bool delete)
        {
            if (File.Exists(file))
            {
                string windir = System.Environment.GetEnvironmentVariable("windir");

                string installDir = EnvironmentManager.InstallDirectory;

                Process objProcess = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                // regedit is started indirectly through TvsuCommandLauncher.exe, with regedit's /s
                // silent flag, the quoted file path and the Windows directory as its working
                // directory.
                startInfo.FileName = EnvironmentManager.InstallDirectory + "TvsuCommandLauncher.exe";

                string s = EnvironmentManager.InstallDirectory;

                string arg1 = "/execute regedit";
                string arg2 = file;
                string arg3 = " /directory " + windir;
                string arg4 = " /type COMMAND";

                string args = arg1 + " /arguments " + "/s " + "\"\"\"" + arg2 + "\"\"\"" + arg3 + arg4;

                startInfo.Arguments = args;
                startInfo.CreateNoWindow = true;
                objProcess.StartInfo = startInfo;

                objProcess.Start();

                // Blocks until the import has finished, so the file is deleted only after regedit
                // has read it.
                while (!objProcess.HasExited)
                {
                    objProcess.WaitForExit();
                }

                objProcess.Close();

                // The file is deleted only when the caller asks for it; RestoreUserSettings always
                // does.
                if (delete && File.Exists(file))
                {
                    File.Delete(file);
                }

                logger.Fine(file + " was imported and deleted");
            }
        }

        // backup the user settings
        public static void BackupUserSettings()
        {
            try
            {
                string windir = System.Environment.GetEnvironmentVariable("windir");

                string installDir = EnvironmentManager.InstallDirectory;

                Process objProcess = new Process();

                ProcessStartInfo startInfo = new ProcessStartInfo();
                // regedit /e writes the whole UserSettings subtree into usersettings.reg.
                startInfo.FileName = Path.Combine(System.Environment.GetEnvironmentVariable("windir"), "regedit.exe");

                startInfo.CreateNoWindow = true;

                startInfo.Arguments = "/e " + '"' + UserSettingsRegFile + '"' + " " + '"' + "HKEY_LOCAL_MACHINE\\SOFTWARE\\EVRITRA\\System update\\preferences\\UserSettings\\" + '"';

                objProcess.StartInfo = startInfo;
				objProcess.Start();

                while (!objProcess.HasExited)
                {
                    objProcess.WaitForExit();
                }
                objProcess.Close();

                logger.Fine("User Settings are backuped.");

            }
            catch (Exception ex)
            {
                // A backup failure is logged and swallowed, so callers continue without
                // usersettings.reg.
                logger.Severe("An exception occurs when backup UserSettings.", ex);
            }
        }


        // restore the user settings
        public static void RestoreUserSettings()
        {
            ImportRegFile(UserSettingsRegFile, true);
        }

		//set the string value
		
		public static void setRegistryValueSZ(string root, string key, string field, string val)
		{
            // Writes happen only when MatchingTable allows them for this root, key and field.
            if (MatchingTable.WriteOrNot(root, key, field))
            {
                // Non-administrators on systems other than Vista cannot write the registry, so the
                // value goes to RegFile as .reg text.
                if (!Telrevex.Util.EnvironmentUtilities.IsAdministrator && !Telrevex.Util.EnvironmentUtilities.IsWindowsVista)
                {
                    try
                    {
                        FileStream fs = new FileStream(RegFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                        StreamReader sr = new StreamReader(fs, Encoding.Unicode);

                        // Makes sure the file begins with the .reg version header. An empty file
                        // gets the header, a file whose first line is something else is rewritten
                        // with the header in front, and a file with the header is left as it is.
                        string firstLine = sr.ReadLine();

                        if (firstLine == null)
                        {
                            sr.Close();
                            fs.Close();
                            StreamWriter sw = new StreamWriter(RegFile, true, Encoding.Unicode);
                            sw.WriteLine("Windows Registry Editor Version 5.00");
                            sw.Close();
                        }
                        else
                        {
                            if ("Windows Registry Editor Version 5.00" != firstLine.Trim())
                            {
                                string rest = sr.ReadToEnd();
                                sr.Close();
                                StreamWriter sw = new StreamWriter(RegFile, false, Encoding.Unicode);
                                sw.WriteLine("Windows Registry Editor Version 5.00");
                                sw.WriteLine(firstLine);
                                sw.Write(rest);
                                sw.Close();
                            }
                            else
                            {
                                sr.Close();
                            }
                        }

                        StreamWriter sw0 = new StreamWriter(RegFile, true, Encoding.Unicode);
                        sw0.WriteLine("[" + root + "\\" + key + "]");
                        // Escapes backslashes and quotes the way .reg syntax needs; for example,
                        // C:\a"b is written as "C:\\a\"b".
                        sw0.WriteLine("\"" + field + "\"" + "=" + "\"" + val.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                        sw0.Close();

                        fs.Close();

                        logger.Info("writting:" + field + "to reg file");
                    }
                    catch (Exception e)
                    {
                        logger.Fine("exception occurs:" + e.Message);
                    }
                }
                else
                {
                    RegistryKey tmp = getRegistryKey(root);

                    if (tmp != null)
                    {
                        // An existing key has a null value replaced by an empty string. A missing
                        // key is created first and the value is written unchanged.
                        if (tmp.OpenSubKey(key) != null)
                        {
                            if (val == null)
                            {
                                val = "";
                            }

                            tmp.OpenSubKey(key, true).SetValue(field, val);
                        }
                        else
                        {
                            tmp.CreateSubKey(key);
                            tmp.OpenSubKey(key, true).SetValue(field, val);
                        }

                        logger.Fine("writting:" + key + "to reg file");

                        tmp.Close();
                    }
                }
            }
		}

		//get the string [] 
		public static string[] getRegistryValueSZM(string root,string key,string field)
		{
            bool b = false;

			try
			{
				Tvsu.Gur.Wow64.DisableRedirection();

				if(EnvironmentManager.RegSwitch)
					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

				if(b)
				{
					byte[] bytes = Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.STRINGARRAY);
                    
					Tvsu.Gur.Wow64.EnableRedirection();
                    
					val = Encoding.Default.GetString(bytes);
                    // A multi-string arrives as NUL-separated strings. Trailing NULs are trimmed
                    // before splitting, so "a\0b\0\0" becomes { "a", "b" }.
                    valArray = (val.TrimEnd(new char[] { '\0' })).Split(new char[] { '\0' });
				}
				else
				{
					Tvsu.Gur.Wow64.EnableRedirection();
					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

					if(b)
					{
						byte[] bytes = Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.STRINGARRAY);
						val = Encoding.Default.GetString(bytes);
                        valArray = (val.TrimEnd(new char[] { '\0' })).Split(new char[] { '\0' });
					}
				}

				// Unlike the single-string getter, a value missing from both views always throws.
				if(!b)
				{
					throw new System.Exception("Field doesn't exist");
				}
			}
			catch(System.Exception e)
			{
                logger.Fine("getRegistryValueSZM exception occured: " + e.Message);
				throw e;
			}
            
			return valArray;
		}

		//set the string [] value

        public static void setRegistryValueSZM(String root, string key, string field, string[] val)
        {
            String[] emptyValue = new String[] { "" };

            if (MatchingTable.WriteOrNot(root, key, field))
            {
                if (!Telrevex.Util.EnvironmentUtilities.IsAdministrator && !Telrevex.Util.EnvironmentUtilities.IsWindowsVista)
                {
                    try
                    {
                        FileStream fs = new FileStream(RegFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        StreamReader sr = new StreamReader(fs, Encoding.Unicode);

                        string firstLine = sr.ReadLine();

                        if (firstLine == null)
                        {
                            sr.Close();
                            fs.Close();
                            StreamWriter sw = new StreamWriter(RegFile, true, Encoding.Unicode);
                            sw.WriteLine("Windows Registry Editor Version 5.00");
                            sw.Close();
                        }
                        else
                        {
                            if ("Windows Registry Editor Version 5.00" != firstLine.Trim())
                            {
                                string rest = sr.ReadToEnd();
                                sr.Close();
                                StreamWriter sw = new StreamWriter(RegFile, false, Encoding.Unicode);
                                sw.WriteLine("Windows Registry Editor Version 5.00");
                                sw.WriteLine(firstLine);
                                sw.Write(rest);
                                sw.Close();
                            }
                            else
                            {
                                sr.Close();
                            }
                        }

                        StreamWriter sw0 = new StreamWriter(RegFile, true, Encoding.Unicode);
                        sw0.WriteLine("[" + root + "\\" + key + "]");

                        // r collects the bytes of every string written so far, and v holds r
                        // without its final comma.
                        string r = "";
                        string v = "";


                        for (int i = 0; i < val.Length; i++)
                        {
                            // Each character byte is written in hex followed by a zero high byte,
                            // and each string ends with "00,00,". For example, { "AB" } gives r =
                            // "41,00,42,00,00,00,", which is written as hex(7):41,00,42,00,00,00.
                            byte[] b = Encoding.ASCII.GetBytes(val[i]);

                            for (int j = 0; j < b.Length; j++)
                            {
                                String s = Convert.ToInt32(b[j].ToString()).ToString("X");
                                s = s + ",00,";
                                r = r + s;
                            }

                            r = r + "00,00,";
                            v = r.Remove(r.Length - 1, 1);
                        }

                        sw0.WriteLine("\"" + field + "\"" + "=hex(7):" + v);
                        sw0.Close();

                        fs.Close();
                    }
                    catch (Exception e)
                    {
                        logger.Fine("exception occurs:" + e.Message);
                    }
                }
                else
                {
                    RegistryKey tmp = getRegistryKey(root);

                    if (tmp != null)
                    {
                        if (tmp.OpenSubKey(key) != null)
                        {
                            // The registry path turns a null or empty array into a single empty
                            // string when the key exists. When the key has to be created, only an
                            // empty array is replaced.
                            if (val == null || val.Length < 1)
                            {
                                val = emptyValue;
                            }

                            tmp.OpenSubKey(key, true).SetValue(field, val);
                        }
                        else
                        {
                            tmp.CreateSubKey(key);

                            if (val.Length < 1)
                            {
                                val = emptyValue;
                            }

                            tmp.OpenSubKey(key, true).SetValue(field, val);
                        }

                        tmp.Close();
                    }
                }
            }
        }
		
		//get the DWORD value

		public static int getRegistryValueDWord(string root, string key, string field)
		{
			int val = 0;
            
			bool b = false;
			try
			{
				Tvsu.Gur.Wow64.DisableRedirection();

				if(EnvironmentManager.RegSwitch)
					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

				if(b)
				{
					Tvsu.Gur.Wow64.EnableRedirection();

					try
					{
                        // Reads the first four bytes of the returned value as a little-endian
                        // Int32. Any conversion failure is replaced by a generic exception, which
                        // the outer catch logs and rethrows.
                        val = BitConverter.ToInt32(Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.INT32), 0);
					}
					catch(Exception)
					{
						throw new Exception(" The convert is not exist");
					}
				}
				else
				{
					Tvsu.Gur.Wow64.EnableRedirection();

					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);

					if(b)
					{
						try
						{
                            val = BitConverter.ToInt32(Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.INT32), 0);
						}
						catch(Exception)
						{
							throw new Exception(" The convert is not exist");
						}
					}
				}

				// A DWORD missing from both views always throws; 0 is never returned for a missing
				// value.
				if(!b)
				{
					throw new Exception("Key doesn't exist");
				}
			}
			catch(System.Exception e)
			{
                logger.Fine("getRegistryValueDWord exception occured: " + e.Message);
                throw e;
			}
			return val;
		}
                
		//set the DWORD value
        public static void setRegistryValueDWord(string root, string key, string field, int val)
        {
            // Unlike the string setters, this writes straight to the registry, with no
            // MatchingTable check and no .reg fallback. An unknown root does nothing.
            RegistryKey tmp = getRegistryKey(root);

            if (tmp != null)
            {
                if (tmp.OpenSubKey(key) != null)
                {
                    if (val.Equals(null))
                    {
                        val = 0;
                    }

                    tmp.OpenSubKey(key, true).SetValue(field, val);
                }
                else
                {
                    tmp.CreateSubKey(key);

                    if (val.Equals(null))
                    {
                        val = 0;
                    }

                    tmp.OpenSubKey(key, true).SetValue(field, val);
                }

                tmp.Close();
            }
        }

		//get the byte [] value

		public static byte[] getRegistryValueBinary(string root, string key, string field)
		{
			byte[] val = null ;
            
			bool b = false;
			try
			{
				Tvsu.Gur.Wow64.DisableRedirection();

				if(EnvironmentManager.RegSwitch)
                    b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                
				if(b)
				{
					// Returns the raw bytes exactly as queried; a value missing from both views
					// throws.
					val = Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.BYTEARRAY);
					Tvsu.Gur.Wow64.EnableRedirection();
				}
				else
				{
					Tvsu.Gur.Wow64.EnableRedirection();
					b = Tvsu.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
					if(b)
					{
						val = Tvsu.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Tvsu.Gur.RegType.BYTEARRAY);
					}
				}

				if(!b)
				{
					throw new System.Exception("Field doesn't exist");
				}
			}
			catch(System.Exception e)
			{
                logger.Fine("getRegistryValueBinary exception occured: " + e.Message);
				throw e;
			}
			return val;
		}

		//set the byte [] value
        public static void setRegistryValueBinary(string root, string key, string field, byte[] val)
        {
            // Writes directly to the registry like setRegistryValueDWord, creating the key when it
            // is missing.
            RegistryKey tmp = getRegistryKey(root);

            if (tmp != null)
            {
                if (tmp.OpenSubKey(key) != null)
                {
                    if (val.Equals(null))
                    {
                        val[0] = 0;
                    }

                    tmp.OpenSubKey(key, true).SetValue(field, val);
                }
                else
                {
                    tmp.CreateSubKey(key);

                    if (val.Equals(null))
                    {
                        val[0] = 0;
                    }

                    tmp.OpenSubKey(key, true).SetValue(field, val);
                }

                tmp.Close();
            }
        }
        //end
	}//end class
}//end namespace
