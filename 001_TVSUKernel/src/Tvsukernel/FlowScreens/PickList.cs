/*
 * Shows the updates passed in as selectable panels on three tabs, chosen by package severity. It
 * keeps the Next button, the selected count and the total size in step with the check boxes. It
 * also enforces co-requisite links between updates: through an update's coreq list it reaches its
 * "parent" panels, and through its child list it reaches its "child" panels. Checking a child
 * forces its parents to Indeterminate, a parent cannot be unchecked while a child is still
 * selected, and defer choices spread from child to parent. Each constructor wires the tab handlers
 * before SetUpdates adds panels, then queues a background check that the local update service is
 * running. During an uncheck-all on one tab, CanUncheckUpdate collects blocked titles in two
 * shared lists, and OnCheckAllUpdates reports and clears them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Text.RegularExpressions;

using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.Nls;

using Tvsukernel.CustomControls;
using Tvsukernel.Dialogs;
using Tvsukernel.Logic;

using Telrevex.XmlPackageProcessor;
using Tvsu.Gur;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for PickList.xaml
    /// </summary>
    public partial class PickList : UserControl, FocusScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Set only by the constructor that takes Update objects; it stays null when the control is
        /// built from UpdateDetails.
        /// </summary>
        private Update[] updatearray = null;
        /// <summary>
        /// Set only by the constructor that takes UpdateDetails; SetUpdates(true) reads it.
        /// </summary>
        private UpdateDetails[] updatedetails = null;
        /// <summary>
        /// In NORMAL mode SetUpdates leaves out updates that are already installed and not
        /// specified, and review-time defer propagation is suppressed.
        /// </summary>
        private PickList.PickListMode mode = PickListMode.NORMAL;
        /// <summary>
        /// Comes from eh[2] in SetActions, and HideCheck invokes it once all three tabs are empty,
        /// so SetActions must run before a tab can become empty.
        /// </summary>
        private RoutedEventHandler emptypicklist;

        private ArrayList _updatePanels;
        /// <summary>
        /// Each read builds a new list of the critical, then recommended, then optional panels, so
        /// it always reflects what the tabs hold at that moment.
        /// </summary>
        private ArrayList AllUpdatePanels
        {
            get
            {
                _updatePanels = new ArrayList();
                _updatePanels.AddRange(tab_Critical.UpdatesList);
                _updatePanels.AddRange(tab_Recommended.UpdatesList);
                _updatePanels.AddRange(tab_Optional.UpdatesList);
                return _updatePanels;
            }
        }

        public UpdateDetails[] CriticalDetails
        {
            get { return tab_Critical.UpdateDetails; }
        }

        public UpdateDetails[] RecommendedDetails
        {
            get { return tab_Recommended.UpdateDetails; }
        }

        public UpdateDetails[] OptionalDetails
        {
            get { return tab_Optional.UpdateDetails; }
        }

        /// <summary>
        /// Sum of the three tabs' figures; this and DownloadSize are computed on every read, not
        /// cached.
        /// </summary>
        public long DiskSpaceNeeded
        {
            get
            {
                return tab_Critical.DiskSpaceNeeded +
                    tab_Recommended.DiskSpaceNeeded +
                    tab_Optional.DiskSpaceNeeded;
            }
        }

        public long DownloadSize
        {
            get
            {
                return tab_Critical.DownloadSize +
                    tab_Recommended.DownloadSize +
                    tab_Optional.DownloadSize;
            }
        }

        public PickList.PickListMode Mode
        {
            get { return mode; }
        }
        
        /// <summary>
        /// Taken from eh[4] by the Update[] constructor, so that constructor needs at least five
        /// handlers.
        /// </summary>
        private RoutedEventHandler showurl;
        /// <summary>
        /// Titles, with version, of updates that CanUncheckUpdate refused during an uncheck-all;
        /// OnCheckAllUpdates shows them and then empties the list.
        /// </summary>
        private ArrayList CannotUncheckUpdates = new ArrayList();
        /// <summary>
        /// Titles of the checked children in other tabs that blocked those refusals; a non-empty
        /// list is what makes OnCheckAllUpdates show its warning.
        /// </summary>
        private ArrayList CannotUncheckUpdatesChilds = new ArrayList();
        /// <summary>
        /// True only while the UpdateDetails constructor fills the tabs, so
        /// UpdateCoreqUpdateDeferStatus skips propagation for panels added during that fill in
        /// NORMAL mode.
        /// </summary>
        private bool IsReviewUpdates = false;
        /// <summary>
        /// The four tables are rebuilt by each FillTable call and keyed by the upper-cased
        /// description Id.
        /// </summary>
        private Hashtable urlTb;
        private Hashtable imgTb;
        private Hashtable smTb;
        private Hashtable ttTb;

        /// <summary>
        /// InitializeComponent must run first, because AdjustComponent and SetUpdates use the tab
        /// controls it creates.
        /// </summary>
        public PickList(Update[] ud, RoutedEventHandler[] eh, PickList.PickListMode m)
        {
            updatearray = ud;
            mode = m;
            InitializeComponent();
            AdjustComponent();
            // Copies the caller's handlers and appends RemoveCoreqs, so each tab receives one more
            // handler than was passed in.
            ArrayList handlers = new ArrayList(eh);
            handlers.Add(new RoutedEventHandler(RemoveCoreqs));
            showurl = eh[4];
            SetUpdateActions((RoutedEventHandler[])handlers.ToArray(typeof(RoutedEventHandler)));
            if (updatearray != null)
            {
                // In NORMAL mode hidden packages are marked installed on the caller's own Update
                // objects; SetUpdates skips them because they are hidden.
                foreach (Update update in updatearray)
                {
                    if (mode == PickListMode.NORMAL && update.Package.Hide)
                    {
                        update.Status = UpdateStatus.INSTALL_SUCCESSFUL;
                    }
                }
            }
            SetUpdates(false);

            // Queued after the panels are built, so the service check never delays the screen.
            CheckServiceStatus();
        }

        public PickList(UpdateDetails[] ud, RoutedEventHandler[] eh, PickList.PickListMode m)
        {
            this.updatedetails = ud;
            this.mode = m;
            InitializeComponent();
            AdjustComponent();
            ArrayList handlers = new ArrayList(eh);
            handlers.Add(new RoutedEventHandler(RemoveCoreqs));
            SetUpdateActions((RoutedEventHandler[])handlers.ToArray(typeof(RoutedEventHandler)));
            // The flag is set only around SetUpdates, so later user clicks propagate defer status
            // normally.
            IsReviewUpdates = true;
            SetUpdates(true);
            IsReviewUpdates = false;

            CheckServiceStatus();
        }

        /// <summary>
        /// Selects the first tab that has valid updates, in critical, recommended, optional order;
        /// critical focuses btn_2 and the others focus btn_3. If no tab has any, the selection and
        /// focus are left as they are.
        /// </summary>
        public void SetFocusScreen()
        {
            if (tab_Critical.ValidUpdatesCount > 0)
            {
                tabControl1.SelectedIndex = 0;
                MainFrame.Instance.btn_2.Focus();
            }
            else if (tab_Recommended.ValidUpdatesCount > 0)
            {
                tabControl1.SelectedIndex = 1;
                MainFrame.Instance.btn_3.Focus();
            }
            else if (tab_Optional.ValidUpdatesCount > 0)
            {
                tabControl1.SelectedIndex = 2;
                MainFrame.Instance.btn_3.Focus();
            }
        }

        /// <summary>
        /// Replaces the existing handlers on btn_2 and btn_3. eh needs at least three entries: [0]
        /// for Next, [1] for Cancel and [2] for the empty-list callback.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[0]);

            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[1]);

            this.emptypicklist = eh[2];

            MainFrame.Instance.btn_2.Content = ResourceManager.GetString("NEXT_TEXT", new string[] { "0" });
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", new string[] { "0" });
        }

        /// <summary>
        /// Next starts disabled and is enabled only by DiskCheck or SetUpdates once a checked
        /// update exists. The five per-tab handlers are registered here, before any update is
        /// added, so the tabs can report changes from the first panel on.
        /// </summary>
        private void AdjustComponent()
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.IsEnabled = true;

            SetNLSTexts();

            MainFrame.Instance.btn_2.IsEnabled = false;

            tab_Critical.SetDiskHandler(DiskCheck);
            tab_Recommended.SetDiskHandler(DiskCheck);
            tab_Optional.SetDiskHandler(DiskCheck);

            tab_Critical.SetHideCheckHandler(HideCheck);
            tab_Recommended.SetHideCheckHandler(HideCheck);
            tab_Optional.SetHideCheckHandler(HideCheck);

            tab_Critical.SetCoreqCheckHandler(CoreqUpdatesCheck);
            tab_Recommended.SetCoreqCheckHandler(CoreqUpdatesCheck);
            tab_Optional.SetCoreqCheckHandler(CoreqUpdatesCheck);

            tab_Critical.SetCheckAllHandler(OnCheckAllUpdates);
            tab_Recommended.SetCheckAllHandler(OnCheckAllUpdates);
            tab_Optional.SetCheckAllHandler(OnCheckAllUpdates);

            tab_Critical.SetDeferHandler(OnDeferUpdate);
            tab_Recommended.SetDeferHandler(OnDeferUpdate);
            tab_Optional.SetDeferHandler(OnDeferUpdate);
        }

        /// <summary>
        /// Both mode branches set the same heading. Any exception in the try block is swallowed, so
        /// a failing resource lookup leaves that text and every text after it unset.
        /// </summary>
        private void SetNLSTexts()
        {
            try
            {
                if (mode.Equals(PickList.PickListMode.NORMAL))
                {
                    this.tb_title.Text = ResourceManager.GetString("PICK_LIST_HEADING_TEXT");
                }
                else
                {
                    this.tb_title.Text = ResourceManager.GetString("PICK_LIST_HEADING_TEXT");
                }
                String extrasText = ResourceManager.GetString("EXTRAS_TEXT");
                String extrasAd = ResourceManager.GetString("EXTRAS_AD");
                if (extrasText.Length > 0)
                {
                }

                // The tabs receive resource keys, not translated text; HideCheck and SetUpdates
                // later copy each tab's TabName into the visible header.
                this.tab_Critical.TabName = "CRITICAL_TAB_TEXT";
                this.tab_Recommended.TabName = "RECOMMENDED_TAB_TEXT";
                this.tab_Optional.TabName = "OPTIONAL_TAB_TEXT";
                // Starts the summary at zero updates and the byte size of 0, before any panel is
                // checked.
                tb_selectedupdate.Text = ResourceManager.GetString(
                    "SELECTED_UPDATES_TEXT",new string[]{"0",ResourceManager.GetByteSize(0)});
            }
            catch { };
        }

        /// <summary>
        /// Adds the checked counts and sizes of all three tabs. For example, two critical updates
        /// of 10 MB together plus one optional of 5 MB give "3" and the byte-size text for 15 MB.
        /// </summary>
        private void DiskCheck(object sender, EventArgs args)
        {
            int count = 0;
            long size = 0;

            count += this.tab_Critical.UpdatesCheckedCount;
            count += this.tab_Recommended.UpdatesCheckedCount;
            count += this.tab_Optional.UpdatesCheckedCount;

            size += this.tab_Critical.UpdatesSize;
            size += this.tab_Recommended.UpdatesSize;
            size += this.tab_Optional.UpdatesSize;

            tb_selectedupdate.Text = ResourceManager.GetString(
                "SELECTED_UPDATES_TEXT",
                new string[] { count+"", ResourceManager.GetByteSize(size) });
            
            // Can not click next if there is no update checked
            if (count == 0)
                MainFrame.Instance.btn_2.IsEnabled = false;
            else
                MainFrame.Instance.btn_2.IsEnabled = true;
        }

        /// <summary>
        /// Headers are refreshed after each hide, because the tab names are read again from the
        /// tabs.
        /// </summary>
        private void HideCheck(object sender, EventArgs args)
        {
            this.tabCriticalHeader.Header = this.tab_Critical.TabName;
            tabRecommendedHeader.Header = tab_Recommended.TabName;
            tabOptionalHeader.Header = tab_Optional.TabName;

            // The total counts only the update details each tab still holds; when it reaches zero,
            // the caller's empty-list handler runs synchronously on the UI dispatcher.
            if (this.tab_Critical.UpdateDetails.Length +
                this.tab_Recommended.UpdateDetails.Length +
                this.tab_Optional.UpdateDetails.Length == 0)
            {
                this.Dispatcher.Invoke(emptypicklist, new object[] { this, new RoutedEventArgs() });
            }
        }

        /// <summary>
        /// True when every child panel is unchecked or has its defer box checked, and true when
        /// there are no child panels. A null entry gives false. For example, A unchecked plus B
        /// checked and deferred gives true; B checked but not deferred gives false.
        /// </summary>
        private bool GetChildAllDefer(Update up)
        {
            bool result = true;
            UpdatePanel[] childPanels = FindChildPanel(up);
            if (childPanels != null)
            {
                for (int i = 0; i < childPanels.Length && result; i++)
                {
                    UpdatePanel upp = childPanels[i];
                    if (!(upp != null && (upp.Checked == false || upp.UpdateDeferStatus == DeferStatus.CHECKED)))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Moves defer status from upp to each parent panel reached through its coreqs. A checked
        /// or indeterminate upp that is deferred defers the parent only if all of the parent's
        /// children allow it (GetChildAllDefer); undeferred, it makes the parent CANNOTDEFFER.
        /// </summary>
        private void UpdateCoreqUpdateDeferStatus(UpdatePanel upp, bool isDeferCtrl)
        {
            if (IsReviewUpdates && mode == PickListMode.NORMAL)
            {
                return;
            }
            // Coreq is Automatic selected, Change the coreq update defer status
            if (upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null)
            {
                foreach (UpdatePanel parentPanel in FindParentPanel(upp.Update))
                {
                    if (parentPanel != null)
                    {
                        // A null Checked value (indeterminate) counts as selected here, as it does
                        // in the other coreq checks.
                        if (upp.Checked == true || !upp.Checked.HasValue)
                        {
                            switch (upp.UpdateDeferStatus)
                            {
                                case DeferStatus.CHECKED:
                                    if (GetChildAllDefer(parentPanel.UpdateDetails.Update))
                                    {
                                        parentPanel.UpdateDeferStatus = DeferStatus.CHECKED;
                                    }
                                    break;
                                case DeferStatus.UNCHECKED:
                                case DeferStatus.CANNOTDEFFER:
                                    parentPanel.UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                                    break;
                            }
                        }
                        else
                        {
                            UpdatePanel[] childPanelArray = FindChildPanel(parentPanel.UpdateDetails.Update);
                            // Update is not the Defer control
                            if (!isDeferCtrl)
                            {
                                if (childPanelArray != null)
                                {
                                    DeferStatus parentStatus = DeferStatus.UNCHECKED;
                                    for (int i = 0; i < childPanelArray.Length; i++)
                                    {
                                        UpdatePanel ccPanel = childPanelArray[i];
                                        if ((ccPanel.Checked == true || !ccPanel.Checked.HasValue) &&
                                            (ccPanel.UpdateDeferStatus == DeferStatus.UNCHECKED ||
                                            ccPanel.UpdateDeferStatus == DeferStatus.CANNOTDEFFER))
                                        {
                                            parentStatus = DeferStatus.CANNOTDEFFER;
                                            break;
                                        }
                                    }
                                    parentPanel.UpdateDeferStatus = parentStatus;
                                }
                            }
                            else  // Update if the update is Defer control
                            {
                                // When the change came from a defer box, the parent is deferred if
                                // an unchecked child is marked deferred; otherwise its status is
                                // left unchanged.
                                bool isCheckedDefer = false;
                                if (childPanelArray != null)
                                {
                                    for (int i = 0; i < childPanelArray.Length; i++)
                                    {
                                        UpdatePanel ccPanel = childPanelArray[i];
                                        if (ccPanel.Checked == false && ccPanel.UpdateDeferStatus == DeferStatus.CHECKED)
                                        {
                                            isCheckedDefer = true;
                                            break;
                                        }
                                    }
                                }

                                // An unchecked coreq is Defer, Parrent status set to Defer
                                if (isCheckedDefer)
                                {
                                    parentPanel.UpdateDeferStatus = DeferStatus.CHECKED;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sender must be an SUCheckbox whose MyParent is the UpdatePanel; any other sender
        /// throws InvalidCastException.
        /// </summary>
        private void OnDeferUpdate(object sender, EventArgs args)
        {
            UpdatePanel upp = (UpdatePanel)((SUCheckbox)sender).MyParent;
            UpdateCoreqUpdateDeferStatus(upp, true);
        }

        /// <summary>
        /// Runs after a tab's check-all and reports the blocks that CanUncheckUpdate collected
        /// during it.
        /// </summary>
        private void OnCheckAllUpdates(object sender, EventArgs args)
        {
            try
            {
                if (CannotUncheckUpdatesChilds.Count > 0)
                {
                    string messageUpdateTitle = null;
                    string messageUninstalledCoreqTitle = null;
                    for (int i = 0; i < CannotUncheckUpdates.Count; i++)
                    {
                        // The strings start as null, and C# concatenation treats null as empty, so
                        // each title ends up on its own line.
                        messageUpdateTitle += "\n" + ((string)CannotUncheckUpdates[i]);
                    }
                    for (int i = 0; i < CannotUncheckUpdatesChilds.Count; i++)
                    {
                        messageUninstalledCoreqTitle += "\n" + (string)CannotUncheckUpdatesChilds[i];
                    }
                    Messages.ShowStaticMessage(NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] + "\n" + messageUpdateTitle + "\n\n" + NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"] + "\n" + messageUninstalledCoreqTitle, "Patch Center", Messages.MessageType.WARNING, false);
                }
            }
            finally
            {
                // Clearing in finally means the next check-all starts with empty lists, even if
                // showing the message throws.
                CannotUncheckUpdates.Clear();
                CannotUncheckUpdatesChilds.Clear();
            }
        }

        /// <summary>
        /// Returns the displayed panels of up's coreqs. A coreq without a panel is passed through
        /// by recursing into its own coreqs; for example, if A has coreq B, B is not displayed and
        /// B has coreq C, the result for A is C's panel. A panel reached by two paths appears
        /// twice. up.Detector is dereferenced, so it must not be null.
        /// </summary>
        private UpdatePanel[] FindParentPanel(Update up)
        {
            ArrayList list = new ArrayList();
            if (up.Detector.CoreqUpdates != null)
            {
                for (int i = 0; i < up.Detector.CoreqUpdates.Length; i++)
                {
                    UpdatePanel upd = FindUpdatePanel(up.Detector.CoreqUpdates[i]);
                    if (upd != null)
                    {
                        list.Add(upd);
                    }
                    else
                    {
                        UpdatePanel[] upds = FindParentPanel(up.Detector.CoreqUpdates[i]);
                        if (upds.Length > 0)
                        {
                            list.AddRange(upds);
                        }
                    }
                }
            }
            return list.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
        }

        /// <summary>
        /// Works like FindParentPanel but follows ChildUpdates, so undisplayed children are
        /// replaced by their own displayed children. The result is never null, only possibly empty.
        /// </summary>
        private UpdatePanel[] FindChildPanel(Update up)
        {
            ArrayList list = new ArrayList();
            if (up.Detector.ChildUpdates != null)
            {
                for (int i = 0; i < up.Detector.ChildUpdates.Length; i++)
                {
                    UpdatePanel upd = FindUpdatePanel(up.Detector.ChildUpdates[i]);
                    if (upd != null)
                    {
                        list.Add(upd);
                    }
                    else
                    {
                        UpdatePanel[] upds = FindChildPanel(up.Detector.ChildUpdates[i]);
                        if (upds.Length > 0)
                        {
                            list.AddRange(upds);
                        }
                    }
                }
            }
            return list.ToArray(typeof(UpdatePanel)) as UpdatePanel[];
        }

        /// <summary>
        /// Handles a panel's check box change. A selected update with coreqs forces every displayed
        /// parent to Indeterminate, and unless this update is deferred, the parents can no longer
        /// be deferred. An unchecked update releases its parents only after CanUncheckUpdate allows
        /// it. Any exception here is swallowed.
        /// </summary>
        private void CoreqUpdatesCheck(object sender, EventArgs args)
        {
            try
            {
                UpdatePanel up = (UpdatePanel)((SUCheckbox)sender).MyParent;
                if ((up.Checked == true) || (!up.Checked.HasValue)) // !HasValue supports the recursive coreq unchecks
                {
                    if (up.Update.Detector != null && up.Update.Detector.CoreqUpdates != null && up.Update.Detector.CoreqUpdates.Length > 0)
                    {
                        UpdatePanel[] parents = FindParentPanel(up.Update);
                        for (int i = 0; i < parents.Length; i++)
                        {
                            parents[i].UpdateCheckState = CheckState.Indeterminate;
                            if (up.UpdateDeferStatus != DeferStatus.CHECKED)
                            {
                                parents[i].UpdateDeferStatus = DeferStatus.CANNOTDEFFER;
                            }
                        }
                    }
                }
                else if (CanUncheckUpdate(up))
                {
                    UncheckCoreqUpdates(up);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns false when a selected child still needs this update. upp.MyParent is cast to
        /// Tab, so it must be a Tab or null; an update without a Detector is always uncheckable.
        /// </summary>
        private bool CanUncheckUpdate(UpdatePanel upp)
        {
            Tab tab = upp.MyParent != null ? (Tab)upp.MyParent : null;
            bool uncheckable = true;
            if (upp.Update.Detector != null)
            {
                ArrayList notCheckedChildTitles = new ArrayList();
                foreach (UpdatePanel childPanel in FindChildPanel(upp.Update))
                {
                    // During uncheck-all, only children in another tab block, because children in
                    // the same tab are being unchecked in the same pass.
                    if (tab != null && tab.isUncheckAll)
                    {
                        if (childPanel != null && childPanel.MyParent != tab)
                        {
                            if (childPanel.Checked == true || !childPanel.Checked.HasValue)
                            {
                                uncheckable = false;
                                CannotUncheckUpdatesChilds.Add(childPanel.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", new string[] { childPanel.Update.Package.Version }));
                            }
                        }
                    }
                    else
                    {
                        if (childPanel != null && (childPanel.Checked == true || !childPanel.Checked.HasValue))
                        {
                            notCheckedChildTitles.Add(childPanel.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", new string[] { childPanel.Update.Package.Version }));
                        }
                    }
                }
                // Uncheck-all refusals are queued for OnCheckAllUpdates instead of shown at once,
                // which gives one combined warning per check-all. The panel is put back to
                // Indeterminate.
                if (tab != null && tab.isUncheckAll)
                {
                    if (!uncheckable)
                    {
                        CannotUncheckUpdates.Add(upp.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", new string[] { upp.Update.Package.Version }));
                        upp.UpdateCheckState = CheckState.Indeterminate;
                    }
                }
                else if (notCheckedChildTitles.Count > 0)
                {
                    upp.UpdateCheckState = CheckState.Indeterminate;
                    string notcheckedUpdates = null;
                    for (int i = 0; i < notCheckedChildTitles.Count; i++)
                    {
                        notcheckedUpdates += "\n" + (string)notCheckedChildTitles[i];
                    }
                    Messages.ShowStaticMessage(NlsResources.Instance.TranslatedStrings["CANNOT_UNCHECK_COREQ"] + "\n" + NlsResources.Instance.TranslatedStrings["FIRST_UNCHECK_FOLLOWING_COREQ"] + "\n" + notcheckedUpdates, "Patch Center", Messages.MessageType.WARNING, false);
                    uncheckable = false;
                }
            }
            return uncheckable;
        }

        /// <summary>
        /// Runs only after CanUncheckUpdate returns true. It first recomputes the parents' defer
        /// status as a plain uncheck, then decides for each parent whether it can be unchecked too.
        /// </summary>
        private void UncheckCoreqUpdates(UpdatePanel upp)
        {
            Tab tab = upp.MyParent != null ? (Tab)upp.MyParent : null;
            if (upp.Update.Detector != null && upp.Update.Detector.CoreqUpdates != null
                && upp.Update.Detector.CoreqUpdates.Length > 0)
            {
                UpdateCoreqUpdateDeferStatus(upp, false);
                foreach (UpdatePanel parentPanel in FindParentPanel(upp.Update))
                {
                    if (parentPanel != null)
                    {
                        // During uncheck-all, parents in the same tab are skipped, because that
                        // tab's own pass handles them.
                        if (tab != null && tab.isUncheckAll)
                        {
                            if (tab == parentPanel.MyParent)
                                continue;
                        }
                        bool bFindChecked = false;
                        bool bIsDefer = true;
                        UpdatePanel[] childPanelArray = FindChildPanel(parentPanel.UpdateDetails.Update);
                        // The children are scanned only when the parent has more than one. With
                        // zero or one child, bFindChecked stays false and bIsDefer stays true, so
                        // the parent is unchecked and a CANNOTDEFFER status becomes UNCHECKED.
                        if (childPanelArray != null && childPanelArray.Length > 1)
                        {
                            for (int i = 0; i < childPanelArray.Length; i++)
                            {
                                UpdatePanel ccPanel = childPanelArray[i];
                                if (!bFindChecked &&
                                    ccPanel != null && (ccPanel.Checked == true || ccPanel.Checked == null))
                                {
                                    bFindChecked = true;
                                }
                                // bIsDefer stays true unless some child that is not fully checked
                                // lacks a CHECKED defer status.
                                if (bIsDefer &&
                                    ccPanel != null && ccPanel.Checked != true &&
                                    ccPanel.UpdateDeferStatus != DeferStatus.CHECKED)
                                {
                                    bIsDefer = false;
                                }
                            }
                        }
                        // For example, parent P with children A and B: after A is unchecked, P
                        // stays selected while B is checked, and is unchecked once B is unchecked
                        // too.
                        if (!bFindChecked)
                        {
                            parentPanel.UpdateCheckState = CheckState.Unchecked;
                        }

                        if (parentPanel.UpdateDeferStatus == DeferStatus.CANNOTDEFFER)
                        {
                            if (bIsDefer)
                            {
                                parentPanel.UpdateDeferStatus = DeferStatus.UNCHECKED;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches panels by reference equality of the Update and returns null for updates not
        /// shown. Each read of AllUpdatePanels rebuilds the combined list.
        /// </summary>
        private UpdatePanel FindUpdatePanel(Update up)
        {
            for (int i = 0; i < AllUpdatePanels.Count; i++)
            {
                if (((UpdatePanel)AllUpdatePanels[i]).Update == up)
                {
                    return (UpdatePanel)AllUpdatePanels[i];
                }
            }
            return null;
        }

        /// <summary>
        /// All three tabs share the same handler array, including the appended RemoveCoreqs.
        /// </summary>
        private void SetUpdateActions(RoutedEventHandler[] eh)
        {
            tab_Critical.SetActions(eh);
            tab_Recommended.SetActions(eh);
            tab_Optional.SetActions(eh);
        }

        /// <summary>
        /// Fills the tabs from updatedetails when details is true, and from updatearray otherwise.
        /// Hidden packages are always left out.
        /// </summary>
        private void SetUpdates(bool details)
        {
            if (details)
            {
                if (updatedetails != null)
                {
                    foreach (UpdateDetails ud in updatedetails)
                    {
                        if (ud.Update.Package.Hide)
                        {
                            continue; // Do not display updates from the mrw file with hide = true
                        }
                        if (mode == PickListMode.NORMAL &&
                        (ud.Update.Status == UpdateStatus.INSTALL_SUCCESSFUL ||
                        ud.Update.Status == UpdateStatus.INSTALL_AFTER_REBOOT) &&
                        !ud.Update.IsSpecified)
                        {
                            continue; // We should not display already installed updates: installed based on performed installations or repository info
                        }

                        // Extra goes to the optional tab, and severity types without a case are
                        // not displayed at all.
                        switch (ud.Update.Package.Severity.Type)
                        {
                            case SeverityType.Critical:
                                tab_Critical.AddUpdate(ud);
                                break;
                            case SeverityType.Recommended:
                                tab_Recommended.AddUpdate(ud);
                                break;
                            case SeverityType.Optional:
                                tab_Optional.AddUpdate(ud);
                                break;
                            case SeverityType.Extra:
                                tab_Optional.AddUpdate(ud);
                                break;
                        }
                    }
                }
            }
            else
            {
                if (updatearray != null)
                {
                    foreach (Update up in updatearray)
                    {
                        if (up.Package.Hide)
                        {
                            continue; // Do not display updates from the mrw file with hide = true
                        }
                        if (mode == PickListMode.NORMAL &&
                         (up.Status == UpdateStatus.INSTALL_SUCCESSFUL ||
                         up.Status == UpdateStatus.INSTALL_AFTER_REBOOT) &&
                         !up.IsSpecified
                        )
                        {
                            continue; // We should not display already installed updates: installed based on performed installations or repository info
                        }

                        switch (up.Package.Severity.Type)
                        {
                            case SeverityType.Critical:
                                tab_Critical.AddUpdate(up);
                                break;
                            case SeverityType.Recommended:
                                tab_Recommended.AddUpdate(up);
                                break;
                            case SeverityType.Optional:
                                tab_Optional.AddUpdate(up);
                                break;
                            case SeverityType.Extra:
                                tab_Optional.AddUpdate(up);
                                break;
                        }
                    }
                }
            }

            // After all panels exist, each tab evaluates its check state. Next is only enabled
            // here, never disabled, so it stays disabled from AdjustComponent when nothing is
            // checked.
            tab_Critical.CheckUpdate(this, EventArgs.Empty);
            tab_Recommended.CheckUpdate(this, EventArgs.Empty);
            tab_Optional.CheckUpdate(this, EventArgs.Empty);
            if (tab_Critical.UpdatesCheckedCount > 0 ||
                tab_Recommended.UpdatesCheckedCount > 0 ||
                tab_Optional.UpdatesCheckedCount > 0)
                MainFrame.Instance.btn_2.IsEnabled = true;
            tabCriticalHeader.Header = tab_Critical.TabName;
            tabRecommendedHeader.Header = tab_Recommended.TabName;
            tabOptionalHeader.Header = tab_Optional.TabName;
        }

        /// <summary>
        /// Url, Summary and Title must be present, while ExtrasImages may be absent. Hashtable.Add
        /// throws on a duplicate upper-cased Id within one table.
        /// </summary>
        private void FillTable(PackageElement package)
        {
            urlTb = new Hashtable();
            imgTb = new Hashtable();
            smTb = new Hashtable();
            ttTb = new Hashtable();

            for (int i = 0; i < package.Url.Descs.Length; i++)
            {
                // Expand variables in the HREF
                string strExpandedUrl = PathExpander.getExpandedPath(package.Url.Descs[i].Desc);
                urlTb.Add(package.Url.Descs[i].Id.ToString().ToUpper(), strExpandedUrl);
            }

            if (package.ExtrasImages != null && package.ExtrasImages.ImageFiles.Length > 0)
            {
                for (int i = 0; i < package.ExtrasImages.ImageFiles.Length; i++)
                {
                    imgTb.Add(package.ExtrasImages.ImageFiles[i].Id.ToString().ToUpper(), package.ExtrasImages.ImageFiles[i].Name);
                }
            }
            for (int i = 0; i < package.Summary.Descs.Length; i++)
            {
                string adjustedText = AdjustSummaryText(package.Summary.Descs[i].Desc);
                smTb.Add(package.Summary.Descs[i].Id.ToString().ToUpper(), adjustedText);
            }
            for (int i = 0; i < package.Title.Descs.Length; i++)
            {
                string adjustedText = AdjustTitleText(package.Title.Descs[i].Value);
                ttTb.Add(package.Title.Descs[i].Id.ToString().ToUpper(), adjustedText);
            }
        }

        /// <summary>
        /// Trims the text, collapses each whitespace run to one space and caps it at 400 characters
        /// through StringUtil.GetSubString; for example, "  a\n\n b  " becomes "a b".
        /// </summary>
        private string AdjustSummaryText(string summary)
        {
            int maxLength = 400;
            summary = summary.Trim();
            summary = Regex.Replace(summary, @"\s+", " ");
            if (summary != null && summary != "" && summary.Length > maxLength)
            {
                summary = StringUtil.GetSubString(summary, maxLength);
            }
            return summary;
        }

        /// <summary>
        /// Same normalization as AdjustSummaryText, with a 40-character cap for titles.
        /// </summary>
        private string AdjustTitleText(string title)
        {
            int maxLength = 40;
            title = title.Trim();
            title = Regex.Replace(title, @"\s+", " ");
            if (title != null && title != "" && title.Length > maxLength)
            {
                title = StringUtil.GetSubString(title, maxLength);
            }
            return title;
        }

        private void RemoveCoreqs(object sender, EventArgs args)
        {
        }
        /// <summary>
        /// Walks ChildUpdates depth first and hides each displayed child in the tab for its
        /// Critical, Recommended or Optional severity. It keeps recursing through children that
        /// have no panel.
        /// </summary>
        private void RemoveDependentPackages(Update up)
        {
            Update[] childUpdates = up.Detector.ChildUpdates;
            if (childUpdates != null && childUpdates.Length > 0)
            {
                for (int i = 0; i < childUpdates.Length; i++)
                {
                    UpdatePanel upp = FindUpdatePanel(childUpdates[i]);
                    if (upp != null)
                        switch (childUpdates[i].Package.Severity.Type)
                        {
                            case SeverityType.Critical:
                                tab_Critical.HideUpdate(upp); break;
                            case SeverityType.Recommended:
                                tab_Recommended.HideUpdate(upp); break;
                            case SeverityType.Optional:
                                tab_Optional.HideUpdate(upp); break;
                        }

                    RemoveDependentPackages(childUpdates[i]);
                }
            }
        }

        /// <summary>
        /// The query runs on a thread-pool thread, so the UI thread never waits on the service
        /// controller.
        /// </summary>
        private void CheckServiceStatus()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CheckServiceThread));
        }

        /// <summary>
        /// Waits 500 ms, then asks the local machine (".") for SUService and starts it only when it
        /// is neither running nor start-pending.
        /// </summary>
        private void CheckServiceThread(object state)
        {
            System.Threading.Thread.Sleep(500);
            try
            {
                System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("SUService", ".");

                if ((service.Status != System.ServiceProcess.ServiceControllerStatus.Running) &&
                    (service.Status != System.ServiceProcess.ServiceControllerStatus.StartPending))
                {
                    Tvsu.Util.Tools.StartService();
                }
            }//Service does not exist maybe remote
            catch { }
        }

        /// <summary>
        /// NORMAL hides updates that are already installed and not specified, and suppresses defer
        /// propagation during the review fill; DEFER shows installed updates but still skips hidden
        /// packages.
        /// </summary>
        public enum PickListMode
        {
            NORMAL,
            DEFER
        }
    }
}
