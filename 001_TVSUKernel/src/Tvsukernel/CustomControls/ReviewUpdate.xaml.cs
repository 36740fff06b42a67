/*
 * Builds a review row for one update: it fills title, vendor, version, sizes and status from an
 * UpdateDetails, offers a defer checkbox for pick-list updates and a remove or unhide button, and
 * lists corequisite updates that are declined or deferred. The UpdateDetails constructor runs
 * UseDetails, then AdjustComponent, then creates updateList and calls AddCoreqPanel, which walks
 * the Detector.CoreqUpdates graph through FindAllCoreqUpdates. Owners attach their own handlers
 * through the Set...Action methods, while AdjustDefer keeps UpdateDetails.Type in step with the
 * defer box. UpdateCoreqAfterNew lets another row lock this one when this row's update is a coreq
 * of that row's update.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

using Tvsu.Beans;
using Tvsu.Nls;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

using Telrevex.Util.Log;

namespace Tvsukernel.CustomControls {
    public partial class ReviewUpdate : UserControl {
        /// <summary>
        /// Source of every displayed value; set by the UpdateDetails constructor, and AdjustDefer
        /// later rewrites its Type.
        /// </summary>
        UpdateDetails updatedetails;
        /// <summary>
        /// Set by AddCoreqPanel once a visible coreq row is added; AdjustComponent reads it earlier
        /// in the constructor, while it is still false, so tb_coreq starts hidden and
        /// AddCoreqUpdate reveals it later.
        /// </summary>
        bool isExistCoreqUpdate = false;
        TvsuLogger logger = TvsuLogger.Instance;
        ArrayList updateList; //the update and its coreq updates

        #region set

        public UpdateDetails UpdateDetails {
            get { return this.updatedetails; }
        }

        public Update[] UpdateList {
            // Copies into a new Update[] on each call; the first entry is the row's own update,
            // followed by the coreqs AddCoreqPanel kept.
            get { return (Update[]) updateList.ToArray(typeof (Update)); }
        }

        public DeferStatus UpdateDeferStatus {
            // A disabled box reports CANNOTDEFFER whatever its check state; otherwise the check
            // state decides between UNCHECKED and CHECKED.
            get {
                if (!cb_deferInstall.IsEnabled) {
                    return DeferStatus.CANNOTDEFFER;
                } else if (!cb_deferInstall.IsChecked.Value) {
                    return DeferStatus.UNCHECKED;
                } else {
                    return DeferStatus.CHECKED;
                }
            }
            set {
                // Changing IsChecked here raises Checked or Unchecked, so AdjustDefer rewrites
                // updatedetails.Type and any SetDeferAction handlers run too; CANNOTDEFFER on a
                // checked box therefore moves the update back to REVIEW.
                Dispatcher.Invoke(new Action(() => {
                    switch (value) {
                        case DeferStatus.CHECKED:
                            this.cb_deferInstall.IsEnabled = true;
                            this.cb_deferInstall.IsChecked = true;
                            break;
                        case DeferStatus.UNCHECKED:
                            this.cb_deferInstall.IsEnabled = true;
                            this.cb_deferInstall.IsChecked = false;
                            break;
                        case DeferStatus.CANNOTDEFFER:
                            this.cb_deferInstall.IsEnabled = false;
                            this.cb_deferInstall.IsChecked = false;
                            break;
                    }
                }));
            }
        }

        public bool CanBeOperated {
            get { return this.btn_removeOrUnhide.IsEnabled; }
            set {
                // Disabling the button blocks the remove or unhide action for this row.
                Dispatcher.Invoke(new Action(() => {
                    btn_removeOrUnhide.IsEnabled = value;
                }));
            }
        }

        #endregion set

        #region construction

        public ReviewUpdate() {
            InitializeComponent();
            AdjustComponent();
        }

        public ReviewUpdate(UpdateDetails ud) {
            InitializeComponent();
            // updatedetails must be set before UseDetails and AdjustComponent, which both read it.
            updatedetails = ud;
            UseDetails();
            AdjustComponent();
            // updateList has to exist before AddCoreqPanel, which appends the kept coreqs after
            // the row's own update.
            updateList = new ArrayList();
            updateList.Add(updatedetails.Update);

            // Only REVIEW and TODEFER rows look for coreqs; rows of other types, such as HIDDEN,
            // list just their own update.
            if (updatedetails.Type.Equals(UpdateDetails.ReviewType.REVIEW)
                || updatedetails.Type.Equals(UpdateDetails.ReviewType.TODEFER)) {
                AddCoreqPanel(ud.Update);
            }
        }

        #endregion construction

        #region public routine

        /// <summary>
        /// The handler is added to both events, so it runs on every toggle; AdjustDefer was
        /// subscribed during construction, so Type is already updated when it runs.
        /// </summary>
        public void SetDeferAction(RoutedEventHandler eh) {
            this.cb_deferInstall.Checked += eh;
            this.cb_deferInstall.Unchecked += eh;
        }

        public void SetDetailsAction(RoutedEventHandler eh) {
            this.hl_viewDetail.Click += eh;
        }

        public void SetDeclineAction(RoutedEventHandler eh) {
        }

        public void SetLicenseAction(RoutedEventHandler eh) {
            this.hl_viewLicense.Click += eh;
        }

        public void SetReviewAction(RoutedEventHandler eh) {
            this.btn_removeOrUnhide.Click += eh;
        }

        /// <summary>
        /// Called with another row's details. When this row's update is among all coreqs of
        /// upd.Update, this row loses its remove button, and it can no longer be deferred unless
        /// upd is TODEFER. The ReferenceEquals check on the details keeps a row from locking itself
        /// when its own update turns up in its coreq walk through a cycle.
        /// </summary>
        public void UpdateCoreqAfterNew(UpdateDetails upd) {
            Update[] coreqUpds = FindAllCoreqUpdates(upd.Update, new ArrayList());
            if (coreqUpds != null) {
                foreach (Update up in coreqUpds) {
                    if (!object.ReferenceEquals(this.updatedetails, upd) && object.ReferenceEquals(this.updatedetails.Update, up)) {
                        // Set directly rather than through CanBeOperated, so the caller must
                        // already be on the UI thread.
                        this.btn_removeOrUnhide.IsEnabled = false;
                        if (upd.Type != UpdateDetails.ReviewType.TODEFER) {
                            UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// eh needs at least four entries: 0 goes to the details link, 1 to the license link, 3 to
        /// the button, and index 2 is not read.
        /// </summary>
        public void SetUpdateActions(RoutedEventHandler[] eh) {
            this.hl_viewDetail.Click += eh[0];
            this.hl_viewLicense.Click += eh[1];
            this.btn_removeOrUnhide.Click += eh[3];
        }

        #endregion public routine

        #region private routine

        /// <summary>
        /// Checked gives TODEFER and unchecked gives REVIEW, whatever Type was before the toggle.
        /// </summary>
        private void AdjustDefer(Object sender, EventArgs args) {
            if (this.cb_deferInstall.IsChecked == true) {
                updatedetails.Type = UpdateDetails.ReviewType.TODEFER;
            }
            else {
                updatedetails.Type = UpdateDetails.ReviewType.REVIEW;
            }
        }
        /// <summary>
        /// In the UpdateDetails constructor this runs after UseDetails, so the IsChecked set there
        /// for TODEFER rows fires before AdjustDefer is subscribed and leaves Type untouched.
        /// </summary>
        private void AdjustComponent() {
            logger.Finer("Adjusting UpdatePanel");
            SetNLSTexts();

            if (this.isExistCoreqUpdate) {
                tb_coreq.Visibility = Visibility.Visible;
            }
            else {
                this.tb_coreq.Visibility = Visibility.Hidden;
            }

            this.cb_deferInstall.Checked += new RoutedEventHandler(AdjustDefer);
            this.cb_deferInstall.Unchecked += new RoutedEventHandler(AdjustDefer);
            this.btn_removeOrUnhide.Width = SetButtonSize();
        }

        /// <summary>
        /// The width depends on the active language code, compared in lower case: "FI" or "it"
        /// gives 150, "nl" gives 120, and any other code, such as "en", gives 90.
        /// </summary>
        private double SetButtonSize(){
            if (NlsResources.Instance.ActiveLanguage.ToLower() == "fi" ||
                NlsResources.Instance.ActiveLanguage.ToLower() == "it"){
                return 150;
            }
            else if (NlsResources.Instance.ActiveLanguage.ToLower() == "nl")
            {
                return 120;
            }
            else
            {
                    return 90; 
            }
        }

        private void SetNLSTexts() {
            // Any exception ends the method silently, and the texts after the failing step are not
            // set here.
            try {
                logger.Finer("Loading ReviewUpdate NLS Strings");
                
                this.cb_deferInstall.Content =
                    Logic.ResourceManager.GetString("DEFER_UPDATE_TEXT");

                this.hl_viewDetail.TextContent =
                    Logic.ResourceManager.GetString("VIEW_DETAILS_TEXT");
                this.hl_viewLicense.TextContent =
                    Logic.ResourceManager.GetString("VIEW_LICENSE_TEXT");

                // The text and the tooltip both format COREQ_PANEL_TEXT with the row's own update
                // title.
                this.tb_coreq.Text = Logic.ResourceManager.GetString(
                    "COREQ_PANEL_TEXT", new string[1] { this.updatedetails.Update.Title});
                this.tb_coreq.ToolTip = Logic.ResourceManager.GetString(
					"COREQ_PANEL_TEXT", new string[1] { this.updatedetails.Update.Title});

                // The button reads UNHIDE only for HIDDEN rows; REVIEW, TODEFER and any other type
                // read REMOVE.
                switch (updatedetails.Type) {
                    case UpdateDetails.ReviewType.REVIEW:
                    case UpdateDetails.ReviewType.TODEFER:
                        this.btn_removeOrUnhide.Content =
                            Logic.ResourceManager.GetString("REMOVE_TEXT");
                        break;
                    case UpdateDetails.ReviewType.HIDDEN:
                        this.btn_removeOrUnhide.Content =
                            Logic.ResourceManager.GetString("UNHIDE_TEXT");
                        break;
                    default:
                        this.btn_removeOrUnhide.Content =
                            Logic.ResourceManager.GetString("REMOVE_TEXT");
                        break;
                }
            } catch {
            }
        }

        private void UseDetails() {
            logger.Finer("Populating ReviewUpdates with Update details.");
            // The optional pieces are hidden first and shown again below only when the status or
            // type calls for them.
            this.tb_viewDetail.Visibility = Visibility.Hidden;
            this.tb_license.Visibility = Visibility.Hidden;
            cb_deferInstall.Visibility = Visibility.Hidden;
            this.tb_title.Text = updatedetails.Update.Title;
            this.tb_title.ToolTip = updatedetails.Update.Title;
            this.tb_manufacture.Text = Logic.ResourceManager.GetString("MANUFACTURER_TEXT", 
                new string[1] { updatedetails.Update.Package.Vendor.VendorValue });
            this.tb_version.Text = Logic.ResourceManager.GetString("VERSION_TEXT",
                 new string[1] { updatedetails.Update.Package.Version });
            this.tb_downloadSize.Text = Logic.ResourceManager.GetString("DOWNLOAD_SIZE_TEXT",
                new string[1] { Logic.ResourceManager.GetByteSize(updatedetails.Update.DownloadSize) });
            this.tb_diskspace.Text = Logic.ResourceManager.GetString(
                "SIZE_TEXT", new string[1] {Logic.ResourceManager.GetByteSize(updatedetails.Update.DiskSpaceNeeded)} );

            //status.
            if (updatedetails.Update.Status.Equals(UpdateStatus.PICK_LIST)) {
                tb_status.Visibility = Visibility.Hidden;
                cb_deferInstall.Visibility = Visibility.Visible;
                if (updatedetails.Type.Equals(UpdateDetails.ReviewType.TODEFER)) {
                    this.cb_deferInstall.IsChecked = true;
                }
            }
            else {
                tb_status.Text = Logic.ResourceManager.GetString("STATUS_TEXT", 
                    new string[1] { GetStatus(updatedetails.Update.Status) });
            }

            //view details
            if (updatedetails.Type.Equals(UpdateDetails.ReviewType.HIDDEN)) {
                tb_viewDetail.Visibility = Visibility.Visible;
                if (updatedetails.Update.LicenseAvailable) {
                    tb_license.Visibility = Visibility.Visible;
                }
            }

            // Child controls get this row as MyParent so shared handlers can reach the row from
            // the event sender.
            btn_removeOrUnhide.MyParent = this;
            hl_viewDetail.MyParent = this;
            hl_viewLicense.MyParent = this;
            cb_deferInstall.MyParent = this;
        }

        /// <summary>
        /// DEFERRED and DECLINED map to localized texts, with DECLINED shown as HIDDEN_TEXT; every
        /// other status falls back to its enum name from ToString.
        /// </summary>
        private string GetStatus(UpdateStatus status) {
            string st = status.ToString();
            switch (status) {
                case UpdateStatus.DEFERRED:
                    st = Logic.ResourceManager.GetString("DEFERRED_TEXT");
                    break;
                case UpdateStatus.DECLINED:
                    st = Logic.ResourceManager.GetString("HIDDEN_TEXT");
                    break;
            }
            return st;
        }

        /// <summary>
        /// Each added row grows the stack by 50, so three coreqs add 150 to its height; tb_coreq is
        /// revealed with the first row only if sp_coreq was still Hidden.
        /// </summary>
        private void AddCoreqUpdate(CoreqUpdate cu) {
            if (this.sp_coreq.Visibility == Visibility.Hidden) {
                this.sp_coreq.Visibility = Visibility.Visible;
                this.tb_coreq.Visibility = Visibility.Visible;
            }
            sp_coreq.Children.Add(cu);
            sp_coreq.Height += 50;
        }


        /// <summary>
        /// Depth-first walk of the coreq graph. The same walked list is shared by every recursive
        /// call, so each update is expanded once and cycles end, and the results are merged without
        /// duplicates through Contains. The start update can land in the result through a cycle: if
        /// A lists B and B lists A, walking A returns B, then A.
        /// </summary>
        private Update[] FindAllCoreqUpdates(Update up, ArrayList walked) {
            ArrayList coreqUpdates = new ArrayList();
            walked.Add(up);
            if (up.Detector != null && up.Detector.CoreqUpdates != null) {
                    foreach (Update upd in up.Detector.CoreqUpdates) {
                        if (upd != null) {
                            if (!coreqUpdates.Contains(upd)) {
                                coreqUpdates.Add(upd);
                            }
                            // An update already walked is not expanded again, though the step
                            // above still lists it once.
                            if (upd.Detector != null && upd.Detector.CoreqUpdates != null && !walked.Contains(upd)) {
                                Update[] coreqList = FindAllCoreqUpdates(upd, walked);
                                if (coreqList != null) {
                                    foreach (Update coreq in coreqList) {
                                        if (!coreqUpdates.Contains(coreq)) {
                                            coreqUpdates.Add(coreq);
                                        }
                                    }
                                }
                            }
                        }
                    }
            }
            return (Update[])coreqUpdates.ToArray(typeof(Update));
        }

        /// <summary>
        /// Only declined or deferred coreqs are kept, and any already among the ReviewUpdates
        /// screen's selected details is skipped. A coreq whose package is hidden gets no visible
        /// row but still goes into updateList, so UpdateList includes it.
        /// </summary>
        private void AddCoreqPanel(Update up) {
            Update[] upds = FindAllCoreqUpdates(up, new ArrayList()); 
            foreach (Update upc in upds) {
                if (upc.Status==UpdateStatus.DECLINED || upc.Status==UpdateStatus.DEFERRED) {
                    UpdateDetails[] ls = FlowScreens.ReviewUpdates.SelectedAllUpdateDetails;
                    if (ls != null) {
                        bool exist = false;
                        //searching for an exist coreq.
                        foreach (UpdateDetails tud in ls) {
                            if (upc.Equals(tud.Update)) {
                                exist = true;
                                break;
                            }
                        }
                        if (exist) {
                            continue;
                        }
                    }
                    if (!upc.Package.Hide) {
                    CoreqUpdate c = new CoreqUpdate(upc);
                    this.AddCoreqUpdate(c);
                    this.isExistCoreqUpdate = true;
                    }
                    updateList.Add(upc);
                    
                }
            }
        }
        #endregion private routine

        #region UpdatePanel Delegate

        /// <summary>
        /// Shrinks the row to 115 when no coreq text is shown; otherwise the height is left as it
        /// is.
        /// </summary>
        private void UserControl_Loaded(Object sender, RoutedEventArgs e) {
            if (this.tb_coreq.Visibility == Visibility.Hidden) {
                this.Height = 115;
            }
        }

        #endregion UpdatePanel Delegate

    }
}
