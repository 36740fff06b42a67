/*
 * Static helpers for the update client. They build UI fonts from the system menu font, tally
 * update results, parse YES/NO text, concatenate and deduplicate lists, and run a companion
 * ConfigService.exe found through the install path in the registry. They also record
 * critical-update state on Windows 6.2 and later as criticalupdates.xml in the app data session
 * folder, plus an ETW message. WriteXML and UpdateXMLFailure rewrite that same file: a
 * non-negative count lists the pending critical updates and a negative count marks a failure. Both
 * carry the existing lastUpdate attribute over into the new file.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.Win32;
using System.Drawing;
using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.Util
{
	public class Tools
	{
        private static TvsuLogger tvsuLogger = TvsuLogger.Instance;

		public enum YesNo { YES, NO };
        public enum Vendor { INVALID, EVRITRA, THINK };

        /// <summary>
        /// Read afresh on each access, so it follows the current system setting.
        /// </summary>
        public static Font PlainFont
        {
            get
            {
                return System.Windows.Forms.SystemInformation.MenuFont;
            }
        }

        /// <summary>
        /// Each access builds a new Font in bold with the menu font's family, size and unit.
        /// </summary>
        public static Font BoldFont
        {
            get
            {
                Font defaultFont = System.Windows.Forms.SystemInformation.MenuFont;

                return new Font(defaultFont.FontFamily, defaultFont.Size, FontStyle.Bold, defaultFont.Unit);
            }
        }

        public static Font UpdateFont
        {
            get
            {
                Font defaultFont = System.Windows.Forms.SystemInformation.MenuFont;
                return new Font(defaultFont.FontFamily, defaultFont.Size, FontStyle.Bold, defaultFont.Unit);
            }
        }

		/// <summary>
		/// Counts updates by status, leaving out any update whose package has Hide set; reboot is
		/// set by any successful update needing a reboot, hidden or not, and hidden is passed
		/// through unchanged. Example: two visible successes, one hidden failure and one visible
		/// deferral give success 2, an empty failed list and deferred 1. A null array is logged and
		/// gives all zeros.
		/// </summary>
		public static ResultsInfo ParseResults(
			Tvsu.Beans.Update[] updates,
            int hidden)
		{
			int success = 0;
			ArrayList failed= new ArrayList();
			int deferred = 0;
            int downloadfailed = 0 ;
            bool reboot = false;

			if (updates != null)
			{
				foreach (Tvsu.Beans.Update ud in updates)
				{
					if (ud.Status.Equals(Tvsu.Beans.UpdateStatus.INSTALL_SUCCESSFUL))
					{
						if (!ud.Package.Hide) success++;

						if (ud.Package.Reboot != null &&
                            ud.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootRequired)
                        {
                            reboot = true;
                        }
                        
					}
					else if (ud.Status.Equals(Tvsu.Beans.UpdateStatus.INSTALL_FAILED))
					{
						if (!ud.Package.Hide) failed.Add (ud);
					}
					else if (ud.Status.Equals(Tvsu.Beans.UpdateStatus.DEFERRED))
					{
						if (!ud.Package.Hide) deferred++;
					}
					else if (ud.Status.Equals(Tvsu.Beans.UpdateStatus.DOWNLOAD_FAILED))
                    {
                        if (!ud.Package.Hide) downloadfailed++;
                    }
					else
					{
                        // Any other status is logged and not counted.
                        tvsuLogger.Severe("Update status NOT expected at this point: " + ud.Status.ToString() );
					}
				}
			}
			else
			{
                tvsuLogger.Severe("Error parsing a null Updates[] reference.");
			}

			return new ResultsInfo(success, 
				(Tvsu.Beans.Update[])failed.ToArray(typeof(Tvsu.Beans.Update)), 
				deferred,
                downloadfailed,
                hidden,
                reboot);
		}

		public enum SchedulerLockOption { SHOW, HIDE, DISABLE };

		/// <summary>
		/// Matching ignores case: "yes" gives true, "no" gives false, and null or unknown text is
		/// logged and gives false. Enum.Parse also accepts numbers, so "0" maps to YES and gives
		/// true, while "1" gives false.
		/// </summary>
		public static bool ParseTrueFalse(String text)
		{
			bool result = false;

			try
			{
				YesNo yn = (YesNo.YES).Equals(Enum.Parse(typeof(YesNo), text, true)) ? YesNo.YES : YesNo.NO;
				if (YesNo.YES.Equals(yn)) result = true;
			}
			catch (Exception)
			{
                tvsuLogger.Fine("Error parsing a [YesNo] reference: " + text );
			}

			return result;
		}

		/// <summary>
		/// When one argument is null, the other array itself is returned, not a copy; when both are
		/// null, a new empty array is returned. Otherwise a new array holds list1 followed by
		/// list2: lengths 2 and 3 give 5 items, with list2[0] at index 2.
		/// </summary>
		public static Tvsu.Beans.Update[] JoinLists(
			Tvsu.Beans.Update[] list1,
			Tvsu.Beans.Update[] list2)
		{
			Tvsu.Beans.Update[] list;

			int size = 0;

			if (list1 == null)
			{
				if (list2 == null)
				{
					list = new Tvsu.Beans.Update[size];
				}
				else
				{
					list = list2;
				}
			}
			else
			{
				size += list1.Length;

				if (list2 == null)
				{
					list = list1;
				}
				else
				{
					size += list2.Length;

					list = new Tvsu.Beans.Update[size];

					for (int i=0; i<list1.Length; i++)
					{
						list[i] = list1[i];
					}


					for (int j=0; j<list2.Length; j++)
					{
						list[list1.Length + j] = list2[j];
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Same rules as the Update overload, for UpdateDetails arrays.
		/// </summary>
		public static UpdateDetails[] JoinLists(
			UpdateDetails[] list1,
			UpdateDetails[] list2)
		{
			UpdateDetails[] list;

			int size = 0;

			if (list1 == null)
			{
				if (list2 == null)
				{
					list = new UpdateDetails[size];
				}
				else
				{
					list = list2;
				}
			}
			else
			{
				size += list1.Length;

				if (list2 == null)
				{
					list = list1;
				}
				else
				{
					size += list2.Length;

					list = new UpdateDetails[size];

					for (int i=0; i<list1.Length; i++)
					{
						list[i] = list1[i];
					}


					for (int j=0; j<list2.Length; j++)
					{
						list[list1.Length + j] = list2[j];
					}
				}
			}

			return list;
		}


        [DllImport("tvsutil.dll", EntryPoint = "KillProcess", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int KillProcess(string process);

        /// <summary>
        /// Always THINK, whatever the machine.
        /// </summary>
        public static Vendor SystemVendor
        {
            get
            {
                return Vendor.THINK;
            }
        }

        private const string SPLASH_PROC_NAME = "tvsu.exe";

        /// <summary>
        /// Passes back the native helper's return code unchanged.
        /// </summary>
        public static int KillSplash()
        {
            return KillProcess(SPLASH_PROC_NAME);
        }

        /// <summary>
        /// Removes later duplicates in place, comparing by ToString, and returns the same list. The
        /// j-- rechecks the item that shifts into the freed slot, so [a, b, a, a] becomes [a, b]. A
        /// null element throws.
        /// </summary>
        public static System.Collections.ArrayList RemoveRepeatItem(System.Collections.ArrayList arr)
        {
            for (int i = 0; i < arr.Count; i++)
            {
                for (int j = i + 1; j < arr.Count; j++)
                {
                    if (arr[i].ToString() == arr[j].ToString())
                    {
                        arr.RemoveAt(j);
                        j--;
                    }
                }
            }

            return arr;
        }

        /// <summary>
        /// Removes from list1, in place, every item equal (object.Equals) to some item of list2.
        /// The i-- revisits the item that shifts down after a removal, and break stops scanning
        /// list2 once a match is found. Example: [1, 2, 3] minus [2] gives [1, 3].
        /// </summary>
        public static System.Collections.ArrayList RemoveRepeatItem(System.Collections.ArrayList list1, System.Collections.ArrayList list2)
        {
            for (int i = 0; i < list1.Count; i++)
            {
                for (int j = 0; j < list2.Count; j++)
                {
                    if (object.Equals(list1[i], list2[j]))
                    {
                        list1.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
         
            return list1;

        }

        /// <summary>
        /// Launches the helper with "stop" and does not wait; a missing registry key or value
        /// throws inside the try and is silently ignored.
        /// </summary>
        public static void StopService()
        {
            string path = null;

            try
            {
                path = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("InstallationDir").ToString();
                if (!File.Exists(path + "\\ConfigService.exe"))
                    return;

                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = path + "\\ConfigService.exe";
                psi.Arguments = "stop";
                p.StartInfo = psi;
                p.Start();
            }
            catch { }
        }

        /// <summary>
        /// Same lookup as StopService, but waits up to 5 seconds for the helper to finish.
        /// </summary>
        public static void StartService()
        {
            string path = null;

            try
            {
                path = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update").GetValue("InstallationDir").ToString();
                if (!File.Exists(path + "\\ConfigService.exe"))
                    return;
                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = path + "\\ConfigService.exe";
                psi.Arguments = "start";
                p.StartInfo = psi;
                p.Start();

                p.WaitForExit(5000);
            }
            catch { }
        }

        /// <summary>
        /// The process exits immediately after launching the stop helper, without waiting for it.
        /// </summary>
        public static void SUExitEnvironment()
        {
            StopService();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// path is the install directory. The result is true only when the helper finishes within 5
        /// seconds with exit code 0; if it is still running, reading ExitCode throws, the exception
        /// is swallowed, and the result is false.
        /// </summary>
        public static bool SetServiceTriggerStart(string path)
        {

            if (!File.Exists(path + "\\ConfigService.exe"))
                return false;

            bool IsTriggerSet = false;

            try
            {

                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = path + "\\ConfigService.exe";
                psi.Arguments = "settrigger";
                p.StartInfo = psi;
                p.Start();

                p.WaitForExit(5000);

                if (p.ExitCode == 0)
                  IsTriggerSet = true;
                else
                  IsTriggerSet = false;

            }
            catch { }

            return IsTriggerSet;
        }

        /// <summary>
        /// Recorded critical updates for update notification on Metro
        /// </summary>
        /// <param name="upds">Updates</param>
        public static void RecordCriticalUpdateForMetro(Tvsu.Beans.Update[] upds)
        {
            // Version 6.2 or later: 6.1 is skipped, while 6.2 and 10.0 pass.
            if (System.Environment.OSVersion.Version.Major > 6 || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2))
            {
                int count = 0;
                System.Collections.Generic.List<Tvsu.Beans.Update> lst = new System.Collections.Generic.List<Tvsu.Beans.Update>();

                if (upds != null)
                {
                    foreach (Tvsu.Beans.Update ud in upds)
                    {
                        // A bad entry, such as one with no package or severity, is skipped without
                        // stopping the others.
                        try
                        {
                            // Means Critical Update
                            if (ud.Status == Tvsu.Beans.UpdateStatus.PICK_LIST &&
                                ud.Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.Critical)
                            {
                                count++;
                                lst.Add(ud);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                try
                {
                    // Runs even when no critical update was found, writing a count of 0; any write
                    // error is swallowed.
                    WriteXML(lst);
                    WriteETW(count);
                }
                catch { }
            }   
        }

        /// <summary>
        /// Record ETW log for critical updates
        /// </summary>
        /// <param name="i">Updates Count</param>
        public static void WriteETW(int i)
        {
            Tvsu.ETW.ETWLib etw = new Tvsu.ETW.ETWLib();
            etw.Init();
            etw.LogMessage(string.Format("{0} critical updates found.", i));
            
        }
        
        /// <summary>
        /// Update hint when critical updates detection fail or download fail or install fail
        /// </summary>
        /// <param name="errCode">errCode</param>
        public static void UpdateXMLFailure(int errCode)
        {
            // Error codes: 1 means detection failed, 2 download failed and 3 install failed.
            // Unlike WriteXML, nothing here catches errors from loading or saving the file.
            if (System.Environment.OSVersion.Version.Major > 6 || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2))
            {
                string folder = EnvironmentManager.GetAppDataFolder();
                string path = folder + @"session\criticalupdates.xml";
                System.Xml.XmlDocument doc = null;
                string lastUpdate = "";

                // Create the directory if it does not exit.
                if (!System.IO.Directory.Exists(folder + "session"))
                    System.IO.Directory.CreateDirectory(folder + "session");

                // A detection failure leaves an existing file alone when its count is 0 or more;
                // unparsable count text also leaves count at 0, so that case returns too.
                if (errCode == 1 && System.IO.File.Exists(path))
                {
                    doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(path);
                    int count = 0;
                    int.TryParse(doc.DocumentElement.SelectSingleNode("//criticalupdates").Attributes["count"].Value.ToString(), out count);
                    if (count >= 0)
                    {
                        return;
                    }
                }

                // update last date
                if (System.IO.File.Exists(path))
                {
                    // The old file is read only to keep lastUpdate; read errors are ignored and
                    // the file is deleted either way.
                    try
                    {
                        doc = new System.Xml.XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(path);
                        if (doc.DocumentElement.Attributes["lastUpdate"] != null)
                        {
                            lastUpdate = doc.DocumentElement.Attributes["lastUpdate"].InnerText;
                        }
                    }
                    catch (Exception)
                    { }

                    System.IO.File.Delete(path);
                }

                doc = new System.Xml.XmlDocument();

                XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                // The new document is still empty, so DocumentElement is null and InsertBefore
                // adds the declaration as the first node, ahead of the root appended later.
                XmlElement root = doc.DocumentElement;
                doc.InsertBefore(xmlDeclaration, root);

                XmlElement rootElement = doc.CreateElement(string.Empty, "criticalupdates", string.Empty);

                // Codes 1 and 2 write count -3 and code 3 writes -2; any other code leaves out the
                // count attribute.
                switch (errCode)
                {
                    // Critical update discovery failed
                    case 1:
                    // Critical update download failed
                    case 2:
                        rootElement.SetAttribute("count", "-3");
                        break;
                    // Critical update install failed
                    case 3:
                        rootElement.SetAttribute("count", "-2");
                        break;
                    default:
                        break;
                }

                if (lastUpdate != "")
                {
                    rootElement.SetAttribute("lastUpdate", lastUpdate);
                }
                doc.AppendChild(rootElement);
                doc.Save(path);

                // write ETW log
                WriteETW(0);
            }
        }

        /// <summary>
        /// Write critical updates to xml file
        /// </summary>
        /// <param name="ups">List of critical updates</param>
        public static void WriteXML(System.Collections.Generic.List<Tvsu.Beans.Update> ups)
        {
            // Order of steps: keep lastUpdate from the old file, delete it, make sure the session
            // folder exists, then write the new document.
            string folder = EnvironmentManager.GetAppDataFolder();
            string path = folder + @"session\criticalupdates.xml";
            string lastUpdate = "";

            // update last date
            if (System.IO.File.Exists(path))
            {
                try
                {
                    XmlDocument tmpDoc = new XmlDocument();
                    tmpDoc.XmlResolver = null;
                    tmpDoc.Load(path);
                    if (tmpDoc.DocumentElement.Attributes["lastUpdate"] != null)
                    {
                        lastUpdate = tmpDoc.DocumentElement.Attributes["lastUpdate"].InnerText;
                    }
                }
                catch (Exception)
                { }

                System.IO.File.Delete(path);
            }

            // Create the directory if it does not exit.
            if (!System.IO.Directory.Exists(folder + "session"))
                System.IO.Directory.CreateDirectory(folder + "session");

            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(xmlDeclaration, root);

            // create critical install updates
            XmlElement rootElement = doc.CreateElement(string.Empty, "criticalupdates", string.Empty);
            // Equals the number of criticalupdate elements written below.
            rootElement.SetAttribute("count", ups.Count.ToString());
            if (lastUpdate != "")
            {
                rootElement.SetAttribute("lastUpdate", lastUpdate);
            }
            doc.AppendChild(rootElement);

            foreach (Tvsu.Beans.Update ud in ups)
            {
                XmlElement updateElement = doc.CreateElement(string.Empty, "criticalupdate", string.Empty);
                rootElement.AppendChild(updateElement);

                XmlElement titleElement = doc.CreateElement(string.Empty, "title", string.Empty);
                titleElement.InnerText = ud.Title;
                updateElement.AppendChild(titleElement);

                XmlElement releaseTimeElement = doc.CreateElement(string.Empty, "releasedate", string.Empty);
                DateTime releaseDate = ud.Package.ReleaseDate.Date;
                // Month and day are padded to two digits, for example month 3 and day 7 become
                // "03" and "07"; the year is written as is.
                releaseTimeElement.InnerText = releaseDate.Year.ToString() + "-" + releaseDate.Month.ToString("00") + "-" + releaseDate.Day.ToString("00");
                updateElement.AppendChild(releaseTimeElement);
            }

            doc.Save(path);
        }

    }
}
