using System;
using System.IO;
using System.Net.Cache;
using System.Net.Security;
using System.Runtime.Remoting;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml.XPath;

using Tvsu.ConnectionSettings;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;

using Tvsu.Gur;
using Tvsu.Beans;
using Tvsu.GenericPackageInstaller;
using Tvsu.Sdk.Event;

using telrevex = System.Reflection;
using ConnSetting = Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;
using telrevex_log = Telrevex.Util.Log;
using Telrevex.UNC_Authenticator;
using Tvsu.UNC_Authenticator;
using Telrevex.ProxyAuthentication;

namespace Tvsu.FileDownloader
{
    //  Note:	This class is not multithread safe.
    //			The current code is based on the assumption that only
    //			one thread calls the methods of this class.
    //			If an instance of this class is shared by multiple threads
    //			somehow, an external synchronization mechanism is needed.

    #region General Donwloader
    public class GeneralDownloader : IGeneralDownloader
    {
        #region Attributes
        bool dnsResolveErrorFlag;
        private IFileDownloadBase curFileDownloader;
        private TvsuLogger logger;
        /// <summary> 
        /// Indicates in order to avoid dead loop in DownloadFailedCommand
        /// </summary>
        public bool DnsResolveErrorFlag
        {
            get { return dnsResolveErrorFlag; }
        }

        /// <summary>
        /// Static, so every GeneralDownloader instance shares the same connection settings.
        /// </summary>
        private static ConnectionSettings.ConnectionSettings consettings = new ConnectionSettings.ConnectionSettings();

        public IUncAuthenticator UncHandler
        {
            get
            {
                return unc;
            }
            set
            {
                unc = value;
            }
        }

        public ConnectionSettings.ConnectionSettings ConnectHandler
        {
            get
            {
                return consettings;
            }
        }

        public TvsuLogger Logger
        {
            get
            {
                return logger;
            }
            set
            {
                logger = value;
            }
        }
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Initialize all downloaders
        /// </summary>
        public GeneralDownloader()
        {
            logger = TvsuLogger.Instance;
            dnsResolveErrorFlag = false;
        }

