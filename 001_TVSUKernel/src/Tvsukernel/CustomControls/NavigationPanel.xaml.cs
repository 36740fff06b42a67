/*
 * Drives a side navigation panel of six clickable items and an advanced heading. At construction
 * it sets localized labels and makes a row taller when its label is too wide. Callers wire click
 * handlers through SetActions, record the scheduler lock mode with ShowOptions, and then assign
 * DisableItems to switch the panel between screen states. The DisableItems setter first undoes the
 * bold and visibility changes tied to the previous state, then enables or disables items for the
 * new state, and last reapplies the scheduler lock. For that reason ShowOptions has to run before
 * a DisableItems assignment for the lock to take effect. IsItemEnabled reads back the enabled flag
 * of any one item.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tvsu.Util.Log;
using Tvsukernel.Logic;
using SchedulerLockOption = Tvsu.Util.Tools.SchedulerLockOption;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for NavigationPanel.xaml
    /// </summary>
    public partial class NavigationPanel : UserControl
    {
        /// <summary>
        /// Shared logger instance; here it only traces the string loading in SetNLSTexts.
        /// </summary>
        private TvsuLogger logger = TvsuLogger.Instance;

        readonly int gap = 5;
        /// <summary>
        /// Picks one item for IsItemEnabled; the member order matches the handler order SetActions
        /// expects.
        /// </summary>
        public enum NavigationItems { Welcome, Search, Defer, Scheduler, History, Hidden }

        /// <summary>
        /// Last item passed to SetNonClickableItem, that is, the entry of the current screen that
        /// is shown but disabled.
        /// </summary>
        NavigationItem currenthiddenitem;
        /// <summary>
        /// Scheduler lock mode stored by ShowOptions and applied at the end of every DisableItems
        /// assignment; until ShowOptions is called it holds the enum's default value.
        /// </summary>
        SchedulerLockOption showingmode;

        /// <summary>
        /// States for DisableItems. Most values name the item that becomes the current,
        /// non-clickable entry. Searching, Deferred and Scheduler also disable every other item.
        /// Summary and DeferredSummary enable everything and bold one item. All disables every item
        /// and None enables every item.
        /// </summary>
        public enum DisableOptions { Welcome, Searching, Summary, Deferred, NoneDeferred, DeferredSummary,
            Scheduler, History, Hidden, All, None }

        /// <summary>
        /// Starts as None, so the first assignment has nothing to undo in the reset step.
        /// </summary>
        DisableOptions disableitems = DisableOptions.None;
        public DisableOptions DisableItems
        {
            get { return disableitems; }
            set
            {
                //Reset first
                switch (disableitems)
                {
                    // The reset cases undo only the bold and visibility changes tied to the old
                    // state; Searching and Deferred have no reset case. Example: going from
                    // Summary to History first clears the bold on the search item, then makes
                    // History the non-clickable entry.
                    case DisableOptions.Welcome:
                        //Fix to be always on
                        navi_welcome.Visibility = Visibility.Visible;
                        break;
                    case DisableOptions.Summary:
                        navi_GetNewUpdate.Bold = false;
                        break;
                    case DisableOptions.NoneDeferred:
                        navi_InstallDeferredUpdate.Bold = false;
                        navi_InstallDeferredUpdate.Visibility = Visibility.Visible;
                        break;
                    case DisableOptions.DeferredSummary:
                        navi_InstallDeferredUpdate.Bold = false;
                        break;
                    case DisableOptions.Scheduler :
                        navi_ScheduleUpdate.Bold = false;
                        navi_ScheduleUpdate.Visibility = Visibility.Visible;
                        break;
                    case DisableOptions.History:
                        navi_ViewHistory.Bold = false;
                        navi_ViewHistory.Visibility = Visibility.Visible;
                        break;
                    case DisableOptions.Hidden:
                        navi_RestoreHiddenUpdate.Bold = false;
                        navi_RestoreHiddenUpdate.Visibility = Visibility.Visible;
                        break;
                    case DisableOptions.All:
                        break;
                    case DisableOptions.None:
                        break;
                }

                // The reset above read the old state from disableitems, which is why the field is
                // assigned only at the very end of the setter.
                switch (value)
                {
                    case DisableOptions.Welcome:
                        SetNonClickableItem(navi_welcome);
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                    case DisableOptions.Searching:
                        navi_welcome.IsEnabled = false;
                        SetNonClickableItem(navi_GetNewUpdate);
                        navi_InstallDeferredUpdate.IsEnabled = false;
                        navi_ScheduleUpdate.IsEnabled = false;
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;
                    case DisableOptions.Summary:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_GetNewUpdate.Bold = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                    case DisableOptions.Deferred:
                        navi_welcome.IsEnabled = false;
                        navi_GetNewUpdate.IsEnabled = false;
                        SetNonClickableItem(navi_InstallDeferredUpdate);
                        navi_ScheduleUpdate.IsEnabled = false;
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;
                    case DisableOptions.NoneDeferred:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        SetNonClickableItem(navi_InstallDeferredUpdate);
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                    case DisableOptions.DeferredSummary:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.Bold = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                    case DisableOptions.Scheduler:
                        navi_welcome.IsEnabled = false;
                        navi_GetNewUpdate.IsEnabled = false;
                        navi_InstallDeferredUpdate.IsEnabled = false;
                        SetNonClickableItem(navi_ScheduleUpdate);
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;
                    case DisableOptions.History:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        SetNonClickableItem(navi_ViewHistory);
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                    case DisableOptions.Hidden:
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        SetNonClickableItem(navi_RestoreHiddenUpdate);
                        // Hidden is the only new state that also forces the welcome item visible.
                        navi_welcome.Visibility = Visibility.Visible;
                        break;
                    case DisableOptions.All:
                        navi_welcome.IsEnabled = false;
                        navi_GetNewUpdate.IsEnabled = false;
                        navi_InstallDeferredUpdate.IsEnabled = false;
                        navi_ScheduleUpdate.IsEnabled = false;
                        navi_ViewHistory.IsEnabled = false;
                        navi_RestoreHiddenUpdate.IsEnabled = false;
                        break;
                    case DisableOptions.None:
                        //Fix back to normal
                        navi_welcome.IsEnabled = true;
                        navi_GetNewUpdate.IsEnabled = true;
                        navi_InstallDeferredUpdate.IsEnabled = true;
                        navi_ScheduleUpdate.IsEnabled = true;
                        navi_ViewHistory.IsEnabled = true;
                        navi_RestoreHiddenUpdate.IsEnabled = true;
                        break;
                }
                //Since some items might bring back invisible Scheduler Item, lets swap it again here
                if (showingmode == SchedulerLockOption.DISABLE)
                    //Only scheduler is available, but disabled
                    navi_ScheduleUpdate.IsEnabled = false;
                else if (showingmode == SchedulerLockOption.HIDE)
                {
                    //Scheduler is invisible and disabled. So we need to reposition other items.
                    navi_ScheduleUpdate.IsEnabled = false;
                    // Hidden, unlike Collapsed, still reserves layout space, so History and
                    // Restore Hidden are placed explicitly in grid rows 5 and 6; nothing in this
                    // class moves them back. Example: with old state Scheduler and lock HIDE, the
                    // reset makes the scheduler Visible again and this block disables and hides it
                    // once more.
                    navi_ScheduleUpdate.Visibility = Visibility.Hidden;
                    Grid.SetRow(navi_ViewHistory, 5);
                    Grid.SetRow(navi_RestoreHiddenUpdate, 6);
                }

                //Now after moving it good time to .umm.. assign the value
                disableitems = value;
            }
        }

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
		public NavigationPanel()
        {
            // SetNLSTexts and AdjustComponentSize both touch named controls, so they must follow
            // InitializeComponent.
            InitializeComponent();
            SetNLSTexts();
            AdjustComponentSize();
        }


        /// <summary>
        /// When a window is bigger than base
        /// </summary>
        private void AdjustComponentSize()
        {
            // Measures each of the six item texts at font size 13. A label wider than 145 sets its
            // row to 55; otherwise the row keeps its XAML height. Rows 2 to 7 follow item order,
            // welcome through restore hidden. Example: a label measuring 160 wide makes its row
            // 55, while one measuring 140 leaves it unchanged.
            bool excess = false;

            Size size = ResourceManager.MeasureTextSize(this.navi_welcome.Text, 13);
            excess = size.Width > 145;
            if (excess)
            {
                RowDefinition_2.Height = new GridLength(55);
            }

            size = ResourceManager.MeasureTextSize(this.navi_GetNewUpdate.Text, 13);
            size = ResourceManager.MeasureTextSize(this.navi_GetNewUpdate.Text, 13);
            excess = size.Width > 145 ;
            if (excess)
            {
                RowDefinition_3.Height = new GridLength(55);
            }

            size = ResourceManager.MeasureTextSize(this.navi_InstallDeferredUpdate.Text, 13);
            size = ResourceManager.MeasureTextSize(this.navi_InstallDeferredUpdate.Text, 13);
            excess = size.Width > 145;
            if (excess)
            {
                RowDefinition_4.Height = new GridLength(55);
            }

            size = ResourceManager.MeasureTextSize(this.navi_ScheduleUpdate.Text, 13);
            size = ResourceManager.MeasureTextSize(this.navi_ScheduleUpdate.Text, 13);
            excess = size.Width > 145;
            if (excess)
            {
                RowDefinition_5.Height = new GridLength(55);
            }

            size = ResourceManager.MeasureTextSize(this.navi_ViewHistory.Text, 13);
            size = ResourceManager.MeasureTextSize(this.navi_ViewHistory.Text, 13);
            excess = size.Width > 145;
            if (excess)
            {
                RowDefinition_6.Height = new GridLength(55);
            }

            size = ResourceManager.MeasureTextSize(this.navi_RestoreHiddenUpdate.Text, 13);
            size = ResourceManager.MeasureTextSize(this.navi_RestoreHiddenUpdate.Text, 13);
            excess = size.Width > 145;
            if (excess)
            {
                RowDefinition_7.Height = new GridLength(55);
            }
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Sets the NLS text
        /// </summary>
        private void SetNLSTexts()
        {
            // If any lookup throws, the exception is swallowed and the labels after the failing
            // one keep their XAML text; construction carries on.
            try
            {
                logger.Fine("Setting Navigation Panel NLS Strings");

                this.navi_welcome.navi_text.Text = ResourceManager.GetString("WELCOME_TEXT");
                this.navi_GetNewUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_GET_NEW_TEXT");
                this.navi_InstallDeferredUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_INSTALL_DEFERRED_TEXT");
                this.tb_advanced.Text = ResourceManager.GetString("ADVANCED_TEXT");
                this.navi_ScheduleUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_SCHEDULE_UPDATES_TEXT");
                this.navi_ViewHistory.navi_text.Text = ResourceManager.GetString("NAVIGATION_VIEW_HISTORY_TEXT");
                this.navi_RestoreHiddenUpdate.navi_text.Text = ResourceManager.GetString("NAVIGATION_RESTORE_HIDDEN_TEXT");
                
            }
            catch { }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the item's grid slot stays reserved until
        /// DisableItems moves the rows below it.
        /// </summary>
        private void HideScheduleItem()
        {
            navi_ScheduleUpdate.Visibility = Visibility.Hidden;
        }

        private void SetNonClickableItem(NavigationItem itemtoreplace)
        {
            // Disabling rather than hiding keeps the current screen's entry visible but not
            // clickable.
            currenthiddenitem = itemtoreplace;
            itemtoreplace.IsEnabled = false;
        }

        /// <summary>
        /// Hides scheduler panels depends on lock status. 
        /// </summary>
        /// <param name="option">Lock status</param>
        public void ShowOptions(SchedulerLockOption option)
        {
            // Only the HIDE visibility change happens here. Disabling the scheduler for DISABLE or
            // HIDE, and the row moves for HIDE, wait for the next DisableItems assignment.
            showingmode = option;
            if (option == SchedulerLockOption.HIDE)
                //In this case we need to move around our navigation items
                HideScheduleItem();
        }

        public void ShowOptions(SchedulerLockOption option, bool enabled)
        {
            showingmode = option;
            if (option == SchedulerLockOption.HIDE)
                //In this case we need to move around our navigation items
                HideScheduleItem();
        }

        /// <summary>
        /// Sets action event handlers.
        /// </summary>
        /// <param name="eh">Event Handler array</param>
        public void SetActions(RoutedEventHandler[] eh)
        {
            // Handlers are matched by index: 0 welcome, 1 search, 2 deferred, 3 schedule, 4
            // history, 5 restore hidden. With fewer than six entries the indexing throws after the
            // earlier ones are attached. Each call adds handlers with +=, so a second call makes
            // every handler fire twice.
            navi_welcome.Click    += eh[0];
            navi_GetNewUpdate.Click += eh[1];
            navi_InstallDeferredUpdate.Click+= eh[2];
            navi_ScheduleUpdate.Click += eh[3];
            navi_ViewHistory.Click += eh[4];
            navi_RestoreHiddenUpdate.Click += eh[5];
        }

        public bool IsItemEnabled(NavigationPanel.NavigationItems which)
        {
            // A value outside the six enum members matches no case and reports false.
            bool enabled = false;
            switch (which)
            {
                case NavigationPanel.NavigationItems.Welcome:
                    enabled = navi_welcome.IsEnabled;
                    break;
                case NavigationPanel.NavigationItems.Search:
                    enabled = navi_GetNewUpdate.IsEnabled;
                    break;
                case NavigationPanel.NavigationItems.Defer:
                    enabled = navi_InstallDeferredUpdate.IsEnabled;
                    break;
                case NavigationPanel.NavigationItems.Scheduler:
                    enabled = navi_ScheduleUpdate.IsEnabled;
                    break;
                case NavigationPanel.NavigationItems.History:
                    enabled = navi_ViewHistory.IsEnabled;
                    break;
                case NavigationPanel.NavigationItems.Hidden:
                    enabled = navi_RestoreHiddenUpdate.IsEnabled;
                    break;
            }
            return enabled;
        }
        #endregion Private Methods
    }
}
