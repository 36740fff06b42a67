using Tvsu.Beans;

namespace Tvsu.Util
{
    /// <summary>
    /// Stores the results information of an operation in html format, displayed in the last tab (Results)
    /// of GridView by the multiple user interface for installation
    /// </summary>
    public class ResultsInfo
    {
        /// <summary>
        /// Failed updates are kept as update objects so their details can be shown, while the other
        /// outcomes are plain counts. This field is null when no list was given.
        /// </summary>
        private Update[] failedUpdates;
        private bool reboot;
        private int installed;
        private int deferred;
        private int hidden;
        private int downloadFailed;

        /// <summary>
        /// Default constructor, sets the inital parameters to empty values
        /// </summary>
        public ResultsInfo()
        {
            // These match the fields' default values, so this only makes the empty state explicit:
            // zero counts, a null failed list and no reboot.
            installed = 0;
            failedUpdates = null;
            deferred = 0;
            downloadFailed = 0;
            hidden = 0;
            reboot = false;
        }

        /// <summary>
        /// Creates a new instance with installed, deferredUpdates, hiddenUpdates, failedUpdates param and reboot values
        /// and sets up the properties
        /// </summary>
        /// <param name="i">Installed updates</param>
        /// <param name="fus">Failed Updates to be installed</param>
        /// <param name="d">Deferred Updates</param>
        /// <param name="df">Failed to download Updates</param>
        /// <param name="h">Hidden Updates</param>
        /// <param name="r">indicates if a reboot is neeeded</param>
        public ResultsInfo(int i, Update[] fus, int d, int df, int h, bool r)
        {
            // Values are stored as given, with no range or null checks, so negative counts and a
            // null array are accepted. Deferred and download-failed are adjacent int parameters,
            // so swapping them at a call site still compiles.
            installed = i;
            failedUpdates = fus;
            deferred = d;
            downloadFailed = df;
            hidden = h;
            reboot = r;
        }

        /// <summary>
        /// Gets ot sets the number of updates installed
        /// </summary>
        public int InstalledUpdates
        {
            get { return installed; }
            set { installed = value; }
        }

        /// <summary>
        /// Gets or sets the failed updates
        /// Failed updates are collected when a reboot is required or when updates are 
        /// not installed successfully
        /// </summary>
        public Update[] FailedUpdates
        {
            // The stored array itself is returned, so a caller changing its elements changes this
            // instance's results.
            get { return failedUpdates; }
            set { failedUpdates = value; }
        }

        /// <summary>
        /// Gets or sets the number of deferred updates
        /// </summary>
        public int DeferredUpdates
        {
            get { return deferred; }
            set { deferred = value; }
        }

        /// <summary>
        /// Gets or sets the number of updates that failed to be downloaded
        /// </summary>
        public int DownloadFailedUpdates
        {
            get { return downloadFailed; }
            set { downloadFailed = value; }
        }

        /// <summary>
        /// Gets or sets the number of hidden updates
        /// </summary>
        public int HiddenUpdates
        {
            get { return hidden; }
            set { hidden = value; }
        }

        /// <summary>
        /// Gets or sets the reboot property, indicates if a reboot is needed
        /// </summary>
        public bool RebootNeeded
        {
            get { return reboot; }
            set { reboot = value; }
        }
    }
}