        public bool Initialize(ConnSetting.IConnectionSettings isetting, telrevex_log.ILogger logger, string[] pkgDomains, string httpsBlockSize, string httpsRetryLimit, string httpsRetryWaitTime, string httpsAgent, string localBlockSize, IUncAuthenticator iunc)
        {
            return true;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Cancel downloading
        /// </summary>
        public void Stop()
        {
            if (curFileDownloader != null)
            {
                curFileDownloader.Cancel();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Any string that Uri cannot parse counts as not HTTP, so relative and UNC paths fall
        /// through to LocalDownload instead of failing here.
        /// </summary>
        private bool IsHttpsOrHttpProtocol(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (!(Telrevex.Util.StringUtilities.Compare(uri.Scheme, Uri.UriSchemeHttps, true)
                    || Telrevex.Util.StringUtilities.Compare(uri.Scheme, Uri.UriSchemeHttp, true)))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion


        /// <summary>
        /// Each instance starts with its own TvsuUNCAuthenticator until UncHandler replaces it.
        /// </summary>
        IUncAuthenticator unc = new TvsuUNCAuthenticator();
        /// <summary>
        /// Downloads a file...(nice heh?)
        /// </summary>
        /// <param name="bean">A bean containig the ServerPath, LocalPath, RepositoryLocation and CRC...</param>
        /// <returns>wether the file was popertly downloaded.</returns>
        public bool Download(FileToDownloadBean bean)
        {
            return Download(bean, null);
        }

        public bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            if (bean == null || bean.ServerPath == null)
            {
                Logger.Info("The FileToDownloadBean instance is null or does not contains a Server Path");
                throw new NullReferenceException("No server path specified for: " + bean.LocalPath);
            }

            if (bean.LocalPath == null)
            {
                Logger.Info("No directory set in the target(local) system.");
                throw new NullReferenceException("No local path specified for: " + bean.ServerPath);
            }

            FileDownloadInfo info = new FileDownloadInfo(bean);
            try
            {
                IFileDownloadBase d = GetDownloader(info);

                // Stop reads this field to cancel the running downloader. The finally block clears
                // it, so a Stop after the download has no downloader to cancel.
                lock (this) { curFileDownloader = d; }
                d.StartDownload(info, downDelegate);

                NetWorkDownloadBase downloader = d as NetWorkDownloadBase;
                // ResponseStatus is -1 only after a name resolution failure. The flag is never
                // cleared after the constructor, so once set it stays true for the life of this
                // instance.
                if (downloader != null && downloader.ResponseStatus == -1/*host not found*/)
                {
                    dnsResolveErrorFlag = true;
                }
            }
            catch (Exception e)
            {
                // Connection, script, UNC and certificate failures all become one ConnectException
                // with a generic message. Proxy failures are rethrown unchanged, and anything else
                // is logged and reported as false.
                if (e is ConnectException 
                    || e is Telrevex.ConnectionSettings.AutoScriptEvaluationException 
                    || e is Telrevex.UNC_Authenticator.ConnectionFailureException || e is CertificateValidationException)
                {
                    throw new ConnectException("Failed to connect to SUPPORTCENTER Repository.");
                }
                else if (e is Telrevex.ConnectionSettings.ProxyAuthenticationException || e is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException || e is Telrevex.ConnectionSettings.SocksConnectionException || e is Telrevex.ConnectionSettings.ProxyConnectionException)
                {
                    throw e;
                }
                else
                {
                    Logger.Info("Some error occurred in download module : " , e);
                    return false;
                }
            }
            finally { lock (this) { curFileDownloader = null; } }

            // True only means no exception reached this point. A download that ran out of retries
            // sets its status to Failed without throwing, so callers must check bean.Status, as
            // the static overload does.
            return true;
        }

        /// <summary>
        /// HTTP and HTTPS URLs pick a downloader by connection type, and every other path is
        /// handled by LocalDownload with UncHandler. DIRECT and PROXY share HttpsDownload because
        /// it builds its own proxy from the same settings bean.
        /// </summary>
        private IFileDownloadBase GetDownloader(FileDownloadInfo info)
        {
            if (IsHttpsOrHttpProtocol(info.Bean.ServerPath))
            {
                ConnectionSettingsBean setting = ConnectHandler.GetConnectionForURL(info.Bean.ServerPath);

                switch (setting.ConnectionType)
                {
                    case CONNECTION_TYPE.DIRECT:
                    case CONNECTION_TYPE.PROXY:
                        return new HttpsDownload(setting);
                    case CONNECTION_TYPE.SOCK:
                        SocksDownload socks = new SocksDownload(setting);
                        socks.Certificates = EnvironmentManager.Instance.HTTPSPackageDomains;
                        return socks;
                    default:
                        // Any connection type other than DIRECT, PROXY or SOCK ends the download
                        // with this exception.
                        throw new NullReferenceException("Connection type is error!");
                }
            }

            return new LocalDownload(UncHandler);
        }

        /// <summary>
        /// Simply calls the Download method in this class
        /// </summary>
        /// <param name="ServerPath">The repository from which to download the update</param>
        /// <param name="LocalPath">The local path where the downloaded update will be stored</param>
        /// <param name="success">(true) if download is successful(false) when not successful.</param>
        static public FileToDownloadBean Download(string ServerPath, string LocalPath, out bool success)
        {
            // No CRC and a size of 0 are passed on for callers that have neither.
            return Download(ServerPath, LocalPath, string.Empty, 0, out success);
        }

        /// <summary>
        /// Downloads a file with the following inputs.
        /// </summary>
        /// <param name="ServerPath">The repository from which to download the update</param>
        /// <param name="LocalPath">The local path where the downloaded update will be stored</param>
        /// <param name="CRC">The expected CRC in the file downloaded</param>
        /// <param name="success">(true) if download is successful(false) when not successful.</param>
        static public FileToDownloadBean Download(string ServerPath, string LocalPath, string CRC, long size, out bool success)
        {
            FileToDownloadBean bean = new FileToDownloadBean();
            // RepositoryLocation is the directory part of ServerPath, taken with file path rules
            // even when ServerPath is a URL.
            bean.RepositoryLocation = Path.GetDirectoryName(ServerPath);
            bean.ServerPath = ServerPath;
            bean.LocalPath = LocalPath;
            bean.Size = size;
            bean.CRC = CRC;
 
            GeneralDownloader fd = new GeneralDownloader();
            // The bool result is ignored, and success comes from bean.Status instead. Connection
            // and proxy exceptions still propagate to the caller.
            fd.Download(bean);
            success = bean.Status != DownloadStatus.Failed;
            return bean;
        }
    }
    #endregion
}
