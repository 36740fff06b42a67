/*
 * Registers and removes two Windows scheduled tasks by running schtasks.exe: a recurring update
 * task and a one-time task. It copies XML task templates from the install directory (read from the
 * registry) into a session folder under the all-users profile. It rewrites the copies' trigger and
 * action fields and passes them to schtasks with /XML. Main takes the verb and its arguments from
 * the command line. All paths are static fields built once when the class is initialized, and
 * GetAppDataFolder caches the session folder in appDataFolder.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using System.Security.Principal;

namespace ConfigScheduledTask
{
    class ConfigScheduledTask
    {
        /// <summary>
        /// Read from HKLM when the class is initialized; the value is used as a directory prefix
        /// with no separator added, so it must already end in a backslash for the paths below to be
        /// valid.
        /// </summary>
        private static string TVSUInstallDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("InstallationDir").ToString();
        private static string XMLPath = TVSUInstallDir + @"TVSUUpdateTask.xml";
        private static string XMLPathOnce = TVSUInstallDir + @"TVSUUpdateTaskOnce.xml";
        /// <summary>
        /// The templates are edited as copies in the session folder, so the files in the install
        /// directory are never modified.
        /// </summary>
        private static string tempXMLPath = GetAppDataFolder() + @"TVSUUpdateTask.xml";
        private static string tempXMLPathOnce = GetAppDataFolder() + @"TVSUUpdateTaskOnce.xml";
        private static string TVSUShimPath = TVSUInstallDir + @"tvsuShim.exe";
        /// <summary>
        /// Shared scratch fields filled from args by Execute before being passed on as parameters.
        /// </summary>
        private static string strDate = string.Empty;
        private static string strTime = string.Empty;
        private static string strParameter = string.Empty;
        private static string appDataFolder = string.Empty;
        
        static void Main(string[] args)
        {
            // Every failure is swallowed, including missing arguments, a missing template node or
            // a schtasks start failure, so the process exits silently with nothing reported.
            try
            {
                Execute(args);
            }
            catch (Exception)
            {
            }
        }
        
        private static void Execute(string[] args)
        {
            // The session folder must exist before UpdateXML and UpdateXMLOnce copy templates into
            // it.
            if (!System.IO.Directory.Exists(GetAppDataFolder()))
                System.IO.Directory.CreateDirectory(GetAppDataFolder());

            if (args != null && args.Length >= 1)
            {
                // CREATE and UPDATE need three more arguments in the order time, day, action
                // arguments; fewer throw IndexOutOfRangeException, which Main swallows. The verb
                // is matched case-insensitively through ToUpper.
                if (args[0].ToUpper() == "CREATE")
                {
                    strTime = args[1];
                    strDate = args[2];
                    strParameter = args[3];
                    CreateScheduler(strTime, strDate, strParameter);
                }
                else if (args[0].ToUpper() == "DELETE")
                {
                    DeleteScheduler();
                }
                else if (args[0].ToUpper() == "UPDATE")
                {
                    strTime = args[1];
                    strDate = args[2];
                    strParameter = args[3];
                    UpdateScheduler(strTime, strDate, strParameter);
                }
                else if (args[0].ToUpper() == "CREATEONCE") 
                {
                    Version osVersion = Environment.OSVersion.Version;
                    // The one-time task is only created on OS version 6.2 or later and only when
                    // the C:\SWWORK directory exists; otherwise the command does nothing.
                    if (osVersion >= new Version(6, 2) && System.IO.Directory.Exists(@"C:\SWWORK"))
                        CreateSchedulerOnce();
                }
                else if (args[0].ToUpper() == "DELETEONCE")
                {
                    Version osVersion = Environment.OSVersion.Version;
                    if (osVersion >= new Version(6, 2))
                    {
                        DeleteSchedulerOnce();
                    }
                }
            }
        }

        private static void CreateScheduler(string time, string date, string parameter)
        {
            UpdateXML(time, date, parameter);
            System.Diagnostics.ProcessStartInfo proStartInfo = new System.Diagnostics.ProcessStartInfo();
            System.Diagnostics.Process pro = new System.Diagnostics.Process();

            proStartInfo.FileName = @"schtasks.exe";
            // /F overwrites an existing task of the same name, so CREATE can be repeated without
            // deleting first.
            proStartInfo.Arguments = "/Create /TN \"TELREVEX\\TVSUUpdateTask\" /XML \"" + tempXMLPath + "\" /F";
            proStartInfo.CreateNoWindow = true;
            proStartInfo.UseShellExecute = false;

            pro.StartInfo = proStartInfo;
            pro.Start();
            pro.WaitForExit();
            pro.Close();
        }

        private static void CreateSchedulerOnce()
        {
            UpdateXMLOnce();
            // Only registers the task once the edited template copy is present in the session
            // folder.
            if (System.IO.File.Exists(tempXMLPathOnce))
            {
                System.Diagnostics.ProcessStartInfo proStartInfo = new System.Diagnostics.ProcessStartInfo();
                System.Diagnostics.Process pro = new System.Diagnostics.Process();

                proStartInfo.FileName = @"schtasks.exe";
                proStartInfo.Arguments = "/Create /TN \"TELREVEX\\TVSUUpdateTaskOnce\" /XML \"" + tempXMLPathOnce + "\" /F";
                proStartInfo.CreateNoWindow = true;
                proStartInfo.UseShellExecute = false;

                pro.StartInfo = proStartInfo;
                pro.Start();
                pro.WaitForExit();
                pro.Close();
            }
        }

        private static void DeleteSchedulerOnce()
        {
            System.Diagnostics.ProcessStartInfo proStartInfo = new System.Diagnostics.ProcessStartInfo();
            System.Diagnostics.Process pro = new System.Diagnostics.Process();

            proStartInfo.FileName = @"schtasks.exe";
            // Deletes by task name only; the one-time XML copy in the session folder is left in
            // place.
            proStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTaskOnce\" /f";
            proStartInfo.CreateNoWindow = true;
            proStartInfo.UseShellExecute = false;

            pro.StartInfo = proStartInfo;
            pro.Start();
            pro.WaitForExit();
            pro.Close();
        }

        private static void UpdateScheduler(string time, string date, string parameter)
        {
            // The XML is rewritten first, then the old task is deleted and the new one registered
            // from the rewritten copy; if the rewrite throws, the existing task is left untouched.
            UpdateXML(time, date, parameter);

            System.Diagnostics.ProcessStartInfo proStartInfo = new System.Diagnostics.ProcessStartInfo();
            System.Diagnostics.Process pro = new System.Diagnostics.Process();

            proStartInfo.FileName = @"schtasks.exe";
            proStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask\" /f";
            proStartInfo.CreateNoWindow = true;
            proStartInfo.UseShellExecute = false;

            pro.StartInfo = proStartInfo;
            pro.Start();
            pro.WaitForExit();
            pro.Close();

            // The same ProcessStartInfo and Process objects are reused for the second schtasks
            // call after Close released the first run.
            proStartInfo.FileName = @"schtasks.exe";
            proStartInfo.Arguments = "/Create /TN \"TELREVEX\\TVSUUpdateTask\" /XML \"" + tempXMLPath + "\" /F";
            proStartInfo.CreateNoWindow = true;
            proStartInfo.UseShellExecute = false;

            pro.StartInfo = proStartInfo;
            pro.Start();
            pro.WaitForExit();
            pro.Close();
        }

        private static void DeleteScheduler()
        {
            System.Diagnostics.ProcessStartInfo proStartInfo = new System.Diagnostics.ProcessStartInfo();
            System.Diagnostics.Process pro = new System.Diagnostics.Process();

            proStartInfo.FileName = @"schtasks.exe";
            proStartInfo.Arguments = "/delete /tn \"TELREVEX\\TVSUUpdateTask\" /f";
            proStartInfo.CreateNoWindow = true;
            proStartInfo.UseShellExecute = false;

            pro.StartInfo = proStartInfo;
            pro.Start();
            pro.WaitForExit();
            pro.Close();
        }
        

        private static void UpdateXML(string time, string date, string parameter)
        {
            // Overwrites any earlier copy, so each run starts from the unedited template.
            System.IO.File.Copy(XMLPath, tempXMLPath, true);
            if (System.IO.File.Exists(tempXMLPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities referenced by
                // the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(tempXMLPath);
                XmlElement xmlElem = xmlDoc.DocumentElement;
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                // Task Scheduler XML puts every element in this namespace, so each XPath step
                // needs the ns prefix to match anything.
                namespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                // The same time string goes into both the registration date and the trigger start
                // boundary. If any of these nodes is missing from the template, SelectSingleNode
                // returns null and the assignment throws.
                xmlElem.SelectSingleNode("//ns:Task//ns:RegistrationInfo//ns:Date", namespaceManager).InnerText = time;
                xmlElem.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:StartBoundary", namespaceManager).InnerText = time;
                // Sets the monthly trigger's day of month; for example a date argument of "15"
                // makes the task fire on the 15th of each month.
                xmlElem.SelectSingleNode("//ns:Task//ns:Triggers//ns:CalendarTrigger//ns:ScheduleByMonth//ns:DaysOfMonth//ns:Day", namespaceManager).InnerText = date;
                // The shim path is wrapped in quotes so an install directory containing spaces
                // still forms one command.
                xmlElem.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", namespaceManager).InnerText = "\"" + TVSUShimPath + "\"";
                xmlElem.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Arguments", namespaceManager).InnerText = parameter;

                xmlDoc.Save(tempXMLPath);
            }
        }

        private static void UpdateXMLOnce()
        {
            System.IO.File.Copy(XMLPathOnce, tempXMLPathOnce, true);
            if (System.IO.File.Exists(tempXMLPathOnce))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(tempXMLPathOnce);
                XmlElement xmlElem = xmlDoc.DocumentElement;
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                namespaceManager.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");

                // Only the command is replaced; the one-time template's trigger and arguments are
                // kept as shipped.
                xmlElem.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", namespaceManager).InnerText = "\"" + TVSUShimPath + "\"";

                xmlDoc.Save(tempXMLPathOnce);
            }
        }       

        private static string GetAppDataFolder()
        {
            // Static initializers run in textual order, so the earlier path fields call this while
            // appDataFolder is still null; the null check covers that case, and an empty value
            // leads to the folder being computed again.
            if (appDataFolder != null && appDataFolder != string.Empty)
                return appDataFolder;
            appDataFolder = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SystemUpdate\session\");
            if (appDataFolder != string.Empty)
                return appDataFolder;
            appDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\session\");
            return appDataFolder;            
        }
    }
}
