/*
 * Declares the downloader states, the outcome codes a download can report, and the interface
 * downloaders implement. StartDownload receives the file description and a downloadingDelegate;
 * Cancel takes no arguments.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SocksSSLConnector;
using System.Net.Cache;
using System.Timers;
using System.Net.NetworkInformation;
using System.Management;


namespace Tvsu.FileDownloader
{
    public enum DOWNLOADING_STATES {IDLE, DOWNLOADING}
    /// <summary>
    /// Outcomes take values 0 to 6 in declaration order.
    /// </summary>
    public enum FileDownloadStatus {     
             BeginDownloaded,
        DownLoadFinished,
        AlreadyDownloaded,
        NotFoundAlready,
        Failed,
        Cancel,
        NeedRetryAgain
    }; 

    public interface IFileDownloadBase
    {
        void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate);
        
        void Cancel();
    }

}
