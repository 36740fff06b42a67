using Telrevex.FileDownloader;

namespace Tvsu.FileDownloader
{
    /// <summary>
    /// Downloads the file of a bean from wherever its server path is (http, https, a local or UNC folder)
    /// </summary>
    public interface IGeneralDownloader
    {
        /// <summary>
        /// Copies the file of a bean to its local path; the second overload also takes a
        /// downloadingDelegate.
        /// </summary>
        bool Download(FileToDownloadBean bean);

        bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate);

        void Stop();
    }
}
