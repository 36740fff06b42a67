using System;
using System.Collections;
using System.Threading;
using Telrevex.FileDownloader;
using Tvsu.Beans;
using Tvsu.FileDownloader;
using Tvsu.Sdk.Event;
using Tvsu.Util.Log;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// Downloads the files of the updates of the request and of the deferred ones: their installer and
    /// external files, or, as the session needs them, their descriptors (candidates) or their readme or
    /// license files (to view them)
    /// </summary>
    public class FileDownloaderProcess : AbstractProcess
    {
        const string PROCESS_NAME = "FileDownloaderProcess";
        const string GROUPPROCESSNAME = "DownloaderGroup";

        private downloadingDelegate downDelegate;
        private bool checkCRC;
        private bool cancel = false;
        private bool paused = false;
        private GeneralDownloader downloader = new GeneralDownloader();
        private long totalBytes = 0;
        private long downloadedBytes = 0;
        private long currentFileBytes = 0;

        /// <param name="downDelegate">Told the bytes downloaded so far; may be null</param>
        /// <param name="checkCRC">Whether the files are checked against the CRC of their descriptor</param>
        public FileDownloaderProcess(downloadingDelegate downDelegate, bool checkCRC)
        {
            this.downDelegate = downDelegate;
            this.checkCRC = checkCRC;
        }

        /// <summary>
        /// Gets the current process Event
        /// </summary>
        public override IEvent progress
        {
            get
            {
                DownloadProcessEvent downloadEvent = new DownloadProcessEvent();
                downloadEvent.ProcessName = processName;
                downloadEvent.GroupProcessName = GROUPPROCESSNAME;
                downloadEvent.TotalBytesToDownload = totalBytes;
                downloadEvent.BytesDownloaded = Math.Min(downloadedBytes + currentFileBytes, totalBytes);
                downloadEvent.Progress = totalBytes == 0 ? 0 : (int)(downloadEvent.BytesDownloaded * 100 / totalBytes);
                return downloadEvent;
            }
        }

        public override void PreProcess()
        {
            Logger = TvsuLogger.Instance;
        }

        public override void PostProcess()
        {
        }

        /// <summary>
        /// Downloads the files; the updates of the request are the response
        /// </summary>
        public override void Start()
        {
            ArrayList files = new ArrayList();
            foreach (Update update in session.UpdateRequest)
            {
                files.AddRange(FilesOf(update));
            }
            if (session.DeferredUpdates != null)
            {
                foreach (Update update in session.DeferredUpdates)
                {
                    files.AddRange(FilesOf(update));
                }
            }
            foreach (FileToDownloadBean bean in files)
            {
                totalBytes += bean.Size;
            }

            foreach (FileToDownloadBean bean in files)
            {
                if (cancel)
                {
                    Logger.Info("The download was cancelled");
                    break;
                }
                if (!checkCRC)
                {
                    bean.CRC = null;
                }
                currentFileBytes = 0;
                downloader.Download(bean, new downloadingDelegate(OnDownload));
                Logger.Info("Download of " + bean.ServerPath + " to " + bean.LocalPath + ": " + bean.Status);
                downloadedBytes += bean.Size;
                currentFileBytes = 0;
            }
            foreach (Update update in session.UpdateRequest)
            {
                session.UpdateResponse.Add(update);
            }
        }

        /// <summary>
        /// The files of an update that the session needs
        /// </summary>
        private IList FilesOf(Update update)
        {
            switch (session.SessionState)
            {
                case Session.State.CANDIDATE:
                    return update.GetXmlDescriptorFile();
                case Session.State.VIEW_README:
                    return update.GetReadmeFiles();
                case Session.State.VIEW_LICENSE:
                    return update.GetLicenseFiles();
                default:
                    if (update.RepositoryType == RepositoryTypes.PRELOAD)
                    {
                        // the files are in the computer already
                        return new ArrayList();
                    }
                    ArrayList files = new ArrayList(update.GetInstallerFiles());
                    files.AddRange(update.GetExternalFiles());
                    return files;
            }
        }

        private void OnDownload(long size)
        {
            currentFileBytes = size == -999 ? 0 : size;
            while (paused && !cancel)
            {
                Thread.Sleep(200);
            }
            if (downDelegate != null)
            {
                downDelegate(downloadedBytes + currentFileBytes);
            }
        }

        public override void Cancel()
        {
            cancel = true;
            downloader.Stop();
        }

        /// <summary>
        /// Pauses the download, or goes on with it
        /// </summary>
        public override bool Pause(bool bPause)
        {
            paused = bPause;
            return true;
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUPPROCESSNAME;
            }
        }
    }
}
