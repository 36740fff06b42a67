/*
 * Reads an install path from a machine-wide registry value and recursively deletes the session
 * folder beneath it, run once from Main.
 */
using System.IO;
using Microsoft.Win32;

namespace Session
{
    public class DelDir
    {
        private const string PRODUCT_KEY = "SOFTWARE\\Evritra\\System Update";
        private const string VALUE_DIRECTORY = "InstallationDir";

        public DelDir()
        {
        }

        public void Del()
        {
            //InstallationDirを参照する
            RegistryKey regkey;
            // A missing key returns null and nothing is deleted.
            regkey = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY, true);
            if (regkey != null)
            {
                string installation_dir = (string)regkey.GetValue(VALUE_DIRECTORY);
                if (installation_dir == null) return;
                // The name is appended with no separator, so the stored path must end in a
                // backslash: C:\App\ gives C:\App\session.
                DirectoryInfo dinfo = new DirectoryInfo(installation_dir + "session");
                if (dinfo.Exists) dinfo.Delete(true);  //Recursive削除
            }
        }

        public static void Main()
        {
            DelDir del = new DelDir();
            del.Del();
        }
    }
}
