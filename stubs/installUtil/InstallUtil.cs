// Stand-in for the .NET Framework's installUtil.exe (it registers Windows services, a host program here).
// As the real one, it keeps the state of an installed assembly in <assembly>.InstallState beside it
// and removes it on /u. Handles only what TvsuCommandLauncher calls:
//   installUtil <assembly>
//   installUtil /u <assembly>
using System;
using System.IO;

namespace InstallUtil
{
    class InstallUtil
    {
        static int Main(string[] args)
        {
            bool uninstall = args.Length == 2 && args[0].ToLower() == "/u";
            if (args.Length != (uninstall ? 2 : 1))
            {
                Console.Error.WriteLine("Usage: installUtil [/u] <assembly>");
                return 1;
            }
            string assembly = args[args.Length - 1];
            string state = Path.ChangeExtension(assembly, ".InstallState");
            if (!File.Exists(assembly))
            {
                Console.Error.WriteLine("Exception occurred while initializing the installation: " + assembly + " was not found.");
                return 1;
            }
            if (uninstall)
            {
                if (!File.Exists(state))
                {
                    Console.Error.WriteLine("The uninstall has failed: " + assembly + " is not installed.");
                    return 1;
                }
                File.Delete(state);
                Console.WriteLine("The uninstall has completed.");
            }
            else
            {
                File.WriteAllText(state, Path.GetFullPath(assembly));
                Console.WriteLine("The Commit phase completed successfully.");
            }
            return 0;
        }
    }
}
