/*
 * Tracks one file download and its resume state on disk. Data goes to LocalPath + ".$tmp", and
 * when the bean has a CRC, LocalPath + ".$tmp.cfg" records "downloadedSize;crc" so a later run can
 * resume from the partial file. Begin inspects which files exist and chooses between starting
 * fresh, resuming and reporting the file as already downloaded. Callers then update DlStatus and
 * DownloadSize, and End maps the final status onto the bean, renames the temp file into place,
 * checks its CRC, and either deletes the side files or saves progress for the next run.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Telrevex.FileDownloader;
using Tvsu.Util.Log;

namespace Tvsu.FileDownloader
{
    public class FileDownloadInfo
    {
        /// <summary>
        /// Used by changeFileName so the rename can replace an existing target file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags); 
        private const string DOWNLOADINFO_EXT=".$tmp.cfg";
        private const string DOWNLOADTEMP_EXT=".$tmp";		
        private string infoFilePath =String.Empty ; 
        private string tempFilePath =String.Empty; 
        /// <summary>
        /// Starts as the bean's CRC; verifyInfo may overwrite it with the value read from the info
        /// file.
        /// </summary>
        private string crc = string.Empty ;
        private FileDownloadStatus downloadStatus ;
        private long downloadsize ;
        private long totalSize;//the total download size (byte).  
        private FileToDownloadBean bean;
        /// <summary>
        /// False when the bean has no CRC. This disables the info file, resuming and the
        /// post-download CRC check.
        /// </summary>
        private bool bCheckCrc = true;
        private const int MOVEFILE_REPLACE_EXISTING = 0x01;
        private TvsuLogger logger = TvsuLogger.Instance;

        public FileToDownloadBean Bean
        {
            get{
                return this.bean;
            }
        }
        public FileDownloadStatus DlStatus
        {
            get
            {
                return this.downloadStatus;
            }
            set
            {
                this.downloadStatus = value;
            }
        }

        public string InfoFilePath
        {
            get
            {
                return this.infoFilePath;
            }
        } 

        public string TempFilePath
        {
            get
            {
                return this.tempFilePath;
            }
        } 

        public string CRC
        {
            get 
            {
                return this.crc;
            }
        } 

        public  long DownloadSize
        {
            get
            {
                return this.downloadsize ;
            }
            set
            {
                 this.downloadsize = value;
            }
        }

        public  long TotalSize
        {
            get
            {
                return this.totalSize ;
            }
        }

        public TvsuLogger Logger
        {
            set
            {
                this.logger = value;
            }
            get
            {
                return this.logger;
            }
        }


        public bool BCheckCRC
        {
            get{ return this.bCheckCrc;}
        }
        public FileDownloadInfo(FileToDownloadBean aBean)
        {
            if (aBean.CRC ==null || aBean.CRC == string.Empty)
            {
                this.bCheckCrc = false;
            }
            else
            {
                this.crc = aBean.CRC;
            }

           
            this.bean = aBean;
            this.downloadStatus = FileDownloadStatus.BeginDownloaded ;
            // For LocalPath "c:\local\test.exe" these are "c:\local\test.exe.$tmp.cfg" and
            // "c:\local\test.exe.$tmp".
            this.infoFilePath = bean.LocalPath + DOWNLOADINFO_EXT;
            this.tempFilePath = bean.LocalPath + DOWNLOADTEMP_EXT;
            this.totalSize = bean.Size ;
            this.downloadsize = 0;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same bean object.
        /// </summary>
        private FileDownloadInfo Clone()
        {
            return (FileDownloadInfo)this.MemberwiseClone();
        }
				
        /// <summary>
        /// Missing files are skipped, so calling this more than once does not fail.
        /// </summary>
        public void DeleteLogAndTempFiles()
        {
            if(File.Exists(this.TempFilePath))
            {
                File.Delete(this.TempFilePath);
            }
            if (File.Exists(this.InfoFilePath))
            {
                File.Delete(this.InfoFilePath);
            }
        }

        /// <summary>
        /// Starts from scratch: old side files are deleted, the size and status are reset, and an
        /// empty temp file is created. The info file, holding "0;" plus the CRC, is written only
        /// when CRC checking is on.
        /// </summary>
        private void createLogAndTempFiles()
        {
            this.DeleteLogAndTempFiles();
            // reinit the downloaded size and status
            this.downloadsize = 0;
            this.downloadStatus = FileDownloadStatus.BeginDownloaded;
            using(FileStream fs   =File.Create(this.TempFilePath)) 
            { 
                fs.Close();
            } 
            if (this.bCheckCrc)
            {
                // create information file, written zero to downloaded size
                using(FileStream fs   =File.Create(this.InfoFilePath)) 
                { 
                    byte[] info=new ASCIIEncoding().GetBytes(this.ToString());
                    fs.Write(info,0,info.Length);
                    fs.Close();
                }   
            }

        }

        /// <summary>
        /// Called when the final file already exists. A CRC match marks it AlreadyDownloaded at
        /// full size and removes the side files; a mismatch, or no CRC at all, deletes the file and
        /// starts over. Without a CRC, an existing file is therefore always downloaded again.
        /// </summary>
        private void verifyDownloadedFile( )
        {
            if (this.bCheckCrc)
            {
                // compute crc
                string tmpCrc = Telrevex.Util.CrcGenerator.GetCrc(this.bean.LocalPath);
                if (Telrevex.Util.StringUtilities.Compare(this.bean.CRC, tmpCrc, true))
                {
                    // File verifierd
                    this.downloadsize = this.bean.Size;
                    this.downloadStatus = FileDownloadStatus.AlreadyDownloaded ;
                    this.DeleteLogAndTempFiles();					
                }
                else
                {
                    // File verify failed, delete file
                    File.Delete(this.bean.LocalPath) ;									
                    this.createLogAndTempFiles();
                }
            }
            else
            {
                File.Delete(this.bean.LocalPath) ;									
                this.createLogAndTempFiles();
            }

        }			

        /// <summary>
        /// Returns true only when CRC checking is on, the stored CRC equals the bean's, and the
        /// temp file's length equals the stored size. For example, "4096;ABC" with a 4096-byte temp
        /// file and bean CRC "ABC" resumes at 4096. On a mismatch the size goes back to 0; a parse
        /// error is swallowed and returns false.
        /// </summary>
        private bool verifyInfo(string str)
        {
            string [] strArray=  str.Split(';');
            bool isVerified = false;
            if (!this.bCheckCrc)
            {
                return isVerified;
            }

            try
            { 
                if (strArray.Length >= 2)
                {
                    this.downloadsize = long.Parse(strArray[0]);
                    this.crc = strArray[1];
                    FileInfo tmpInfo = new FileInfo(this.tempFilePath);
                    if (Telrevex.Util.StringUtilities.Compare(this.bean.CRC, this.crc, true) && tmpInfo.Length == this.downloadsize)
                    {
                        isVerified = true;
                    }
                    else
                    {
                        this.downloadsize = 0;
                        this.crc = this.bean.CRC;
                    }
                } 					
            }
            catch (System.Exception)
            {
               
            }

            return isVerified;
        }

        // When program is in download progress, log file must exist
        private string readLogFile( )
        {			
            // Reads the whole info file in 1024-byte ASCII chunks. Any error is swallowed and
            // returns what was read so far, which may be empty and then fails verifyInfo.
            FileStream logFileStream = null;
            BinaryReader logFileReader = null;
            string logInfo = string.Empty;            

            try
            { 
                // read Log information from Log file
                logFileStream = new FileStream(this.InfoFilePath,FileMode.Open,FileAccess.Read); 
                logFileReader = new BinaryReader(logFileStream); 
                byte[] logBuffer = logFileReader.ReadBytes(1024); 
                while(logBuffer.Length > 0) //There are data need read 
                { 
                    logInfo += System.Text.Encoding.ASCII.GetString(logBuffer); 
                    logBuffer = logFileReader.ReadBytes(1024); 
                } 
            }
            catch (System.Exception)
            {
                
            }
            finally
            {
                if (logFileReader != null)
                {
                   logFileReader.Close();  
                }   
                if (logFileStream != null)
                {
                    logFileStream.Close();
                }
            }

            return logInfo;        
        }

        public void Begin()
        {
            try
            {
                // A bean already marked downloaded is reported as such without touching any file.
                if (this.bean.Status == Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded)//already downloaded
                {
                    this.downloadStatus = FileDownloadStatus.AlreadyDownloaded;
                    return ;                   
                }                         
                // Check parent directory exist or not.
                if (!Directory.Exists(Path.GetDirectoryName(this.TempFilePath)))
                {   
                    // directory not exist, Create it, 
                    Directory.CreateDirectory(Path.GetDirectoryName(this.TempFilePath));
                    // A directory that did not exist cannot hold partial data, so the download
                    // starts fresh.
                    this.createLogAndTempFiles();                               
                }
                else if (File.Exists(this.bean.LocalPath))
                {
                    // An existing final file takes priority over any temp or info file.
                    this.verifyDownloadedFile();  
                }				
                else if (this.bCheckCrc && File.Exists(this.TempFilePath) && File.Exists(this.InfoFilePath))
                {
                    // Resumes only if the info file matches the temp file; otherwise both are
                    // recreated.
                    string logInfo = this.readLogFile();
                    if (!this.verifyInfo(logInfo))
                    {
                        this.createLogAndTempFiles();
                    }
                }
                else 
                {
                    // Other condition, need create
                    this.createLogAndTempFiles();
                } 
            }  
            catch(System.Exception )
            {
                // Any failure becomes a generic Exception, and the original exception is not
                // attached as its inner exception.
                throw new Exception("Some error happen in FileDownloadInfo::Begin function");
            }
		
        }

        /// <summary>
        /// Returns false without calling MoveFileEx when the source is missing; otherwise returns
        /// MoveFileEx's result.
        /// </summary>
        private bool changeFileName(string source, string target)
        {
            if (!File.Exists(source))
            {
               return false;
            }

            return FileDownloadInfo.MoveFileEx(source, target, FileDownloadInfo.MOVEFILE_REPLACE_EXISTING);
            
        }

        private bool CheckStatusAfterDownLoad()
        {
            string actCrc ;
            bool bSuccess = false;
            
            if (File.Exists(this.bean.LocalPath))
            {
                // check the CRC
                if (this.bean.CRC != null)
                {
                    actCrc = Telrevex.Util.CrcGenerator.GetCrc(this.bean.LocalPath);
			
                    if (! Telrevex.Util.StringUtilities.Compare(this.bean.CRC, actCrc, true))
                    {
                        File.Delete(this.bean.LocalPath);
                    }
                }
                bSuccess = true;
            }

            return bSuccess;
        }

        /// <summary>
        /// Cancel, Failed and NotFoundAlready all map to Failed, and any unlisted status does too.
        /// Only DownLoadFinished can produce Downloaded, and only after a successful rename and,
        /// when a CRC exists, a matching CRC.
        /// </summary>
        public void End()
        {
            try
            {
                // set download status
                if (this.downloadStatus == FileDownloadStatus.AlreadyDownloaded)
                {
                    this.bean.Status = Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded;
                }
                else if (this.downloadStatus == FileDownloadStatus.Cancel || 
                    this.downloadStatus == FileDownloadStatus.Failed||
                    this.downloadStatus == FileDownloadStatus.NotFoundAlready)
                {
                    this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Failed;
                }			
                else if (this.downloadStatus == FileDownloadStatus.DownLoadFinished)
                {
                    if(changeFileName(this.TempFilePath, this.bean.LocalPath))//to normal file
                    {
                        if(this.bCheckCrc)
                        {
                            // A CRC mismatch deletes the renamed file, so nothing is left to
                            // resume from.
                            if(!Tvsu.Util.StringUtil.CheckFileCRC(this.bean.LocalPath, this.bean.CRC))
                            {
                                File.Delete(this.bean.LocalPath);
                                this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Failed;	
                                logger.Info("the File " + this.bean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from the repository");
                            }
                            else
                            {
                                this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Downloaded;	
                            }
                        }
                        else
                        {
                            this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Downloaded;	
                        }

                    }
                    else//rename faile
                    {
                        this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Failed;	
                    }
                }
                else
                {
                    this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Failed;
                } 

            }

            catch (System.Exception )
            {
                this.bean.Status = Telrevex.FileDownloader.DownloadStatus.Failed;
            }
            finally
            {
                // Success or NotFoundAlready removes the side files. Any other outcome keeps them
                // and, when CRC checking is on and some bytes arrived, rewrites the info file so
                // the next Begin can resume.
                if(this.bean.Status == Telrevex.FileDownloader.DownloadStatus.Downloaded || bean.Status == Telrevex.FileDownloader.DownloadStatus.AlreadyDownloaded)
                {
                    this.DeleteLogAndTempFiles();
                }
                else if (this.downloadStatus == FileDownloadStatus.NotFoundAlready)
                {
                    this.DeleteLogAndTempFiles();	
                }
                else
                {
                    if (this.bCheckCrc && this.downloadsize > 0)
                    {
                        this.writeStatusLog();
                    }
                }
            }

        }

        /// <summary>
        /// File.Create overwrites the info file with the current size and CRC; nothing is written
        /// without CRC checking.
        /// </summary>
        private void writeStatusLog()
        {
            if (this.bCheckCrc)
            {
                using(FileStream fs   =File.Create(this.InfoFilePath)) 
                {  							
                    byte[] info= System.Text.Encoding.ASCII.GetBytes(this.ToString());
                    fs.Write(info,0,info.Length);
                    fs.Close();
                }  
            }
        }

        /// <summary>
        /// This "size;crc" format is what verifyInfo parses back, for example "4096;ABC".
        /// </summary>
        public override string ToString()
        {
            return this.downloadsize.ToString() + ";" + this.crc ;
        }

        // This is just for testing
        [STAThread]
        static void Main()
        {
            // Only builds a FileDownloadInfo from a sample bean; no download or file operation
            // runs.
            FileToDownloadBean aBean = new FileToDownloadBean();
            aBean.ServerPath = @"\\203.0.113.10\shared\someuser\doc\test.exe";
            aBean.LocalPath = @"c:\local\test.exe";
            aBean.CRC = @"07EE7A2EE6FADDF0BCBA372CDDE86773185E2292";
            aBean.Size = 123456789333;
            FileDownloadInfo downInfo = new FileDownloadInfo(aBean);
        }

    }
}
