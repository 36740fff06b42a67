/*
 * Downloads a list of FileToDownloadBean entries from server paths to local paths, tracking byte
 * progress and honouring cancellation. StartDownLoader drives a run: it sorts the list and sums
 * sizes, checking free disk space in SetTotalSize. Then, for each bean, CacheFiles reuses or
 * clears any existing local copy, and the file is fetched either by a block copy from the share
 * (Download) or through the UNC connector into a temporary file (DownloadViaConnector).
 * CacheAfterFiles then re-checks the CRC. The finished flag, set only by Cancel and cleared only
 * by Reset, is polled between steps so a cancel stops the run at the next check.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Principal;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Log;

namespace Telrevex.FileDownloader
{
    public class IndexRepositoryDownloader : DownloadReporter
    {
        /// <summary>
        /// The literal holds two backslashes, the prefix of a UNC path; SetTotalSize uses it to
        /// tell a network local path, whose free space is not enforced, from a drive path.
        /// </summary>
        private const String DOUBLE_SLASHES = "\\\\";
        /// <summary>
        /// Bytes read per loop in Download, 8192 by default; the last read may be shorter and an
        /// empty read ends the copy.
        /// </summary>
        private int blockSize = 8 * 1024;
        /// <summary>
        /// When false, an existing local file is kept only for HTTPS server paths; other existing
        /// files are deleted and fetched again, and CacheAfterFiles skips them.
        /// </summary>
        private bool needCheckCRC = true;

        private IList fileToDownloadBeanList;
        private long downloadedBytes;
        private long totalBytes;
        /// <summary>
        /// Set by Cancel and cleared by Reset; the download methods poll it through Finished and
        /// return early once it is true.
        /// </summary>
        private bool finished;

        private IUncAuthenticator unc;

        private ILogger logger;

        public IndexRepositoryDownloader()
        { }

        public IndexRepositoryDownloader(bool checkCRC)
        {
            needCheckCRC = checkCRC;
        }

        public ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        public bool Finished
        {
            get { return finished; }
        }

        public IList FileToDownloadBeanList
        {
            get { return fileToDownloadBeanList; }
            set { fileToDownloadBeanList = value; }
        }

        public int Progress
        {
            get 
            {
                if (totalBytes != 0)
                {
                    // Multiplying before dividing keeps whole percents under integer division: 150
                    // of 600 bytes gives 15000 / 600 = 25, and 1 of 3 bytes truncates to 33.
                    return (int)((DownloadedBytes * 100) / TotalBytes);
                }
                else
                {
                    return 0;
                }
            }
        }

        public long TotalBytes
        {
            get { return totalBytes; }
            set { totalBytes = value; }
        }

        public long DownloadedBytes
        {
            get { return downloadedBytes; }
            set { downloadedBytes = value; }
        }

        public long RemainingBytes
        {
            get { return TotalBytes - downloadedBytes; }
        }

        public int BlockSize
        {
            get { return (blockSize); }
            set { blockSize = value; }
        }

        public IUncAuthenticator Authenticator
        {
            set { unc = value; }
        }


        /// <summary>
        /// Adds every bean's Size to TotalBytes on top of what it already holds, which is why
        /// StartDownLoader zeroes it first. Free space is checked only on the drive of the last
        /// bean's local path, throwing NotEnoughDiskSpace when the total reaches or exceeds it; an
        /// empty list skips the check.
        /// </summary>
        public void SetTotalSize()
        {
            FileToDownloadBean auxBean = null;

            for (int i = 0; i < fileToDownloadBeanList.Count; i++)
            {
                if (!Finished)
                {
                    auxBean = (FileToDownloadBean) fileToDownloadBeanList[i];
                    TotalBytes += auxBean.Size;
                }
                else
                {
                    return;
                }
            } 

            if(auxBean != null)
            {
                // GetPathRoot on "C:\data\x" gives "C:\" and Remove(2,1) drops the backslash,
                // leaving "C:" for the disk-space query.
                if (TotalBytes >= DiskUtilities.AvailableDiskSpace(Path.GetPathRoot(auxBean.LocalPath).Remove(2,1)))

                {
                    // A local path beginning with two backslashes only logs the shortfall instead
                    // of throwing.
                    if (auxBean.LocalPath.StartsWith(DOUBLE_SLASHES))
                    {
                        Logger.Log(Level.Info, "The disk space not enough exception was not thrown because the diskspace can not be calculated");
                    }
                    else
                    {
                        Logger.Log(Level.Severe, "The disk space is not enough");
                        throw new NotEnoughDiskSpace();
                    }
                }
            }

            Logger.Log(Level.Info, "TotalBytes was calculated without any problems");
        }

        /// <summary>
        /// Prepares a bean before download. Without a CRC, any local file is removed and nothing is
        /// counted. With a CRC, an existing file whose CRC matches (ignoring case) is added to
        /// DownloadedBytes and marked AlreadyDownloaded so Download skips it. Any other existing
        /// file is deleted, which Download relies on because it opens the local file with
        /// FileMode.CreateNew.
        /// </summary>
        public void CacheFiles(FileToDownloadBean bean)
        {
            if (Finished)
            {
                return;
            }

            if (bean.CRC == null)
            {       
                if (File.Exists(bean.LocalPath))
                {
                    File.Delete(bean.LocalPath);
                }

                return;
            }

            if (File.Exists(bean.LocalPath))
            {
                // HTTPS server paths are verified even when needCheckCRC is false.
                if ((needCheckCRC) || (bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS")))
                {
                    String auxCRC = CrcGenerator.GetCrc(bean.LocalPath);

                    if (StringUtilities.Compare(bean.CRC, auxCRC, true))           
                    {
                        Logger.Log(Level.Fine, "the File " + bean.LocalPath + " already Exist in the local path");
                        DownloadedBytes += bean.Size;
                        bean.Status = DownloadStatus.AlreadyDownloaded;
                        return;
                    }
                }

                File.Delete(bean.LocalPath);
            }
        }

        

        /// <summary>
        /// Runs after a download and deletes the local file when its CRC does not match the bean's,
        /// without changing the bean's status. It does nothing when CRC checking is off for this
        /// bean, when the bean has no CRC, or after a cancel.
        /// </summary>
        public void CacheAfterFiles(FileToDownloadBean bean)
        {
            if ((!needCheckCRC) && (!bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS")))
            {
                return;
            }

            if(Finished)
            {
                return;
            }

            if (File.Exists(bean.LocalPath))
            {
                if (bean.CRC == null)
                {
                    return;

                }

                String auxCRC = CrcGenerator.GetCrc(bean.LocalPath);

                if (!StringUtilities.Compare(bean.CRC, auxCRC, true))
                {
                    File.Delete(bean.LocalPath);
                    Logger.Log(Level.Info, "the File " + bean.LocalPath + " was deleted after being downloaded because didn't matched with the CRC reveived from the local repository");
                }
            
            
            }
            
            
        }

        /// <summary>
        /// Asks the UNC connector whether a server file exists; DoEvent must run before Current is
        /// read, since Current then holds the GeneralStatus for that request. Returns false when
        /// there is no connector.
        /// </summary>
        private bool IsFileExist(String filePath)
        {
            bool exist = false;
            UNCRemoting.Connector connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
            if (connector != null)
            {
                connector.DoEvent(UNCRemoting.UNCAction.IsFileExist, filePath);
                UNCRemoting.GeneralStatus status = (UNCRemoting.GeneralStatus)connector.Current;

                exist = status.IsSuccess;
                logger.Log(Level.Info, "check file: " + filePath + "from connector is: " + exist.ToString());
            }

            return exist;
        }


        /// <summary>
        /// Same request pattern as IsFileExist, for a server folder.
        /// </summary>
        private bool IsFolderExist(String filePath)
        {
            bool exist = false;
            UNCRemoting.Connector connector = Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector;
            if (connector != null)
            {
                connector.DoEvent(UNCRemoting.UNCAction.IsFolderExist, filePath);
                UNCRemoting.GeneralStatus status = (UNCRemoting.GeneralStatus)connector.Current;

                exist = status.IsSuccess;
                logger.Log(Level.Info, "check folder: " + filePath + "from connector is: " + exist.ToString()); 
             
            }    

            return exist;
        }

        /// <summary>
        /// Fetches one bean through the UNC connector into TempLocalPath rather than LocalPath;
        /// StartDownLoader copies it into place afterwards. A missing server folder or file throws,
        /// is caught here and marks the bean Failed. With no connector, nothing is fetched, yet a
        /// size of 0 is reported and completion is logged.
        /// </summary>
        public void DownloadViaConnector(FileToDownloadBean bean)
        {
            long downloadSize = 0;
            try
            {


                if (!IsFolderExist(Path.GetDirectoryName(bean.ServerPath))) 
                {
                    logger.Log(Level.Info, "Starting to connect to: " + bean.ServerPath);

                    throw new Exception("the folder does not exist int the server path");
                }

                if (!IsFileExist(bean.ServerPath))
                {
                    throw new Exception("the file does not exist int the server path");
                }

                if (!Directory.Exists(Path.GetDirectoryName(bean.TempLocalPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(bean.TempLocalPath));
                }

                if (Finished)
                {
                    return;
                }

                UNCRemoting.Connector connector = UNCAuthenticator.UNCConnector;
                if (connector != null)
                {
                    connector.DoEvent(UNCRemoting.UNCAction.DownloadBean, bean);
                    // The connector reports the outcome through Current, cast here to its own
                    // download status type that carries the byte count.
                    UNCRemoting.DownloadStatus state = (UNCRemoting.DownloadStatus)connector.Current;
                    downloadSize = state.DownloadSize;
                }
                
                // Passes the per-file byte count to ReturnDownloadedSize from DownloadReporter;
                // DownloadedBytes is not increased on this route.
                ReturnDownloadedSize(downloadSize);
    
                logger.Log(Level.Info, "the File to download is completed: " + bean.ServerPath);
                
            }
            catch (Exception e)
            {
                logger.Log(Level.Severe, "the file did not download, some error were found", e);
                bean.Status = DownloadStatus.Failed;
                
            }
        }

       
        /// <summary>
        /// Copies one file block by block from the server path, reconnecting through the
        /// authenticator when the server folder is not visible. Beans marked AlreadyDownloaded are
        /// skipped. Errors mark the bean Failed and are swallowed, except a
        /// ConnectionFailureException whose message is exactly "Unable to access local repository",
        /// which is rethrown to StartDownLoader. Streams are closed in finally on every path,
        /// including an early return after Cancel.
        /// </summary>
        public void Download(FileToDownloadBean bean)
        {
            long downloadSize = 0;
            FileStream _localDst = null;
            FileStream _remoteSrc = null;
            BinaryWriter _binWriter = null;
            BinaryReader _binReader = null;
            if (bean.Status == DownloadStatus.AlreadyDownloaded)
                return;
            try
            {
                // The old connection is dropped before unc connects to the server file's
                // directory.
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(bean.ServerPath)))
                {
                    unc.Disconnect();

                    logger.Log(Level.Info, "Starting to connect to: " + bean.ServerPath);

                    unc.Connect(Path.GetDirectoryName(bean.ServerPath));
                }

                if (!File.Exists(bean.ServerPath))
                {
                    throw new Exception("the file does not exist int the server path");
                }

                // create the directory at the client side if not exist
              if (!System.IO.Directory.Exists(Path.GetDirectoryName(bean.LocalPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
                }  

                // CreateNew throws if the file already exists, so CacheFiles must have removed any
                // earlier copy.
                _localDst = new FileStream(bean.LocalPath, FileMode.CreateNew);

                _binWriter = new BinaryWriter(_localDst);

                _remoteSrc = new FileStream(bean.ServerPath, FileMode.Open, FileAccess.Read);
                _binReader = new BinaryReader(_remoteSrc);

                byte[] tmpByte = _binReader.ReadBytes(BlockSize);

                if (Finished)
                    return;
                while (tmpByte.Length != 0)
                {
                    _binWriter.Write(tmpByte);

                    // DownloadedBytes is the run-wide total behind Progress, while downloadSize
                    // counts only this file and is the value reported.
                    DownloadedBytes += tmpByte.Length;

                    downloadSize += tmpByte.Length;

                    ReturnDownloadedSize(downloadSize);

                    tmpByte = _binReader.ReadBytes(BlockSize);

                    // A cancel takes effect after the current block, leaving the bytes written so
                    // far in the local file.
                    if (Finished)
                    {
                        return;
                    }

                }

                logger.Log(Level.Info, "the File to download is completed: " + bean.ServerPath);
            }
            catch (Exception e)
            {
                logger.Log(Level.Severe, "the file did not download, some error were found", e);
                bean.Status = DownloadStatus.Failed;

                if (e is UNC_Authenticator.ConnectionFailureException)
                {
                    if (e.Message == "Unable to access local repository")
                    {
                        throw e;
                    }
                }
            }

            finally
            {
                if (_binWriter != null)
                {
                    _binWriter.Close();
                }
                if (_remoteSrc != null)
                {
                    _remoteSrc.Close();
                }
                if (_localDst != null)
                {
                    _localDst.Close();
                }
                if (_binReader != null)
                {
                    _binReader.Close();
                }
            }
        }

        /// <summary>
        /// Only sets the flag; running methods stop at their next Finished check. Logger is checked
        /// for null before logging.
        /// </summary>
        public void Cancel()
        {
            finished = true;

            if(Logger != null)
            Logger.Log(Level.Info, "the downloader process was cancelled for the user");
        }

        /// <summary>
        /// Sorts with ServerPathReverseComparer and replaces the property with the sorted ArrayList
        /// copy, so the caller's list object keeps its order. Lists of zero or one bean are left as
        /// they are.
        /// </summary>
        public void SortList()
        {
            if (FileToDownloadBeanList.Count <= 1)
            {
                return;
            }

            ArrayList statesArrayList = new ArrayList(FileToDownloadBeanList);

            IComparer comparer = new ServerPathReverseComparer();

            statesArrayList.Sort(comparer);

            FileToDownloadBeanList = statesArrayList;

            Logger.Log(Level.Info, "the list was satisfactorily ordered");
        }

        /// <summary>
        /// Runs a full download of one bean: wraps it in a one-element array, stores the delegate
        /// for DownloadReporter, clears any earlier cancel with Reset and starts. A null bean does
        /// nothing.
        /// </summary>
        public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {

            if (bean != null)
            {
                FileToDownloadBeanList = new FileToDownloadBean[] { bean };
                this.downDelegate = downDelegate;
                Reset();
                StartDownLoader();
            }

        }

        private void Reset()
        {
            finished = false;
        }

        /// <summary>
        /// Progress counters are zeroed but finished is not, so after Cancel a new run returns
        /// early unless Reset ran first, as GeneralDownload does. Per-bean errors mark that bean
        /// Failed and the loop moves on. Errors from sorting or sizing, and the repository
        /// connection failure, reach the outer catch, which logs and rethrows. The finally always
        /// calls unc.Disconnect, so Authenticator must be set beforehand.
        /// </summary>
        public void StartDownLoader()
        {
            FileToDownloadBean auxBean = null;
            TotalBytes = 0;
            DownloadedBytes = 0;

                try
                {
                    SortList();

                    SetTotalSize(); 

            if (Finished)
            {
                return;
            }

            for (int i = 0; i < fileToDownloadBeanList.Count; i++)
            {


                        try
                        {
                            auxBean = (FileToDownloadBean)fileToDownloadBeanList[i];

                            CacheFiles(auxBean);

                            if (Finished)
                            {
                                return;
                            }
                            // The connector route is taken only when connecting through the
                            // connector and not through a mapped drive; otherwise Download copies
                            // from the share directly.
                            if (UNCAuthenticator.ConnectFromConnector && (!UNCAuthenticator.ConnectFromMapDrv))
                            {
                                DownloadViaConnector(auxBean);
                                //Copy the file to the right place (this is a temp work around)
                                if (!Directory.Exists(Path.GetDirectoryName(auxBean.LocalPath)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(auxBean.LocalPath));
                                }
                                // Only a bean not marked Failed is copied over LocalPath,
                                // overwriting any file there; the temp file is deleted either way.
                                if (auxBean.Status != DownloadStatus.Failed)
                                {
                                    File.Copy(auxBean.TempLocalPath, auxBean.LocalPath, true);
                                }
                                if (File.Exists(auxBean.TempLocalPath))
                                {
                                    File.Delete(auxBean.TempLocalPath);
                                }


                            }
                            else
                            {
                                Download(auxBean);
                            }
                            logger.Log(Level.Info, "download file from: " + auxBean.ServerPath + "\n\rconnectFromConnector = " + UNCAuthenticator.ConnectFromConnector 
                                + "\n\rconnectFromMapDrv = " + UNCAuthenticator.ConnectFromMapDrv);
                            if (Finished)
                            {
                                return;
                            }

                            CacheAfterFiles(auxBean);
                            if (Finished)
                            {
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log(Level.Warning, "Some errors were found in this package " + auxBean.ServerPath + " " + e);
                            auxBean.Status = DownloadStatus.Failed;

                            if (e is UNC_Authenticator.ConnectionFailureException)
                            {
                                if (e.Message == "Unable to access local repository")
                                {
                                    throw e;
                                }
                            }

                        }

                    }


                }
                catch (Exception e)
                {
                    Logger.Log(Level.Severe, "Some errors were found during the downloader process and it was cancelled " + e, e);
                    throw e;
            }
                finally
                {
                    unc.Disconnect();
                }
            


            Logger.Log(Level.Info, "the Downloader process was finished without problems");
        }

        /// <summary>
        /// Sample driver that builds ten beans alternating between two server folders, gives sizes
        /// 60, 61 and 62 only to the first three, and runs with CRC checking on.
        /// </summary>
        public static void Main(String[] args)
        {
            FileToDownloadBean[] beans = new FileToDownloadBean[10];

            for (int i = 0; i < 10; i++)
            {
                FileToDownloadBean auxBean = new FileToDownloadBean();
                if (i % 2 == 0)
                {
                    auxBean.ServerPath = "\\\\203.0.113.10\\shared\\jdoe\\doc" + i + ".txt";
                }
                else
                {
                    auxBean.ServerPath = "\\\\203.0.113.10\\shared\\asmith\\doc" + i + ".txt";
                }
                auxBean.LocalPath = @"C:\Documents and Settings\user\My Documents\localRepository\doc" + i + ".txt";

                if (i < 3)
                {
                    auxBean.Size = (60 + i);
                }
                auxBean.CRC = "123456789" + i;
                auxBean.Status = DownloadStatus.Downloaded;

                beans[i] = auxBean;

            }
            IndexRepositoryDownloader tmpDownloadFiles = new IndexRepositoryDownloader(true);
            tmpDownloadFiles.FileToDownloadBeanList = beans;

            tmpDownloadFiles.StartDownLoader();
        }
    }
} 
