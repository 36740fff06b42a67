/*
 * Resolves a connection-settings bean for a URL, creating at most one per host and caching it in a
 * static Hashtable for the life of the process. Each call first refreshes the retry limit from the
 * environment manager, then looks up the URL's host. On a miss it builds a configured
 * Telrevex.ConnectionSettings.ConnectionSettings with localized dialog texts and the current
 * shared credentials, asks it for the bean, and keeps the bean's credentials for the next host.
 * Those credentials are also written back to the environment manager when the bean's
 * StoreCredentials flag is set.
 */
namespace Tvsu.ConnectionSettings
{
    using System;
    using System.Collections;
    using Tvsu.Environment;
    using Tvsu.Nls;
    using Tvsu.Util.Log;
    using IConnectionSettings = Telrevex.ConnectionSettings.IConnectionSettings;
    using Level = Telrevex.Util.Log.Level;
    public class ConnectionSettings : IConnectionSettings
    {
        private static TvsuLogger logger = TvsuLogger.Instance;
        private static string DIALOG_TITLE = NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_TITLE");
        private static string DIALOG_HEADING = NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_HEADING");
        private static string DIALOG_USER = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_USER");
        private static string DIALOG_PASSWORD = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_PSSWORD");
        private static string DIALOG_SAVE_PASSWORD = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_SAVE_PSSWORD");
        private static string DIALOG_OK = NlsResources.Instance.TranslatedStrings.GetString("OK_TEXT");
        private static string DIALOG_CANCEL = NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");
        /// <summary>
        /// Keyed by Uri.Host only, so URLs that differ just in scheme, port or path share one bean.
        /// </summary>
        private static Hashtable connectionList = new Hashtable();
        private static int maxAttempts = 3;
        /// <summary>
        /// Seeded once from the environment manager, trimmed, then overwritten by each new bean's
        /// credentials, so the next host's dialog starts from the last values entered.
        /// </summary>
        private static string user = EnvironmentManager.Instance.User.Trim();
        private static string password = EnvironmentManager.Instance.Password.Trim();

        public ConnectionSettings()
        {
            return;
        }

        public Telrevex.ConnectionSettings.ConnectionSettingsBean GetConnectionForURL(string url)
        {
            Telrevex.ConnectionSettings.ConnectionSettingsBean connection = null;
            try
            {
                // Re-read on every call; a missing or non-numeric value falls back to 3, and the
                // limit only affects beans created after this point.
                maxAttempts = Int32.Parse(EnvironmentManager.Instance.CSMaxAttempts);
            }
            catch (Exception)
            {
                maxAttempts = 3;
                logger.Logger.Log(Level.Warning, "Error ocurred reading from Environment Manager property HttpsPackageRetryLimit");
            }
            try
            {
                Uri uri = new Uri(url);
                // Hashtable returns null for an absent key, which sends control to the creation
                // branch.
                connection = (Telrevex.ConnectionSettings.ConnectionSettingsBean)connectionList[uri.Host];
                if (connection == null)
                {
                    logger.Logger.Log(Level.Info, String.Format("Creating a new Connection Settings Bean instance to Host: {0}", uri.Host));
                    connection = new Telrevex.ConnectionSettings.ConnectionSettings()
                    {
                        Logger = logger.Logger,
                        DialogTitle = DIALOG_TITLE,
                        DialogHeading = DIALOG_HEADING,
                        DialogUser = DIALOG_USER,
                        DialogPassword = DIALOG_PASSWORD,
                        DialogSavePassword = DIALOG_SAVE_PASSWORD,
                        DialogOk = DIALOG_OK,
                        DialogCancel = DIALOG_CANCEL,
                        MaxFail = maxAttempts,
                        User = user,
                        Password = password,
                        UserAgent = EnvironmentManager.Instance.HTTPCustomHeader
                    }.GetConnectionForURL(url);
                    user = connection.User;
                    password = connection.Password;
                    // Without StoreCredentials the values live only in the static fields and are
                    // lost when the process ends.
                    if (connection.StoreCredentials)
                    {
                        EnvironmentManager.Instance.User = connection.User;
                        EnvironmentManager.Instance.Password = connection.Password;
                    }
                    connectionList.Add(uri.Host, connection);
                }
                else
                {
                    logger.Logger.Log(Level.Info, String.Format("Connection settings bean found for {0}", uri.Host));
                }
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.Severe, "An error ocurred getting a connection settings bean: ", e);
                // A null bean from the inner call surfaces here as a NullReferenceException at
                // connection.User and becomes a ConnectException; other failures, such as a
                // malformed URL rejected by the Uri constructor, are rethrown.
                if (e is NullReferenceException)
                {
                    throw new Telrevex.FileDownloader.ConnectException("An error ocurred trying to get a Connection Settings bean.");
                }
                else
                {
                    throw e;
                }
            }
            return connection;
        }
    }
}
