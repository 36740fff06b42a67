/*
 * Evaluates package detection rules against the local machine and returns true or false for each
 * rule. The rules cover running a program and matching its exit code, and comparing a file's
 * last-write date or version. They also check that any of several files exists and match coreqs
 * against the candidate list in GUR2.CandidateUpdates. Others compare free disk space or installed
 * memory in megabytes, or run helper programs from the install directory that report devices as
 * bit codes. Each public method is static and stands alone; most return false on null or empty
 * input, catch exceptions, log the outcome at a fine level and give false when evaluation fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Management;
using Tvsu.Util.Log;
using Telrevex.Util;
using Level = Telrevex.Util.Log.Level;

namespace Tvsu.Gur
{
    /// <summary>
    /// This class holds the detection methods for packages that follow the gur specification
    /// without the egather architecture.
    /// </summary>
    public class NoEgatherDetectionMethods
    {
        /// <summary>
        /// Shared logger for the public evaluation methods: per-rule results go out at Level.Fine
        /// and caught exceptions at Level.Severe.
        /// </summary>
        private static TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Evals the external detection.
        /// </summary>
        /// <param name="exeFile">The exe file.</param>
        /// <param name="expectedReturnCode">The expected return codes.</param>
        /// <returns></returns>
        public static bool evalExternalDetection(string exeFile, string expectedReturnCode)
        {
            // Runs the program named at the start of exeFile, passing the rest of the string as
            // its arguments, and returns true only when the exit code is one of the codes listed
            // in expectedReturnCode; a null or empty exeFile gives false without running anything.
            if (exeFile == null)
            {
                return false;
            }
            else if (exeFile.Equals(""))
            {
                return false;
            }
            // The path is expanded before splitting so that GetCmdArgs can test real file names on
            // disk.
            exeFile = PathExpander.getExpandedPath(exeFile, true);
            string cmd = "";
            string args = "";
            // GetCmdArgs splits where the program file ends, so program paths that contain spaces
            // stay whole.
            GetCmdArgs(exeFile, out cmd, out args);
            long runResult = 0;
            bool ret = false;
            bool RCValid = false;

            try
            {
                RCValid = StringUtilities.ValidateReturnCode(expectedReturnCode);


                if (!RCValid)
                {
                    ret = true;

                    logger.Logger.Log(Level.Severe, "Error format of ReturnCode");
                }
                else
                {
                    // The program runs hidden, with the process's current directory as its working
                    // directory; its exit code is then compared with each extracted code, stopping
                    // at the first match.
                    runResult = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(System.Environment.CurrentDirectory, cmd, args);

                    long[] returnCodes = new long[0];
                    returnCodes = StringUtilities.ExtractDataFromRCString(expectedReturnCode);
                    foreach (long code in returnCodes)
                    {
                        if (code == runResult)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception while launching or extracting codes leaves ret false.
                logger.Logger.Log(Level.Severe, "Problem executing external detection file", e);
            }
            // runResult shows 0 in this log when the program was never run.
            logger.Logger.Log(Level.Fine, "ReturnCode: " + runResult + " ExpectedReturnCodes: " + expectedReturnCode + " Result: " + ret);
            return ret;
        }
        /// <summary>
        /// Finds where the program path ends in a space-separated command line by joining tokens
        /// one at a time until the joined text, or that text plus .exe or .com, names an existing
        /// file; cmd gets the joined text and args the remainder. Example: for C:\Program
        /// Files\Tool\run.exe /s, the first pass tests C:\Program and the second tests C:\Program
        /// Files\Tool\run.exe, which exists, so cmd is that path and args is " /s" with its leading
        /// space.
        /// </summary>
        private static void GetCmdArgs(string cmdLine, out string cmd, out string args)
        {
            char[] delimiters = new char[] { ' ' };
            string[] components = cmdLine.Split(delimiters);
            string currentCMD = "";
            //try combining most path components until we get an exe or com
            foreach (string s in components)
            {
                currentCMD += s;   //add the next path component
                string possibleExe = string.Format("{0}.exe", currentCMD);
                string possibleCom = string.Format("{0}.com", currentCMD);
                System.Console.WriteLine("ComandLine: " + currentCMD);
                System.Console.WriteLine("Exe: " + possibleExe);
                System.Console.WriteLine("Com: " + possibleCom);
                if ((File.Exists(currentCMD)) ||
                    (File.Exists(possibleExe)) ||
                    (File.Exists(possibleCom)))
                {
                    break;  //when we see an exe or com stop looking for path components
                }
                // Split removed this space; putting it back keeps currentCMD a prefix of cmdLine,
                // so its length can later mark where the arguments begin.
                currentCMD += " ";  //didn't find an exe or com so far, so add back in the space
            }

            cmd = currentCMD;
            //args can be null - the rest of the cmdLine past the cmd
            if (cmd.Length >= cmdLine.Length)
            {
                args = null;
            }
            else
            {
                args = cmdLine.Substring(cmd.Length); 
            }
        }       
        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns></returns>
        private static int runCmd(string cmd, string sArgs)
        {
            // Starts cmd hidden, blocks until it exits and returns its exit code; if waiting or
            // reading the code throws, the exception goes to the console and 0 is returned.
            Process process = new Process();
            ProcessStartInfo startInfo;
            // An empty argument string uses the one-argument constructor, so no arguments are
            // passed.
            if (sArgs == null || sArgs == "")
            {
                startInfo = new ProcessStartInfo(cmd);
            }
            else
            {
                startInfo = new ProcessStartInfo(cmd, sArgs);
            }

            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo = startInfo;


            Console.WriteLine("\n\nFileName Path: {0}\n\n", process.StartInfo.FileName.ToString());

            process.Start();

            int exitCode = 0;
            try                                                     // in case the command was a shortcut or thing that won't
            {                                                       // tell us our exit code
                while (!process.HasExited)
                {
                    process.WaitForExit();
                }

                // ExitCode must be read before Close, which releases the process information the
                // property depends on.
                exitCode = process.ExitCode;

                process.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: {0}", e.ToString());
            }
            return exitCode;

        }



        /// <summary>
        /// Evals the file date.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="operatorDT">The operator DT.</param>
        /// <param name="date">The date.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <returns></returns>
        public static bool evalFileDate(string filePath, string operatorDT, string[] date, int[] timeZone)
        {
            // Compares the last-write time of filePath, shifted from UTC by a whole-hour offset,
            // with dates written as year-month-day. GT, LT and EQ take one date and one offset, BT
            // takes two of each, and the operator is matched without regard to case.
            bool ret = false;

            if ((filePath == null) || (filePath == ""))
            {
                return false;
            }
            if (date == null)
            {
                return false;
            }
            if ((operatorDT == null) || (operatorDT == ""))
            {
                return false;
            }
            // Any other operator, or the wrong number of dates or offsets for the operator,
            // returns false before the file is touched.
            if (StringUtilities.Compare(operatorDT, "GT", true) || StringUtilities.Compare(operatorDT, "LT", true) || StringUtilities.Compare(operatorDT, "EQ", true))
            {
                if ((date.Length != 1) || (timeZone.Length != 1))
                {
                    return false;
                }
            }
            else if (StringUtilities.Compare(operatorDT, "BT", true))
            {
                if ((date.Length != 2) || (timeZone.Length != 2))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            try
            {
                FileInfo fileInfo = new FileInfo(PathExpander.getExpandedPath(filePath));
                if (!fileInfo.Exists)
                {
                    return false;
                }
                string[] spDate;
                int year = 0, month = 0, day = 0;

                if (!StringUtilities.Compare(operatorDT, "BT", true))
                {
                    // Fewer than three dash-separated parts leave ret false and skip the log; a
                    // non-numeric part or an impossible date throws and is caught below.
                    spDate = date[0].Split(new char[] { '-' });
                    year = 0;
                    month = 0;
                    day = 0;
                    if (spDate.Length > 2)
                    {
                        year = Convert.ToInt32(spDate[0]);
                        month = Convert.ToInt32(spDate[1]);
                        day = Convert.ToInt32(spDate[2]);

                        DateTime compare = new DateTime(year, month, day);
                        // timeZone holds hours: an offset of 8 moves a UTC write time of 20:00 to
                        // 04:00 the next day, so EQ then compares against that next day.
                        TimeSpan tz = new TimeSpan(timeZone[0], 0, 0);

                        DateTime dt2 = fileInfo.LastWriteTimeUtc.Add(tz);

                        switch (operatorDT.ToUpper())
                        {
                            case "EQ":
                                // EQ compares only the calendar day, through short date strings.
                                // GT and LT compare against midnight of the given date, so GT is
                                // true for a file written at any time after 00:00 on that day.
                                if (dt2.ToShortDateString().Equals(compare.ToShortDateString()))
                                {
                                    ret = true;
                                }
                                break;
                            case "GT":
                                if (DateTime.Compare(dt2, compare) > 0)
                                {
                                    ret = true;
                                }
                                break;
                            case "LT":
                                if (DateTime.Compare(dt2, compare) < 0)
                                {
                                    ret = true;
                                }
                                break;
                        }
                        // The log shows the local last-write date, not the offset time used in the
                        // comparison.
                        logger.Logger.Log(Level.Fine,
                                    "\nFile Date:     " + fileInfo.LastWriteTime.Year +
                                    "-" + fileInfo.LastWriteTime.Month +
                                    "-" + fileInfo.LastWriteTime.Day +
                                    "\nCompare Date:  " + compare.Year +
                                    "-" + compare.Month +
                                    "-" + compare.Day +
                                    "\nOperator: " + operatorDT +
                                    "\nResult: " + ret
                                    );
                    }
                }
                else
                {
                    string[] fromDate = date[0].Split(new char[] { '-' });
                    string[] toDate = date[1].Split(new char[] { '-' });

                    year = 0;
                    month = 0;
                    day = 0;
                    int fyear = 0, fmonth = 0, fday = 0;
                    int tyear = 0, tmonth = 0, tday = 0;

                    if ((fromDate.Length > 2) && (toDate.Length > 2))
                    {
                        fyear = Convert.ToInt32(fromDate[0]);
                        fmonth = Convert.ToInt32(fromDate[1]);
                        fday = Convert.ToInt32(fromDate[2]);
                        tyear = Convert.ToInt32(toDate[0]);
                        tmonth = Convert.ToInt32(toDate[1]);
                        tday = Convert.ToInt32(toDate[2]);

                        DateTime cFrom = new DateTime(fyear, fmonth, fday);
                        DateTime cTo = new DateTime(tyear, tmonth, tday);

                        // The from bound is checked with the first offset and the to bound with
                        // the second, both strictly: the file must fall after midnight starting
                        // the from date and before midnight starting the to date, so a file
                        // written during the to date itself does not match.
                        TimeSpan tz1 = new TimeSpan(timeZone[0], 0, 0);
                        TimeSpan tz2 = new TimeSpan(timeZone[1], 0, 0);

                        DateTime dt1 = fileInfo.LastWriteTimeUtc.Add(tz1);
                        DateTime dt2 = fileInfo.LastWriteTimeUtc.Add(tz2);

                        if (DateTime.Compare(dt1, cFrom) > 0 && (DateTime.Compare(dt2, cTo) < 0))
                        {
                            ret = true;
                        }

                        logger.Logger.Log(Level.Fine,
                             "\nFile Date:     " + fileInfo.LastWriteTime.Year +
                             "-" + fileInfo.LastWriteTime.Month +
                             "-" + fileInfo.LastWriteTime.Day +
                             "\nOperator: " + operatorDT +
                             "\nFrom:  " + cFrom.Year +
                             "-" + cFrom.Month +
                             "-" + cFrom.Day +
                             "\nTo:  " + cTo.Year +
                             "-" + cTo.Month +
                             "-" + cTo.Day +
                             "\nResult: " + ret
                             );
                    }

                }
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.Severe, "Problem executing external detection file: _FileDate", e);
            }
            return ret;
        }

        /// <summary>
        /// Evals the file version by version.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public static bool evalFileVersionByVersion(string file, string version)
        {

             if (file == null)
            {
                return false;
            }
            else if (file.Equals(""))
            {
                return false;
            }
            file = PathExpander.getExpandedPath(file);
            FileInfo fileInfo = new FileInfo(file);
            // ret starts true, but every branch below overwrites it.
            bool ret = true;
            if (fileInfo.Exists)
            {
                try
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                    string fileVersion = fileVersionInfo.FileMajorPart.ToString() + "."
                       + fileVersionInfo.FileMinorPart.ToString() + "."
                       + fileVersionInfo.FileBuildPart.ToString() + "."
                       + fileVersionInfo.FilePrivatePart.ToString();
                    logger.Info("FileVersion: " + fileVersion);
                    ret = LevelVersionParser.parseVersion(version, fileVersion);
                    logger.Logger.Log(Level.Fine,
                        "File Version: " + fileVersion +
                        ", Validate Version: " + version + "Result: " + ret
                        );
                }
                catch (Exception)
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
                logger.Logger.Log(Level.Fine, "evalFileVersionByVersion is false because the file doesn't exist!!!");
            }
            return ret;
        }

        /// <summary>
        /// Evals the file version by level.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public static bool evalFileVersionByLevel(string file, string version)
        {
            // Works like evalFileVersionByVersion, except that the comparison goes through
            // LevelVersionParser.parseLevel.
            if (file == null)
            {
                return false;
            }
            else if (file.Equals(""))
            {
                return false;
            }
            file = PathExpander.getExpandedPath(file);
            FileInfo fileInfo = new FileInfo(file);
            bool ret = true;
            if (fileInfo.Exists)
            {
                try
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(file);
                    string fileVersion = fileVersionInfo.FileMajorPart.ToString() + "."
                       + fileVersionInfo.FileMinorPart.ToString() + "."
                       + fileVersionInfo.FileBuildPart.ToString() + "."
                       + fileVersionInfo.FilePrivatePart.ToString();
                    logger.Info("FileVersion: " + fileVersion);
                    ret = LevelVersionParser.parseLevel(version, fileVersion);
                    logger.Logger.Log(Level.Fine,
                        "File Version: " + fileVersion +
                        ", Validate Version: " + version + ", Result: " + ret
                        );
                }
                catch (Exception)
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
                logger.Logger.Log(Level.Fine, "evalFileVersionByLevel is false because the file doesn't exist!!!");
            }
            return ret;
        }

        /// <summary>
        /// Evals the file exists.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns></returns>
        public static bool evalFileExists(string[] files)
        {
            // Returns true as soon as one listed file exists. Entries are expanded in place, so
            // the caller's array changes, and null entries become empty strings that are skipped.
            // An empty array returns false.
            for (int i = 0; i < files.Length; i++)
            {

                if (files[i] == null)
                {
                    files[i] = "";
                }
                else
                {
                    files[i] = PathExpander.getExpandedPath(files[i]);
                }
            }
            bool ret = false;
            int numFound = 0;

            for (int i = 0; i < files.Length; i++)
            {                
                if (files[i] != "")
                {
                    FileInfo fileInfo = new FileInfo(files[i]);
                    if (fileInfo.Exists)
                    {
                        numFound++;
                        ret = true;
                        logger.Logger.Log(Level.Fine, "File Exist?: " + files[i] + ", Result: " + true);
                        // Setting i past the end stops the loop after the first hit, so numFound
                        // never exceeds 1 and later files are neither checked nor logged.
                        i = files.Length;
                    }
                    else
                    {
                        logger.Logger.Log(Level.Fine, "File Exist?: " + files[i] + ", Result: " + false);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Quotes each element and follows it with a comma and a newline, the last one included,
        /// all inside braces; a null array gives the text null.
        /// </summary>
        private static string arrayToString(object[] array)
        {
            if (array == null) return ("null");
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            for (int i = 0; i < array.Length; i++)
            {
                sb.Append("\"" + array[i] + "\", \n");
            }
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Evals the coreq by version.
        /// </summary>
        /// <param name="coreqName">Name of the coreq.</param>
        /// <param name="coreqVersion">The coreq version.</param>
        /// <returns></returns>
        public static bool evalCoreqByVersion(string coreqName, string coreqVersion)
        {
            // Looks in GUR2.CandidateUpdates for a package whose name equals coreqName, ignoring
            // case, and whose version satisfies coreqVersion according to
            // LevelVersionParser.parseVersion; the first such candidate makes the result true. A
            // null candidate list gives false.
            if (coreqName == null)
            {
                return false;
            }
            else if (coreqName.Equals(""))
            {
                return false;
            }

            bool result = false;
            string availablecoreqs = "";

            if (GUR2.CandidateUpdates == null)
            {
                return result;
            }
            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool nameMatch = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                // The version check runs for every candidate, even one whose name differs, before
                // the name test decides whether the candidate counts.
                bool verMatch = LevelVersionParser.parseVersion(coreqVersion, GUR2.CandidateUpdates[i].Package.Version);
                if (nameMatch)
                {
                    if (verMatch)
                    {
                        result = true;
                        // Only the matched package's name is kept, so the log lists at most one
                        // coreq.
                        availablecoreqs = GUR2.CandidateUpdates[i].Package.Name + "\n";

                        break;
                    }
                }
            }
            logger.Logger.Log(Level.Fine, "Evaluating coreq (By version). coreqName: " + coreqName + " coreqVersion " + coreqVersion
                + " \nAvailable coreqs: " + availablecoreqs + "\n\n Coreq evaluation result: " + result);
            return result;
        }

        /// <summary>
        /// Evals the coreq by level.
        /// </summary>
        /// <param name="coreqName">Name of the coreq.</param>
        /// <param name="coreqLevel">The coreq level.</param>
        /// <returns></returns>
        public static bool evalCoreqByLevel(string coreqName, string coreqLevel)
        {
            // Mirrors evalCoreqByVersion, but checks each candidate's version against coreqLevel
            // with LevelVersionParser.parseLevel.
            if (coreqName == null)
            {
                return false;
            }
            else if (coreqName.Equals(""))
            {
                return false;
            }

            bool result = false;
            string availablecoreqs = "";

            if (GUR2.CandidateUpdates == null)
            {
                return result;
            }
            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool nameMatch = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool verMatch = LevelVersionParser.parseLevel(coreqLevel, GUR2.CandidateUpdates[i].Package.Version);
                if (nameMatch)
                {
                    if (verMatch)
                    {
                        result = true;
                        availablecoreqs = GUR2.CandidateUpdates[i].Package.Name + "\n";

                        break;
                    }
                }
            }
            logger.Logger.Log(Level.Fine, "Evaluating coreq (By level). coreqName: " + coreqName + " coreqVersion " + coreqLevel
                + " \nAvailable coreqs: " + availablecoreqs + "\n\n Coreq evaluation result: " + result);
            return result;
        }

        
        /// <summary>
        /// Evals the free space.
        /// </summary>
        /// <param name="operatorFS">The operator FS.</param>
        /// <param name="freeSpace">The free space.</param>
        /// <returns></returns>
        public static bool evalFreeSpace(string operatorFS, string freeSpace)
        {
            // Reads the free space, in whole megabytes, of the first logical disk found on a
            // primary partition and compares it with freeSpace, which must end in MB or GB in any
            // case. GT, LT and EQ are the accepted operators; any other leaves the result false.
            bool result = false;
            UInt64 freeSpaceNum = 0;
            string freeSpaceInput = freeSpace;
            if ((operatorFS == null) || (operatorFS == ""))
            {
                return false;
            }
            if ((freeSpace == null) || (freeSpace == ""))
            {
                return false;
            }
            freeSpace = freeSpace.Trim();
            string fsval = "";
            bool gotFreespace = false;
            try
            {
                // Walks physical drives to their partitions, and each partition to its logical
                // disks, through WMI association queries; all three loops stop once one value has
                // been read.
                foreach (ManagementObject drive in new ManagementObjectSearcher("select * from Win32_DiskDrive").Get())
                {
                    foreach (ManagementObject partition in new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + drive["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition").Get())
                    {
                        foreach (ManagementObject logicalDisk in new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition").Get())
                        {
                            // Only a logical disk whose partition reports PrimaryPartition as true
                            // is used.
                            if (true.Equals(partition["PrimaryPartition"]))
                            {
                                // Bytes are divided down to megabytes, dropping any remainder:
                                // 53687091200 bytes becomes 51200.
                                UInt64 b = UInt64.Parse(logicalDisk["FreeSpace"].ToString()) / 1024 / 1024; //free space
                                fsval = b.ToString();
                                gotFreespace = true;
                                break;
                            }

                        }
                        if (gotFreespace)
                        {
                            break;
                        }
                    }
                    if (gotFreespace)
                    {
                        break;
                    }
                }
            
            // With no primary partition there is no reading, so the rule is false.
            if (fsval == "")
            {
                return false;
            }

            if (freeSpace.ToUpper().EndsWith("MB"))
            {
                freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                freeSpaceNum = UInt64.Parse(freeSpace);
            }
            else if (freeSpace.ToUpper().EndsWith("GB"))
            {
                freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                // Gigabytes become megabytes by multiplying by 1024: 50GB gives 51200, which with
                // the disk above makes EQ true and GT false.
                freeSpaceNum = UInt64.Parse(freeSpace) * 1024;
            }
            else
            {
                return false;
            }

            switch (operatorFS.ToUpper())
            {
                case "GT":
                    if (UInt64.Parse(fsval) > freeSpaceNum)
                    {
                        result = true;
                    }
                    break;
                case "LT":
                    if (UInt64.Parse(fsval) < freeSpaceNum)
                    {
                        result = true;
                    }
                    break;
                case "EQ":
                    if (UInt64.Parse(fsval) == freeSpaceNum)
                    {
                        result = true;
                    }
                    break;
            }
            logger.Logger.Log(Level.Fine,
                "\nActual Free Space: " + fsval + "MB" +
                "\nFree Space Input:  " + freeSpaceInput +
                "\nOperator: " + operatorFS +
                "\nResult: " + result
                );
        }
            catch (Exception e)
            {
                    // A WMI failure or an unparseable number ends here, with result false.
                    logger.Logger.Log(Level.Severe, "Problem executing external detection file: _FreeSpace", e);
            }
            return result;
            }

        /// <summary>
        /// Evals the memory detection.
        /// </summary>
        /// <param name="operatorMD">The operator MD.</param>
        /// <param name="memorySize">Size of the memory.</param>
        /// <returns></returns>
        public static bool evalMemDetect(string operatorMD, string memorySize)
        {
            // Totals the capacity of the installed memory modules in megabytes and compares it
            // with memorySize using GT, LT or EQ, with the same MB or GB suffix rules as
            // evalFreeSpace.
            bool result = false;
            UInt64 memorySizeNum = 0;
            string memorySizeInput = memorySize;
            UInt64 actualMemSize = 0;
            if ((operatorMD == null) || (operatorMD == ""))
            {
                return false;
            }
            if ((memorySize == null) || (memorySize == ""))
            {
                return false;
            }
            memorySize = memorySize.Trim();

            try
            {
                ManagementObjectSearcher mosSearcher = new ManagementObjectSearcher("Select * from Win32_PhysicalMemory");
                ManagementObjectCollection mosCollection = mosSearcher.Get();

                foreach (ManagementObject moResult in mosCollection)
                {
                    if (moResult["Capacity"] != null)
                    {
                        // Each module is converted to megabytes before summing: two
                        // 4294967296-byte modules give 4096 + 4096 = 8192, so 8GB (8 × 1024 =
                        // 8192) matches EQ.
                        actualMemSize += UInt64.Parse(moResult["Capacity"].ToString()) / 1024 / 1024;
                    }
                }
                // No module reported a capacity, so there is nothing to compare.
                if (actualMemSize == 0)
                {
                    return false;
                }

                if (memorySize.ToUpper().EndsWith("MB"))
                {
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    memorySizeNum = UInt64.Parse(memorySize);
                }
                else if (memorySize.ToUpper().EndsWith("GB"))
                {
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    memorySizeNum = UInt64.Parse(memorySize) * 1024;
                }
                else
                {
                    return false;
                }
                switch (operatorMD.ToUpper())
                {
                    case "GT":
                        if (actualMemSize > memorySizeNum)
                        {
                            result = true;
                        }
                        break;
                    case "LT":
                        if (actualMemSize < memorySizeNum)
                        {
                            result = true;
                        }
                        break;
                    case "EQ":
                        if (actualMemSize == memorySizeNum)
                        {
                            result = true;
                        }
                        break;
                }

                logger.Logger.Log(Level.Fine,
                    "\nActual Memory Size: " + actualMemSize.ToString() + "MB" +
                    "\nMemory Size Input:  " + memorySizeInput +
                    "\nOperator: " + operatorMD +
                    "\nResult: " + result
                    );
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.Severe, "Problem executing external detection file: _MemDetect", e);
            }
            return result;
        }

        /// <summary>
        /// Name strings, each with a matching single-bit value below.
        /// </summary>
        public static String GWWAN = "GWWAN";
        public static String TOSA = "TOSA";
        public static String KARAFUTO = "KARAFUTO";
        public static String AKITA = "AKITA";
        public static String APS = "APS";
        public static String UB = "UB";
        public static String BDCB = "BDCB";
        public static String SATAPM = "SATAPM";


        /// <summary>
        /// Each value is a distinct power of two, so several can be combined with OR and tested
        /// with AND.
        /// </summary>
        public static int GWWAN_BITMASK = 1;
        public static int TOSA_BITMASK = 2;
        public static int KARAFUTO_BITMASK = 4;
        public static int AKITA_BITMASK = 8;
        public static int APS_BITMASK = 16;
        public static int UB_BITMASK = 32;
        public static int BDCB_BITMASK = 64;
        public static int SATAPM_BITMASK = 128;

        public static bool evalIoctl(Telrevex.XmlPackageProcessor.DeviceElement[] deviceElements)
        {
            // Passes every device element to tpisysidsu.exe in the install directory as a
            // space-separated triple of type, index and parameter, and returns true when the
            // program's exit code is positive.
            bool result = false;
            if (deviceElements == null || deviceElements.Length == 0)
            {
                return result;
            }
            string args = "";
            foreach (Telrevex.XmlPackageProcessor.DeviceElement d in deviceElements)
            {
                // For two elements the argument string is type1 index1 param1 type2 index2 param2,
                // with a trailing space.
                args += (d.Type).ToString() + " ";
                args += d.Index.ToString() + " ";
                args += d.Parameter + " ";
            }

            // int.MinValue is both the starting value and the value treated as a failed run.
            int retcode = int.MinValue;
            retcode = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "tpisysidsu.exe", args);
            //tpisysidsu.exe will return all devices in binary mode, if the result is a nonzero number, single bit of the binary
            //number will denote whether one (or some) of the required devices existed.
            if (retcode == int.MinValue)//fail
            {
                logger.Logger.Log(Level.Fine, "Return code of tpisysidsu.exe is invalid.");
                result = false;
            }
            else if (retcode > 0)
            {
                result = true;
                try
                {
                    // Bit i of the exit code, counted from the least significant bit, is read as
                    // deviceElements[i]: 5 is binary 101, so elements 0 and 2 are logged as found.
                    // A set bit beyond the last element throws, which is caught and logged while
                    // result stays true.
                    string bin = Convert.ToString(retcode, 2);
                    int len = bin.Length;
                    for (int i = 0; i < len; ++i)
                    {
                        if (bin[len - i - 1] == '1')
                        {
                            logger.Logger.Log(Level.Fine, string.Format("tpisysidsu.exe runs normally, the device {0} found.", ((deviceElements[i]).Type).ToString()));
                        }
                    }
                }
                catch (System.Exception e)
                {
                    logger.Logger.Log(Level.Severe, "tpisysidsu.exe runs normally, but failed to determine which device(s) were found.", e);
                }
            }
            else if (retcode == 0)
            {
                logger.Logger.Log(Level.Fine, "tpisysidsu.exe runs normally, the device(s) not found.");
                result = false;
            }
            else
            {
                // Any other negative code is reported as an error inside the helper and gives
                // false.
                logger.Logger.Log(Level.Fine, "tpisysidsu.exe occur an inner error.");
                result = false;
            }
            return result;
        }





        /// <summary>
        /// Optical drive type names, matched without regard to case against the type argument, each
        /// paired with one bit from bit 0 to bit 8.
        /// </summary>
        public static string CD_ROM = "CD-ROM";
        public static string CD_R = "CD-R";
        public static string CD_RW = "CD-RW";
        public static string DVD_ROM = "DVD-ROM";
        public static string DVD_R = "DVD-R";
        public static string DVD_RAM = "DVD-RAM";
        public static string BD_ROM = "BD-ROM";
        public static string BD_RW = "BD-RW";
        public static string HD_DVD = "HD-DVD";

        public static int CD_ROM_BITMASK = 1;
        public static int CD_R_BITMASK = 1 << 1;
        public static int CD_RW_BITMASK = 1 << 2;
        public static int DVD_ROM_BITMASK = 1 << 3;
        public static int DVD_R_BITMASK = 1 << 4;
        public static int DVD_RAM_BITMASK = 1 << 5;
        public static int BD_ROM_BITMASK = 1 << 6;
        public static int BD_RW_BITMASK = 1 << 7;
        public static int HD_DVD_BITMASK = 1 << 8;

        public static bool evalOpticalDrive(string[] type, string[] deviceName)
        {
            // Runs EnumCD.exe from the install directory, restricted to the given device names if
            // there are any. Returns true if the exit code has a bit set for any requested drive
            // type, or, when names were passed, any bit from 16 to 30.
            if ((type == null || type.Length == 0) && (deviceName == null || deviceName.Length == 0))
            {
                return false;
            }
            string args = null;
            if (deviceName != null && deviceName.Length > 0)
            {
                foreach (string name in deviceName)
                {
                    if (name != null && name.Length > 0)
                    {
                        // Concatenating onto the null args yields just the name; null or empty
                        // names are skipped.
                        args += name;
                        args += ",";
                    }
                }
            }

            int retcode = int.MinValue;
            if (args != null && args.Length > 0)
            {
                // Drops the final comma and quotes the list, so names A and B become "A,B", passed
                // after -n.
                args = args.Remove(args.Length - 1, 1);
                args = "\"" + args + "\"";

                retcode = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "EnumCD.exe", "-n " + args);
            }
            else
            {
                // With no usable names the program runs without arguments, and only the type bits
                // can make the result true.
                retcode = Tvsu.Engine.WindowsServiceInstaller.ExecuteHideCommand(Tvsu.Environment.EnvironmentManager.InstallDirectory, "EnumCD.exe", null);
            }
            //EnumCD.exe will return an bit code that denote the optical drive, single bit of the binary
            //number will denote whether one (or some) of the required devices existed.
            if (int.MinValue == retcode)//fail
            {
                logger.Logger.Log(Level.Fine, "Return code of EnumCD is invalid.");
                return false;
            }
            int typeDetectionRes = 0;
            if (type != null && type.Length > 0)
            {
                int inMask = 0;
                // Unrecognised type strings add no bit.
                foreach (string t in type)
                {
                    if (StringUtilities.Compare(t, CD_ROM, true))
                    {
                        inMask |= CD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, CD_R, true))
                    {
                        inMask |= CD_R_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, CD_RW, true))
                    {
                        inMask |= CD_RW_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, DVD_ROM, true))
                    {
                        inMask |= DVD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, DVD_R, true))
                    {
                        inMask |= DVD_R_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, DVD_RAM, true))
                    {
                        inMask |= DVD_RAM_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, BD_ROM, true))
                    {
                        inMask |= BD_ROM_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, BD_RW, true))
                    {
                        inMask |= BD_RW_BITMASK;
                    }
                    else if (StringUtilities.Compare(t, HD_DVD, true))
                    {
                        inMask |= HD_DVD_BITMASK;
                    }
                }
                // For example, requesting CD-RW and DVD-R gives the mask 4 | 16 = 20; an exit code
                // of 0x10010 ANDed with it gives 16, so the DVD-R bit alone makes this non-zero.
                typeDetectionRes = retcode & inMask;
            }
            int nameDetectionRes = 0;
            if (args != null && args.Length > 0)
            {
                // Bits 16 through 30 are read as name matches; the same 0x10010 leaves 0x10000
                // here.
                nameDetectionRes = retcode & 0x7FFF0000;
            }

            if (0 == typeDetectionRes && 0 == nameDetectionRes)
            {
                logger.Logger.Log(Level.Fine, "Return code of EnumCD is false.");
                return false;
            }

            logger.Logger.Log(Level.Fine, "Return code of EnumCD is true.");
            return true;
        }
    }
}
