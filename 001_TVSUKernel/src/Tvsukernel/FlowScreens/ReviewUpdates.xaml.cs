/*
 * Builds the review screen from critical, recommended and optional update lists, with one
 * ReviewGrid per list in sp_reviewUpdates, and drives the shared MainFrame buttons. The public
 * properties merge the three grids' selections into install, defer and full lists. The handlers
 * given to each grid react when a panel is removed or its defer checkbox changes. Co-requisite
 * links read from each update's Detector then adjust the parent panels' CanBeOperated and defer
 * state. A panel cache built during construction backs all these lookups, and DiskCheck refreshes
 * the summary and primary button.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Tvsu.Beans;
using Tvsu.Util;
using System.Collections.Generic;

namespace Tvsukernel.FlowScreens
{
  /// <summary>
  /// Interaction logic for ReviewUpdates.xaml
  /// </summary>
  public partial class ReviewUpdates : System.Windows.Controls.UserControl, Logic.FocusScreen
  {
    private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

    // Handled updates are all updates minus updates that are hidden.
    private int UpdatesCount
    {
      // Counts over the deduplicated AllUpdates and skips those whose Package.Hide is set: five
      // updates with two hidden give 3.
      get {
        int totalCount = 0;
        foreach (Update update in AllUpdates)
        {
          if (update.Package.Hide)
            continue;

          totalCount++;
        }
        return totalCount;
      }
    }

    /// <summary>
    /// Sums DownloadSize over AllUpdates without the Hide filter used by UpdatesCount, so hidden
    /// updates still add to the size that DiskCheck shows.
    /// </summary>
    private long UpdatesSize
    {
      get {

        long totalSize = 0;
        foreach (Update update in AllUpdates)
          totalSize += update.DownloadSize;

        return totalSize;
      }
    }

    public Update[] UpdatesToInstall
    {
      get {
        // Collects the grids in critical, recommended, optional order, then passes the result
        // through Tools.RemoveRepeatItem before converting it to an array.
        ArrayList updates = new ArrayList();
        updates.AddRange(criticalgrid.UpdatesToInstall);
        updates.AddRange(recommendedgrid.UpdatesToInstall);
        updates.AddRange(optionalgrid.UpdatesToInstall);

        updates = Tools.RemoveRepeatItem(updates);
        return (Update[])updates.ToArray(typeof(Update));
      }
    }

    public Update[] UpdatesToDefer
    {
      get {
        ArrayList updates = new ArrayList();
        updates.AddRange(criticalgrid.UpdatesToDefer);
        updates.AddRange(recommendedgrid.UpdatesToDefer);
        updates.AddRange(optionalgrid.UpdatesToDefer);

        updates = Tools.RemoveRepeatItem(updates);

        // The install list is rebuilt from the grids and passed, with the deferred list, to the
        // two-argument RemoveRepeatItem, which produces the returned defer list.
        ArrayList updatesToinstall = new ArrayList(UpdatesToInstall);
        updates = Tools.RemoveRepeatItem(updates, updatesToinstall);
        return (Update[])updates.ToArray(typeof(Update));
      }
    }
    public Update[] AllUpdates
    {
      get
      {
        ArrayList updates = new ArrayList();
        updates.AddRange(criticalgrid.AllUpdates);
        updates.AddRange(recommendedgrid.AllUpdates);
        updates.AddRange(optionalgrid.AllUpdates);
        updates = Tools.RemoveRepeatItem(updates);
        return (Update[])updates.ToArray(typeof(Update));
      }
    }
    public UpdateDetails[] AllUpdateDetails
    {
      get
      {
        // Unlike AllUpdates, the details from the three grids are joined without RemoveRepeatItem.
        ArrayList updateDetails = new ArrayList();
        updateDetails.AddRange(criticalgrid.AllUpdateDetails);
        updateDetails.AddRange(recommendedgrid.AllUpdateDetails);
        updateDetails.AddRange(optionalgrid.AllUpdateDetails);

        return (UpdateDetails[])updateDetails.ToArray(typeof(UpdateDetails));
      }
    }

    /// <summary>
    /// Created in SetUpdates during construction; every merging property reads all three grids.
    /// </summary>
    private CustomControls.ReviewGrid criticalgrid;
    private CustomControls.ReviewGrid recommendedgrid;
    private CustomControls.ReviewGrid optionalgrid;
    private PickList.PickListMode mode;
    /// <summary>
    /// Lazily filled cache of every panel in the three grids. Once built it is never rebuilt, and
    /// RemoveUpdateHandle removes entries from it, so FindUpdatePanel no longer finds removed
    /// panels.
    /// </summary>
    private ArrayList allReviewUpdatePanels;
    public PickList.PickListMode Mode { get { return mode; } }
    public CustomControls.ReviewUpdate[] ReviewUpdatePanels
    {
      get
      {
        if (allReviewUpdatePanels == null)
        {
          allReviewUpdatePanels = new ArrayList();
          allReviewUpdatePanels.AddRange(criticalgrid.ReviewUpdatePanels);
          allReviewUpdatePanels.AddRange(recommendedgrid.ReviewUpdatePanels);
          allReviewUpdatePanels.AddRange(optionalgrid.ReviewUpdatePanels);
        }

        return allReviewUpdatePanels.ToArray(typeof(CustomControls.ReviewUpdate)) as CustomControls.ReviewUpdate[];
      }
    }

    /// <summary>
    /// Critical, recommended and optional update details joined together
    /// </summary>
    private static UpdateDetails[] selectedAllUpdateDetails;

    /// <summary>
    /// Static, so every caller sees the joined list from the most recently constructed screen.
    /// </summary>
    public static UpdateDetails[] SelectedAllUpdateDetails { get { return selectedAllUpdateDetails; } }

    // implemented for button focus automation
    public void SetFocusScreen()
    {
      // btn_2 is the primary action, labelled Download or Install by SetNLSTexts.
      MainFrame.Instance.btn_2.Focus();
    }

    public void SetActions(RoutedEventHandler[] eh)
    {
      // eh needs at least three handlers: index 0 goes to btn_1 (Back), 1 goes to btn_2 (Download
      // or Install) and 2 goes to btn_3 (Cancel).
      MainFrame.ClearButtonEvent(MainFrame.Instance.btn_1);
      MainFrame.AddButtonEvent(MainFrame.Instance.btn_1, eh[0]);

      MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
      MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[1]);

      MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
      MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[2]);
    }


    public ReviewUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional, PickList.PickListMode m)
    {
      // mode is stored before SetNLSTexts, which picks the heading and the btn_2 label from it.
      // AdjustComponent runs before SetUpdates, so the btn_2 disabling that DiskCheck applies for
      // an empty selection is not undone.
      mode = m;

      InitializeComponent();
      AdjustComponent();
      SetNLSTexts();
      SetUpdates(critical, recommended, optional);
    }

    private void AdjustComponent()
    {
      MainFrame.Instance.btn_1.Visibility = Visibility.Visible;
      MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
      MainFrame.Instance.btn_3.Visibility = Visibility.Visible;

      MainFrame.Instance.btn_1.IsEnabled = true;
      MainFrame.Instance.btn_2.IsEnabled = true;
      MainFrame.Instance.btn_3.IsEnabled = true;
    }

    private void DiskCheck(object sender, System.EventArgs args)
    {
      disksize.Text = Logic.ResourceManager.GetString("SELECTED_UPDATES_TEXT",
          UpdatesCount.ToString(), Logic.ResourceManager.GetByteSize(UpdatesSize));

      // Nothing in this class enables btn_2 again once a zero count has disabled it.
      if (UpdatesCount == 0)
        MainFrame.Instance.btn_2.IsEnabled = false;
    }

    private void RemoveUpdateHandle(object sender, System.EventArgs args)
    {
      CustomControls.ReviewUpdate rup = (CustomControls.ReviewUpdate)sender;

      // Coreq state is updated while rup is still in the panel cache, which is why the sibling
      // loops skip rup by reference. The panel leaves the cache only afterwards.
      UpdateCoreqAfterRemoveUpdate(rup);

      allReviewUpdatePanels.Remove(rup);
      DiskCheck(sender, args);
    }

    private void UpdateCoreqAfterRemoveUpdate(CustomControls.ReviewUpdate rup)
    {
      if (rup.UpdateDetails.Update.Detector != null)
      {
        if (rup.UpdateDetails.Update.Detector.CoreqUpdates != null)
        { // for the rup, its corequpdates' parent panel
          CustomControls.ReviewUpdate[] parents = FindParentPanel(rup.UpdateDetails.Update);
          if (parents != null)
          {  //to accommodate case that rup has two coreq parents
            for (int k = 0; k < parents.Length; k++)
            {
              CustomControls.ReviewUpdate parent = parents[k];
              if (parent != null)
              {
                // The first flag marks a remaining sibling panel that is not CHECKED, and the
                // second marks that any sibling panel remains. Both stay false when rup is the
                // parent's only child panel.
                bool isAnyCoreqUnchecked = false,
                    isCoreqPanelExist = false;

                CustomControls.ReviewUpdate[] childPanels = FindChildPanel(parent.UpdateDetails.Update);
                if (childPanels != null)
                {
                  if (childPanels.Length > 1)
                  {
                    for (int i = 0; i < childPanels.Length; i++)
                    {
                      if (childPanels[i] != rup)
                      {
                        isAnyCoreqUnchecked = isAnyCoreqUnchecked || childPanels[i] != null &&
                            childPanels[i].UpdateDeferStatus != CustomControls.DeferStatus.CHECKED;
                        isCoreqPanelExist = isCoreqPanelExist || childPanels[i] != null;
                        // Both flags only ever turn true, so the scan stops once both are set.
                        if (isAnyCoreqUnchecked)
                        {
                          if (isCoreqPanelExist)
                            break;
                        }
                      }
                    }
                  }
                }

                // Example: parent P has child panels A and B. Removing A while B is UNCHECKED
                // leaves CanBeOperated false and P's status untouched. Removing A when it is P's
                // only child makes P operable, and if A was not CHECKED, P becomes UNCHECKED.
                parent.CanBeOperated = !isCoreqPanelExist;

                if (!isAnyCoreqUnchecked && rup.UpdateDeferStatus != CustomControls.DeferStatus.CHECKED)
                  parent.UpdateDeferStatus = CustomControls.DeferStatus.UNCHECKED;
              }
            }
          }
        }
      }
    }

    private void DeferUpdateHandle(object sender, System.EventArgs args)
    {
      // The sender is the defer checkbox, and its MyParent holds the ReviewUpdate panel that
      // contains it.
      CustomControls.ReviewUpdate rup = (CustomControls.ReviewUpdate)((CustomControls.SUCheckbox)sender).MyParent;
      UpdateCoreqAfterCheckDefer(rup);
    }

    private void UpdateCoreqAfterCheckDefer(CustomControls.ReviewUpdate rup)
    {

      if (rup.UpdateDetails.Update.Detector != null)
      {
        if (rup.UpdateDetails.Update.Detector.CoreqUpdates != null)
        {
          // for the rup, its corequpdates' parent panel
          //to accommodate case that rup could be coreq check of two above updates
          CustomControls.ReviewUpdate[] parents = FindParentPanel(rup.UpdateDetails.Update);
          if (parents != null)
          {
            for (int k = 0; k < parents.Length; k++)
            {
              CustomControls.ReviewUpdate parent = parents[k];
              if (parent != null)
              {
                // Starts from rup's own state and ANDs in each sibling. With P's children A
                // CHECKED and B UNCHECKED the result is false and P is left alone; once B is also
                // CHECKED, P becomes CHECKED.
                bool isAllCoreqChecked = rup.UpdateDeferStatus == CustomControls.DeferStatus.CHECKED;

                // check sibling panel defer status
                CustomControls.ReviewUpdate[] childPanels = FindChildPanel(parent.UpdateDetails.Update);
                if (childPanels != null)
                {
                  if (childPanels.Length > 1)
                  {
                    for (int i = 0; i < childPanels.Length; i++)
                    {
                      if (childPanels[i] != rup)
                      {
                        // added childPanels[i] == null to check the situation when the panel was removed earlier because of others defer status
                        isAllCoreqChecked = isAllCoreqChecked && (childPanels[i] == null || childPanels[i].UpdateDeferStatus == CustomControls.DeferStatus.CHECKED);
                        if (!isAllCoreqChecked)
                          break;
                      }
                    }
                  }
                }

                // A child moving to UNCHECKED or CANNOTDEFFER makes its parents CANNOTDEFFER
                // whatever the siblings' states are.
                switch (rup.UpdateDeferStatus)
                {
                  case CustomControls.DeferStatus.CHECKED:
                    //case 1: All coreq are checked
                    if (isAllCoreqChecked)
                      parent.UpdateDeferStatus = CustomControls.DeferStatus.CHECKED;
                    break;
                  case CustomControls.DeferStatus.CANNOTDEFFER:
                  case CustomControls.DeferStatus.UNCHECKED:
                    //case 2&3: Coreq removed, parent cannot be deferred
                    parent.UpdateDeferStatus = CustomControls.DeferStatus.CANNOTDEFFER;
                    break;
                  default:
                    break;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Offers each panel's details to every other panel, which is n*(n-1) calls for n panels.
    /// Reading ReviewUpdatePanels here fills the cache if it is still empty.
    /// </summary>
    private void UpdateCoreqAfterNew()
    {
      for (int i = 0; i < ReviewUpdatePanels.Length; i++)
      {
        for (int j = 0; j < ReviewUpdatePanels.Length; j++)
        {
          if (i != j)
            ReviewUpdatePanels[j].UpdateCoreqAfterNew(ReviewUpdatePanels[i].UpdateDetails);
        }
      }
    }

    /// <summary>
    /// Matches by reference on UpdateDetails.Update and returns the first such panel, or null when
    /// the cache holds none.
    /// </summary>
    private CustomControls.ReviewUpdate FindUpdatePanel(Update up)
    {
      for (int i = 0; i < ReviewUpdatePanels.Length; i++)
      {
        if (ReviewUpdatePanels[i].UpdateDetails.Update == up)
          return ReviewUpdatePanels[i];
      }
      return null;
    }

    private void SetUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional)
    {
      selectedAllUpdateDetails = Tools.JoinLists(critical, Tools.JoinLists(recommended, optional));

      optionalgrid = new CustomControls.ReviewGrid(optional, new RoutedEventHandler[] { new RoutedEventHandler(RemoveUpdateHandle), new RoutedEventHandler(DeferUpdateHandle) } );
      optionalgrid.Text = Logic.ResourceManager.GetString("REVIEW_OPTIONAL_UPDATES_TEXT");
      // Each grid is inserted at index 0, so building optional, then recommended, then critical
      // leaves them displayed as critical, recommended, optional, ahead of any children already in
      // the panel.
      sp_reviewUpdates.Children.Insert(0, optionalgrid);

      recommendedgrid = new CustomControls.ReviewGrid(recommended, new RoutedEventHandler[] { new RoutedEventHandler(RemoveUpdateHandle), new RoutedEventHandler(DeferUpdateHandle) } );
      recommendedgrid.Text = Logic.ResourceManager.GetString("REVIEW_RECOMMENDED_UPDATES_TEXT");
      sp_reviewUpdates.Children.Insert(0, recommendedgrid);

      criticalgrid = new CustomControls.ReviewGrid(critical, new RoutedEventHandler[] { new RoutedEventHandler(RemoveUpdateHandle), new RoutedEventHandler(DeferUpdateHandle) });
      criticalgrid.Text = Logic.ResourceManager.GetString("REVIEW_CRITICAL_UPDATES_TEXT");
      sp_reviewUpdates.Children.Insert(0, criticalgrid);

      // Must follow creation of all three grids, because ReviewUpdatePanels reads every grid.
      UpdateCoreqAfterNew();

      DiskCheck(this, EventArgs.Empty);
    }

    /// <summary>
    /// Looks up the panel of each coreq update of up. A coreq without a panel is followed
    /// recursively through its own CoreqUpdates, so parents are found past updates that are not
    /// shown. Each update reached this way must have a Detector. The result is empty rather than
    /// null when nothing is found, which the Length check in the recursion relies on.
    /// </summary>
    private CustomControls.ReviewUpdate[] FindParentPanel(Update up)
    {
      ArrayList parents = new ArrayList();
      if (up.Detector.CoreqUpdates != null)
      {
        for (int i = 0; i < up.Detector.CoreqUpdates.Length; i++)
        {
          CustomControls.ReviewUpdate parent = FindUpdatePanel(up.Detector.CoreqUpdates[i]);

          if (parent != null)
          {
            parents.Add(parent);
          }
          else
          {
            CustomControls.ReviewUpdate[] fromDownStream = FindParentPanel(up.Detector.CoreqUpdates[i]);
            if (fromDownStream.Length > 0)
              parents.AddRange(fromDownStream);
          }
        }
      }

      return parents.ToArray(typeof(CustomControls.ReviewUpdate)) as CustomControls.ReviewUpdate[];
    }

    /// <summary>
    /// Mirrors FindParentPanel over Detector.ChildUpdates, descending past children that have no
    /// panel.
    /// </summary>
    private CustomControls.ReviewUpdate[] FindChildPanel(Update up)
    {
      ArrayList children = new ArrayList();
      if (up.Detector.ChildUpdates != null)
      {
        for (int i = 0; i < up.Detector.ChildUpdates.Length; i++)
        {
          CustomControls.ReviewUpdate child = FindUpdatePanel(up.Detector.ChildUpdates[i]);

          if (child != null)
          {
            children.Add(child);
          }
          else
          {
            CustomControls.ReviewUpdate[] fromDownStream = FindChildPanel(up.Detector.ChildUpdates[i]);
            if (fromDownStream.Length > 0)
              children.AddRange(fromDownStream);
          }
        }
      }

      return children.ToArray(typeof(CustomControls.ReviewUpdate)) as CustomControls.ReviewUpdate[];
    }

    private void SetNLSTexts()
    {
      // NORMAL mode reviews updates to download; any other mode reviews deferred updates and
      // labels btn_2 for install.
      if (mode.Equals(PickList.PickListMode.NORMAL)) {
        tb_title.Text = Logic.ResourceManager.GetString("REVIEW_UPDATES_HEADING_TEXT");
        MainFrame.Instance.btn_2.Content = Logic.ResourceManager.GetString("DOWNLOAD_TEXT");
      }
      else {
        tb_title.Text = Logic.ResourceManager.GetString("REVIEW_DEFERRED_UPDATES_HEADING_TEXT");
        MainFrame.Instance.btn_2.Content = Logic.ResourceManager.GetString("INSTALL_TEXT");
      }

      MainFrame.Instance.btn_1.Content = Logic.ResourceManager.GetString("BACK_TEXT", new String[]{"0"});
      MainFrame.Instance.btn_3.Content = Logic.ResourceManager.GetString("CANCEL_TEXT", new String[] { "0" });
      // Placeholder zero totals; DiskCheck replaces them once SetUpdates has built the grids.
      disksize.Text = Logic.ResourceManager.GetString("SELECTED_UPDATES_TEXT", "0", Logic.ResourceManager.GetByteSize(0));
    }
  }
}
