/*
 * Shows one update from an UpdateDetails: a three-state title checkbox selects it for
 * installation, a defer checkbox marks it to defer, and the details, license and hide links get
 * their handlers from the Set...Action methods. UseDetails fills the texts and, depending on the
 * update status, hides rows, moves the link rows up and may disable the panel. SynchronizeBox and
 * SynchronizeBoxPackage keep the two checkboxes consistent and record the choice in
 * UpdateDetails.Type. Expanding or collapsing the detail expander resizes the panel.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for UpdatePanel.xaml
    /// </summary>
    public partial class UpdatePanel : UserControl
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// True unless UseDetails found the status EXPIRED, NOT_SUPPORTED or CANDIDATE; stays false
        /// for a panel built without details.
        /// </summary>
        private bool validupdate;
        private UpdateDetails updatedetails;
        private object myParent;
        public object MyParent { get { return myParent; } set { myParent = value; } }
        public CheckState UpdateCheckState
        {
            get
            {
                if (cb_title.IsChecked == null)
                    return CheckState.Indeterminate;
                else if (cb_title.IsChecked == true)
                    return CheckState.Checked;
                return CheckState.Unchecked;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (value == CheckState.Indeterminate)
                        cb_title.IsChecked = null;
                    else if (value == CheckState.Checked)
                        cb_title.IsChecked = true;
                    else
                        cb_title.IsChecked = false;
                    // The hide link can be used only while the title box is checked or unchecked,
                    // not while it is indeterminate.
                    hl_hide.IsEnabled = cb_title.IsChecked != null;
                }));
            }
            
        }
        
        public DeferStatus UpdateDeferStatus
        {
            // A disabled defer box reads as CANNOTDEFFER whatever its check mark. The setter
            // matches this by also unchecking the box for CANNOTDEFFER.
            get
            {
                if (cb_deferInstall.IsEnabled == false)
                    return DeferStatus.CANNOTDEFFER;
                else if (cb_deferInstall.IsChecked == true)
                    return DeferStatus.CHECKED;
                return DeferStatus.UNCHECKED;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    switch (value)
                    {
                        case DeferStatus.CHECKED:
                            cb_deferInstall.IsEnabled = true;
                            cb_deferInstall.IsChecked = true;
                            break;
                        case DeferStatus.UNCHECKED:
                            cb_deferInstall.IsEnabled = true;
                            cb_deferInstall.IsChecked = false;
                            break;
                        case DeferStatus.CANNOTDEFFER:
                            cb_deferInstall.IsEnabled = false;
                            cb_deferInstall.IsChecked = false;
                            break;
                    }
                }));
            }
        }

        public UpdateDetails UpdateDetails
        {
            get
            {
                return updatedetails;
            }
        }

        public Update Update
        {
            get
            {
                // Passes through to the details given to the constructor, so it needs the
                // UpdateDetails constructor; the parameterless one leaves updatedetails null.
                return updatedetails.Update;
            }
        }

        public bool? Checked
        {
            get { return cb_title.IsChecked; }
            set {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The selection can be changed from code only for PICK_LIST, DEFERRED and
                    // DECLINED updates; for any other status the value is ignored without notice.
                    if (updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST) ||
                        updatedetails.Update.Status.Equals(UpdateStatus.DEFERRED) ||
                        updatedetails.Update.Status.Equals(UpdateStatus.DECLINED))
                        cb_title.IsChecked = value;
                }));
            }
        }

        public bool Expanded
        {
            get
            {
                return ep_detail.IsExpanded;
            }
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ep_detail.IsExpanded = value;
                    // The expansion state is also stored in the UpdateDetails object.
                    updatedetails.Expanded = value;
                    ep_detail.IsExpanded = value;
                }));
            }
        }

        public bool ValidUpdate
        {
            get { return validupdate; }
        }

        public UpdatePanel()
        {
            InitializeComponent();

            AdjustComponent();
        }

        /// <summary>
        /// InitializeComponent must come first because UseDetails and AdjustComponent use the named
        /// child controls it creates.
        /// </summary>
        public UpdatePanel(UpdateDetails ud)
        {
            InitializeComponent();

            updatedetails = ud;
            UseDetails();

            AdjustComponent();
        }

        /// <summary>
        /// Each caller handler is attached to all three title-box events, so it runs on every
        /// transition, including the one to indeterminate. SynchronizeBoxPackage is attached
        /// afterwards, so the caller's handlers run before it, and it is wired only once this
        /// method has been called.
        /// </summary>
        public void SetCheckUpdateAction(RoutedEventHandler[] eh)
        {
            for(int c=0; c < eh.Length; c++)
            {
                cb_title.Checked += eh[c];
                cb_title.Indeterminate += eh[c];
                cb_title.Unchecked += eh[c];
            }
            cb_title.Checked += new RoutedEventHandler(SynchronizeBoxPackage);
            cb_title.Indeterminate += new RoutedEventHandler(SynchronizeBoxPackage);
            cb_title.Unchecked += new RoutedEventHandler(SynchronizeBoxPackage);
        }

        public void SetExpandUpdateAction(RoutedEventHandler eh)
        {
            ep_detail.Expanded += eh;
            ep_detail.Collapsed += eh;
        }

        /// <summary>
        /// Each caller handler runs on both check and uncheck of the defer box.
        /// </summary>
        public void SetDeferAction(RoutedEventHandler[] eh)
        {
            for(int c=0; c < eh.Length; c++)
            {
                cb_deferInstall.Checked += eh[c];
                cb_deferInstall.Unchecked += eh[c];
            }

            // adjust the cb_title and status
            cb_deferInstall.Checked += new RoutedEventHandler(SynchronizeBox);
            cb_deferInstall.Unchecked += new RoutedEventHandler(SynchronizeBox);
        }

        public void SetDetailsAction(RoutedEventHandler eh)
        {
            hl_viewdetail.Click += eh;
        }

        /// <summary>
        /// Hide handlers are added in array order, and WPF calls them in that order on a click.
        /// </summary>
        public void SetHideAction(RoutedEventHandler[] eh)
        {
            for (int c = 0; c < eh.Length; c++)
            {
                hl_hide.Click += eh[c];
            }
        }

        public void SetLicenseAction(RoutedEventHandler eh)
        {
            hl_viewLicense.Click += eh;
        }

        public void SetUrlAction(RoutedEventHandler eh)
        {
        }

        /// <summary>
        /// Runs for both constructors: it loads the localized captions and ties the defer box to
        /// SynchronizeBox, so the title box and the review type follow it.
        /// </summary>
        private void AdjustComponent()
        {
            logger.Finer("Adjusting UpdatePanel");
            SetNLSTexts();

            // synchronizing the two boxes
            cb_deferInstall.Checked += new RoutedEventHandler(SynchronizeBox);
            cb_deferInstall.Unchecked += new RoutedEventHandler(SynchronizeBox);
        }

        private void SetNLSTexts()
        {
            // GetString errors are swallowed. An exception skips the remaining assignments, so the
            // later captions stay as they were.
            try
            {
                logger.Finer("Loading UpdatePanel NLS Strings");
                cb_deferInstall.Content = ResourceManager.GetString("DEFER_UPDATE_TEXT");
                hl_viewdetail.TextContent = ResourceManager.GetString("VIEW_DETAILS_TEXT");
                hl_viewdetail.ToolTip = ResourceManager.GetString("VIEW_DETAILS_TEXT");
                hl_viewLicense.TextContent = ResourceManager.GetString("VIEW_LICENSE_TEXT");
                hl_viewLicense.ToolTip = ResourceManager.GetString("VIEW_LICENSE_TEXT");
                hl_hide.TextContent = ResourceManager.GetString("HIDE_UPDATE_TEXT");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills the panel from updatedetails. It dereferences Update.Package and Package.Vendor,
        /// so both must be present.
        /// </summary>
        private void UseDetails()
        {
            logger.Finer("Populating UpdatePanel with Update details.");
            cb_title.TextContent = updatedetails.Update.Title;
            cb_title.ToolTip = updatedetails.Update.Title;
            tb_manufacture.Text = ResourceManager.GetString("MANUFACTURER_TEXT", updatedetails.Update.Package.Vendor.VendorValue);
            tb_version.Text = ResourceManager.GetString("VERSION_TEXT", updatedetails.Update.Package.Version);
            // When the package has no DetectVersion, the installed-version line is hidden.
            // Otherwise it shows the installed version, or the no-previous-version text when that
            // version is null or empty.
            if (updatedetails.Update.Package.DetectVersion != null)
            {
                string version = updatedetails.Update.InstalledVersion;
                if (version != null && version.Length > 0)
                {
                    tb_versionInstalled.Text = ResourceManager.GetString("INSTALLED_VERSION_TEXT", version);
                    tb_versionInstalled.ToolTip = tb_versionInstalled.Text;
                }
                else
                {
                    tb_versionInstalled.Text = ResourceManager.GetString("NO_PREVIOUS_VERSION_TEXT", " ");
                    tb_versionInstalled.ToolTip = tb_versionInstalled.Text;
                }
            }
            else
                tb_versionInstalled.Visibility = Visibility.Hidden;
            // Both sizes go through ResourceManager.GetByteSize before being inserted into the
            // localized templates.
            tb_downloadSize.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", ResourceManager.GetByteSize(updatedetails.Update.DownloadSize));
            tb_diskspace.Text = ResourceManager.GetString("SIZE_TEXT", ResourceManager.GetByteSize(updatedetails.Update.DiskSpaceNeeded));

            // according to status, correct some elements
            if (updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST))
            {
                // A PICK_LIST update hides the status line and moves the three link rows up one
                // grid row to close the gap; the defer box stays visible.
                tb_status.Visibility = Visibility.Hidden;
                Grid.SetRow(tb_viewDetail, Grid.GetRow(tb_viewDetail) - 1);
                Grid.SetRow(tb_viewLicense, Grid.GetRow(tb_viewLicense) - 1);
                Grid.SetRow(tb_hide, Grid.GetRow(tb_hide) - 1);
                validupdate = true;
            }
            else
            {
                // Expired, unsupported and candidate updates can't be selected: the title box and
                // the whole panel are disabled.
                if (updatedetails.Update.Status.Equals(UpdateStatus.EXPIRED) ||
                    updatedetails.Update.Status.Equals(UpdateStatus.NOT_SUPPORTED) ||
                    updatedetails.Update.Status.Equals(UpdateStatus.CANDIDATE))
                {
                    validupdate = false;
                    EnableUpdate = false;
                }
                else
                    validupdate = true;

                tb_status.Text = ResourceManager.GetString("STATUS_TEXT", GetStatus(updatedetails.Update.Status));
                // Every update not on the pick list hides the defer box and the hide link, and
                // moves the links and the status line up one row. For example, a DEFERRED update
                // shows its status text but offers no defer box to toggle.
                cb_deferInstall.Visibility = Visibility.Hidden;
                Grid.SetRow(tb_viewDetail, Grid.GetRow(tb_viewDetail) - 1);
                Grid.SetRow(tb_viewLicense, Grid.GetRow(tb_viewLicense) - 1);
                Grid.SetRow(tb_hide, Grid.GetRow(tb_hide) - 1);
                Grid.SetRow(tb_status, Grid.GetRow(tb_status) - 1);
                tb_hide.Visibility = Visibility.Hidden;
            }

            // only if the license is available it will display it
            if (!updatedetails.Update.LicenseAvailable)
                tb_viewLicense.Visibility = Visibility.Hidden;

            // set the panel to be the owner of all the children
            cb_title.MyParent = this;
            hl_viewdetail.MyParent = this;
            hl_viewLicense.MyParent = this;
            hl_hide.MyParent = this;
            cb_deferInstall.MyParent = this;
        }

        /// <summary>
        /// Runs when the defer box changes. Checking defer sets TODEFER and also checks the title
        /// box; that fires SynchronizeBoxPackage, which sees both boxes checked and leaves TODEFER
        /// in place. With defer unchecked, the type follows the title box: REVIEW for checked or
        /// indeterminate, PICKLIST for unchecked.
        /// </summary>
        private void SynchronizeBox(object sender, EventArgs args)
        {
            if (cb_deferInstall.IsChecked == true)
            {
                // modify the enum
                updatedetails.Type = UpdateDetails.ReviewType.TODEFER;

                if(cb_title.IsChecked == false)
                    cb_title.IsChecked = true;
                logger.Info("Selected to defer: " + updatedetails.Update.Title + ", with ID=" + updatedetails.Update.Id);
            }
            else if (this.cb_title.IsChecked == true || cb_title.IsChecked == null)
            {
                // modify the enum
                updatedetails.Type = UpdateDetails.ReviewType.REVIEW;
                logger.Info("Selected to install: " + updatedetails.Update.Title + ", with ID=" + updatedetails.Update.Id);
            }
            else
            {
                // modify the enum
                updatedetails.Type = UpdateDetails.ReviewType.PICKLIST;
            }
        }

        /// <summary>
        /// Runs when the title box changes. Unchecking the title while defer is checked unchecks
        /// defer and returns; that change fires SynchronizeBox, which sees both boxes unchecked and
        /// sets PICKLIST. A checked or indeterminate title with defer unchecked sets REVIEW, while
        /// with defer checked nothing changes, so TODEFER stays. An unchecked title with defer
        /// unchecked falls through to PICKLIST below.
        /// </summary>
        private void SynchronizeBoxPackage(object sender, EventArgs args)
        {
            if (cb_title.IsChecked == false)
            {
                if (cb_deferInstall.IsChecked == true)
                {
                    cb_deferInstall.IsChecked = false;
                    return;
                }
            }
            else if (cb_title.IsChecked == true || cb_title.IsChecked == null)
            {
                if (this.cb_deferInstall.IsChecked == false)
                {
                    // modify the enum
                    updatedetails.Type = UpdateDetails.ReviewType.REVIEW;
                    logger.Info("Selected to install: " + updatedetails.Update.Title + ", with ID=" + updatedetails.Update.Id);
                    return;
                }
            }

            if (cb_title.IsChecked == false)
                // modify the enum
                updatedetails.Type = UpdateDetails.ReviewType.PICKLIST;
        }

        private string GetStatus(UpdateStatus status)
        {
            // Statuses without a case, such as PICK_LIST or CANDIDATE, show their enum name.
            // DECLINED is shown with the HIDDEN_TEXT string.
            string ret = status.ToString();
            switch (status)
            {
                case UpdateStatus.DEFERRED:
                    ret = ResourceManager.GetString("DEFERRED_TEXT");
                    break;
                case UpdateStatus.DECLINED:
                    ret = ResourceManager.GetString("HIDDEN_TEXT");
                    break;
                case UpdateStatus.EXPIRED:
                    ret = ResourceManager.GetString("EXPIRED_TEXT");
                    break;
                case UpdateStatus.NOT_SUPPORTED:
                    ret = ResourceManager.GetString("NOT_SUPPORTED_TEXT");
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Disabling turns off the title box and the SUUpdatePanel element together.
        /// </summary>
        private bool EnableUpdate
        {
            get { return cb_title.IsEnabled; }
            set
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    cb_title.IsEnabled = value;
                    SUUpdatePanel.IsEnabled = value;
                }));
            }
        }


        #region ExpandBehavior
        /// <summary>
        /// The expander handlers are attached on Loaded, and then the height is set once for the
        /// current state. The expanded handler is called with nulls because it ignores its
        /// arguments.
        /// </summary>
        private void SUUpdatePanel_Loaded(object sender, RoutedEventArgs e)
        {
            //set the expansion direction to down;
            ep_detail.ExpandDirection = ExpandDirection.Down;
            ep_detail.Expanded += new RoutedEventHandler(ep_detail_Expanded);
            ep_detail.Collapsed += new RoutedEventHandler(ep_detail_Collapsed);

            //adjust the layout according to the expansion state

            if (!ep_detail.IsExpanded)
            {
                // Collapsed height, the same value ep_detail_Collapsed uses.
                this.Height = 28;
            }
            else
                this.ep_detail_Expanded(null, null);
        }

        private void ep_detail_Collapsed(object sender, RoutedEventArgs e)
        {
            this.Height = 28;

        }
        /// <summary>
        /// The height depends on how many of the status line and defer box are hidden: both hidden
        /// gives 120, one gives 140, neither gives 170. UseDetails hides exactly one of them, so a
        /// panel built from details expands to 140, while one from the parameterless constructor
        /// hides neither and gets 170.
        /// </summary>
        public void ep_detail_Expanded(object sender, RoutedEventArgs e)
        {
            if (tb_status.Visibility == Visibility.Hidden && cb_deferInstall.Visibility == Visibility.Hidden)
            {
                this.Height = 120;
            }
            else if (tb_status.Visibility == Visibility.Hidden || cb_deferInstall.Visibility == Visibility.Hidden)
            {
                this.Height = 140;
            }
            else
            {
                this.Height = 170;
            }
        }
        #endregion

    }
}
