// Stand-in for the Windows Task Scheduler's schtasks.exe (a host program, not rebuilt here).
// It keeps each task it is given as its XML under Tasks\<task name> beside this program,
// as Windows keeps them under System32\Tasks. Handles only what ConfigScheduledTask calls:
//   schtasks /Create /TN <name> /XML <file> [/F]
//   schtasks /Delete /TN <name> /F
using System;
using System.IO;

namespace Schtasks
{
    class Schtasks
    {
        static int Main(string[] args)
        {
            string action = null, name = null, xml = null;
            bool force = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i].ToUpper();
                if (arg == "/CREATE" || arg == "/DELETE") action = arg;
                else if (arg == "/TN" && i + 1 < args.Length) name = args[++i];
                else if (arg == "/XML" && i + 1 < args.Length) xml = args[++i];
                else if (arg == "/F") force = true;
            }
            if (action == null || name == null)
            {
                Console.Error.WriteLine("ERROR: Invalid syntax.");
                return 1;
            }
            string task = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tasks",
                name.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar));
            try
            {
                if (action == "/CREATE")
                {
                    if (xml == null || (File.Exists(task) && !force))
                    {
                        Console.Error.WriteLine("ERROR: Cannot create the task " + name + ".");
                        return 1;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(task));
                    File.Copy(xml, task, true);
                    Console.WriteLine("SUCCESS: The scheduled task \"" + name + "\" has successfully been created.");
                }
                else
                {
                    if (!File.Exists(task))
                    {
                        Console.Error.WriteLine("ERROR: The system cannot find the file specified.");
                        return 1;
                    }
                    File.Delete(task);
                    Console.WriteLine("SUCCESS: The scheduled task \"" + name + "\" was successfully deleted.");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: " + e.Message);
                return 1;
            }
            return 0;
        }
    }
}
