using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Tvsu.Util.Log;
using Tvsu.Util;

using System.Collections;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsukernel.Logic;
using Telrevex.XmlPackageProcessor;
using Tvsukernel.FlowScreens;

namespace Tvsukernel.CustomControls
{
	/// <summary>
	/// Interaction logic for Tab.xaml
	/// </summary>

	public partial class Tab : System.Windows.Controls.UserControl
	{
		#region members

		// log
		private TvsuLogger logger = TvsuLogger.Instance;
		// env
		EnvironmentManager env = EnvironmentManager.Instance;

		// update severity type
		private SeverityType severitytype;

		// update panels in this tab
		private ArrayList updatelist;
		// updates indexed on the basis of their ids.
		private Hashtable updatehash;

		// disk space check handler
		private RoutedEventHandler diskCheckHandler;

		// coreq check handler
		private RoutedEventHandler coreqCheckHandler;

		// defer event handler
		private RoutedEventHandler deferHandler;

		// the set of action handlers
		private RoutedEventHandler detailshandler;
		private RoutedEventHandler licensehandler;
		private RoutedEventHandler urlhandler;
		private RoutedEventHandler hidehandler;
		private RoutedEventHandler coreqhandler;

		// hide check handler
		private RoutedEventHandler hideCheckHandler;

		// expanded flag
		private bool expandedall;

		// the update tab name
		private string tabname = string.Empty;

		// uncheck all
		private bool inUncheckAll;

		#endregion

		#region properties

		/// <summary>UpdateCount</summary>
		/// <value>Total updates in this Tab</value>
		public int UpdateCount
		{
			get
			{
				return this.updatelist.Count;
			}
		}

		/// <summary>Updates Checked Count</summary>
		/// <value>Number of updates in this Tab that are checked</value>
		public int UpdatesCheckedCount
		{
			get
			{
				int count = 0;

				foreach (UpdatePanel up in sp_updateList.Children)
				{
					// Panels whose Checked is true or null are counted; only false is skipped.
					if (!(up.Checked == true && up.Checked.HasValue))
					{
						if (up.Checked.HasValue)
							continue;
					}

					count++;
				}

				return count;
			}
		}

		/// <summary>Updates Size</summary>
		/// <value>The sum of total download size of the checked updates</value>
		public long UpdatesSize
		{
			get
			{
				long size = 0;

				foreach (UpdatePanel up in sp_updateList.Children)
				{
					// Same rule as UpdatesCheckedCount: true and null are counted.
					if (!(up.Checked == true && up.Checked.HasValue))
					{
						if (up.Checked.HasValue)
							continue;
					}

					size = size + up.Update.DownloadSize;
				}

				return size;
			}
		}

		/// <summary>TabName</summary>
		/// <value>Name of this Tab</value>
		public string TabName
		{
			get
			{
				// tabname is a resource key whose text takes the valid count as its one argument.
				return ResourceManager.GetString(tabname, new string[] {ValidUpdatesCount + string.Empty});
			}

			set
			{
				tabname = value;
			}
		}

		/// <summary>ValidUpdatesCount</summary>
		/// <value>Number of uninstalled or timedout updates in this Tab</value>
		public int ValidUpdatesCount
		{
			get
			{
				int count = 0;

				foreach (UpdatePanel up in sp_updateList.Children)
				{
					if (up.ValidUpdate)
					{
						count++;
					}
				}

				return count;
			}
		}

		/// <summary>Updates</summary>
		/// <value>List of updates in this Tab</value>
		public Tvsu.Util.UpdateDetails[] UpdateDetails
		{
			get
			{
				UpdateDetails[] updates = new UpdateDetails[ValidUpdatesCount];

				int i = 0;

				foreach (UpdatePanel up in sp_updateList.Children)
				{
					if (up.ValidUpdate)
					{
						// Entries follow the order of the panels on screen.
						updates[i++] = up.UpdateDetails;
					}
				}

				return updates;
			}
		}

		/// <summary>DiskSpaceNeeded</summary>
		/// <value>The required disk space for checked updates in this Tab</value>
		public long DiskSpaceNeeded
		{
			get
			{
				long diskspace = 0;

				// updatelist holds the same panels as sp_updateList.Children, because
				// InitUpdatePanel adds to both and HideUpdate removes from both.
				foreach (UpdatePanel up in updatelist)
				{
					if (!(up.Checked == true && up.Checked.HasValue))
					{
						if (up.Checked.HasValue)
							continue;
					}

					diskspace += up.Update.DiskSpaceNeeded;
				}

				return diskspace;
			}
		}

		/// <summary>DownloadSize</summary>
		/// <value>The total download size of checked updates in this Tab</value>
		public long DownloadSize
		{
			get
			{
				long downsize = 0;

				foreach (UpdatePanel up in updatelist)
				{
					if (!(up.Checked == true && up.Checked.HasValue))
					{
						if (up.Checked.HasValue)
							continue;
					}

					downsize += up.Update.DownloadSize;
				}

				return downsize;
			}
		}

		/// <summary>UpdatesList</summary>
		/// <value>List of updates in this Tab</value>
		public ArrayList UpdatesList
		{
			get
			{
				// This is the live list, so changing it changes the tab.
				return updatelist;
			}
		}

		// is in uncheck all action
		public bool isUncheckAll
		{
			get
			{
				return inUncheckAll;
			}
		}
		#endregion

		#region constructor

		/// <summary>
		/// constructor
		/// </summary>
		public Tab()
		{
			logger.Fine("Creating Pick List Tab");
			InitializeComponent();
			AdjustComponent();
		}

		/// <summary>
		/// constructor
		/// </summary>
		public Tab(SeverityType type)
		{
			logger.Fine("Creating Pick List Tab");
			severitytype = type;
			InitializeComponent();
			AdjustComponent();
		}
		#endregion

		#region accessor methods
		/// <summary>Hide an Update.</summary>
		/// <param name="upp" type="Tvsukernel.CustomControls.UpdatePanel">
		///     <para>The UpdatePanel to hide.</para>
		/// </param>
		public void HideUpdate(UpdatePanel upp)
		{
			if (upp != null)
			{
				sp_updateList.Children.Remove(upp);

				updatelist.Remove(upp);
				upp.Checked = false;
				// Select-all is recomputed over the remaining panels.
				CheckUpdate(this, EventArgs.Empty);

				// An empty tab disables select-all and the expander, so no action runs on nothing.
				if (updatelist.Count == 0)
				{
					cb_selectAll.IsEnabled = false;

					tb_expander.IsEnabled = false;
					img_expand_collapse.IsEnabled = false;
					img_expand_collapse.Source = ResourceManager.ExpandDisabled;
				}

				// for UI for timed out updates coming from download task
				if (upp.Update.Package != null && upp.Update.Package.Severity.Type == SeverityType.Critical)
				{
					// Clamped at zero so repeated hides cannot push the count negative.
					env.NumberOfCriticalPending--;
					if (env.NumberOfCriticalPending < 0)
						env.NumberOfCriticalPending = 0;
				}
			}
		}

		#endregion

		#region UI actions
		/// <summary>Expands/Collapses this Tab's updates</summary>
		public void ExpandCollapseUpdate(object sender, RoutedEventArgs args)
		{
			// The label switches to collapse-all only when every panel is expanded or invalid.
			// With no panels, 0 equals 0, so collapse-all is shown.
			int i = 0;

			foreach (UpdatePanel up in sp_updateList.Children)
			{
				if (up.ep_detail.IsExpanded || !up.ValidUpdate)
					i++;
			}

			if (i == updatelist.Count)
			{
				tb_expander.Text = ResourceManager.GetString("COLLAPSE_ALL_TEXT");
				img_expand_collapse.Source = ResourceManager.Collapse;
				expandedall = true;
			}
			else
			{
				tb_expander.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
				img_expand_collapse.Source = ResourceManager.Expand;
				expandedall = false;
			}
		}

		/// <summary>
		/// CheckUpdate
		/// Used to toggle the master checkbox of the Tab
		/// </summary>
		public void CheckUpdate(object sender, EventArgs args)
		{
			int count = 0;
	        
			foreach (UpdatePanel up in sp_updateList.Children)
			{
				// A panel holds select-all back only if it is unchecked and valid. Checked, null
				// and invalid panels all count.
				if (!(up.Checked == true && up.Checked.HasValue))
				{
					if (up.Checked.HasValue && up.ValidUpdate)
						continue;
				}

				count++;
			}

			// An empty tab counts 0 of 0, so select-all ends up checked.
			if (count == updatelist.Count)
				cb_selectAll.IsChecked = true;
			else
				cb_selectAll.IsChecked = false;
		}

		/// <summary>SetDiskHandler</summary>
		public void SetDiskHandler(RoutedEventHandler eh)
		{
			diskCheckHandler = eh;
		}

		/// <summary>SetCheckAllHandler</summary>
		public void SetCheckAllHandler(RoutedEventHandler eh)
		{
			cb_selectAll.Click += eh;
		}

		/// <summary>SetCoreqCheckHandler</summary>
		public void SetCoreqCheckHandler(RoutedEventHandler eh)
		{
			coreqCheckHandler = eh;
		}

		/// <summary>SetDeferHandler</summary>
		public void SetDeferHandler(RoutedEventHandler eh)
		{
			deferHandler = eh;
		}

		/// <summary>SetHideCheckHandler</summary>
		public void SetHideCheckHandler(RoutedEventHandler eh)
		{
			hideCheckHandler = eh;
		}

		/// <summary>SetActions</summary>
		public void SetActions(RoutedEventHandler[] eh)
		{
			// eh needs six entries and [3] is not read. Handlers are copied into each panel as it
			// is built, so they must be set before AddUpdate. Wrapping a null handler in
			// InitUpdatePanel fails, and later calls do not reach existing panels.
			detailshandler = eh[0];
			licensehandler = eh[1];
			hidehandler = eh[2];
			urlhandler = eh[4];
			coreqhandler = eh[5];
		}
		#endregion

		#region logic
		/// <summary>AddUpdate</summary>
		/// <param name="ud" type="Tvsu.Beans.Update">
		///     <para>
		///     Update to be added
		///     </para>
		/// </param>
		/// <returns>
		///     <para>A void value.</para>
		/// </returns>
		public void AddUpdate(Update ud)
		{
			UpdatePanel update = new UpdatePanel(new UpdateDetails(ud));

			InitUpdatePanel(update);

			// Only PICK_LIST and DOWNLOAD_FAILED updates are indexed by Id. Hashtable.Add throws
			// on a repeated Id.
			if (ud.Status.Equals(UpdateStatus.PICK_LIST) || ud.Status.Equals(UpdateStatus.DOWNLOAD_FAILED))
			{
				updatehash.Add(ud.Id, update);
			}
		
			SetTabOrder();

			tb_expander.IsEnabled = true;

			img_expand_collapse.Source = ResourceManager.Expand;
	        
			if (update.ValidUpdate)
			{
				cb_selectAll.IsEnabled = true;

				tb_expander.IsEnabled = true;
				img_expand_collapse.IsEnabled = true;
				img_expand_collapse.Source = ResourceManager.Expand;
			}

			// critical updates are checked
			if (ud.Package.Severity.Type == SeverityType.Critical)
			{
				update.Checked = true;
			}
		}

		/// <summary>
		/// AddUpdate
		/// </summary>
		/// <param name="ud"></param>
		public void AddUpdate(UpdateDetails ud)
		{
			UpdatePanel update = new UpdatePanel(ud);

			InitUpdatePanel(update);

			// Every restored update is indexed by Id, so a repeated Id throws.
			updatehash.Add(ud.Update.Id, update);
			
			SetTabOrder();

			tb_expander.IsEnabled = true;
	        
			cb_selectAll.IsEnabled = true;

			img_expand_collapse.IsEnabled = true;

			img_expand_collapse.Source = ResourceManager.Expand;
			
			// REVIEW restores the check and TODEFER restores the defer box. Other types keep the
			// state they were built with.
			if (ud.Type.Equals(Tvsu.Util.UpdateDetails.ReviewType.REVIEW))
			{
				update.Checked = true;
			}

			else if (ud.Type.Equals(Tvsu.Util.UpdateDetails.ReviewType.TODEFER))
			{
				update.UpdateDeferStatus = DeferStatus.CHECKED;
			}

			update.Expanded = ud.Expanded;
			
			// Refreshes the expand-all label after restoring this panel's expansion.
			ExpandCollapseUpdate(this, null);
		}
		#endregion

		#region internal methods

		/// <summary>AdjustComponent</summary>
		private void AdjustComponent()
		{
			logger.Fine("Adjusting Tab");
			SetNLSTexts();

			//Add the event handlers
			tb_expander.MouseLeftButtonDown += new MouseButtonEventHandler(ExpandCollapseAll);
			img_expand_collapse.MouseLeftButtonDown += new MouseButtonEventHandler(ExpandCollapseAll);
			cb_selectAll.Click += new RoutedEventHandler(SelectDeselectAll);

			//Set the fields
			tb_expander.IsEnabled = false;
			cb_selectAll.IsEnabled = false;
			img_expand_collapse.IsEnabled = false;

			img_expand_collapse.Source = ResourceManager.ExpandDisabled;
			// Both lists are created here so either constructor leaves them ready before any add.
			updatelist = new ArrayList();
			updatehash = new Hashtable();
		}

		/// <summary>SetNLSTexts</summary>
		private void SetNLSTexts()
		{
			try
			{
				logger.Fine("Adjusting Tab NLS Strings");
				tb_expander.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
				cb_selectAll.Content = ResourceManager.GetString("SELECT_ALL_TEXT");
			}

			catch
			{
				// English fallback if the resource lookup throws.
				tb_expander.Text = "Expand all";
				cb_selectAll.Content = "Select all";
			}
		}

		/// <summary>SetTabOrder</summary>
		private void SetTabOrder()
		{
			int total = updatelist.Count;

			int count = 1;

			foreach (UpdatePanel up in updatelist)
			{
				// Indexes run in reverse list order: with three panels they get 2, 1 and 0.
				up.TabIndex = total - (count++);
			}
		}

		/// <summary>ExpandCollapseALl</summary>
		/// <param name="sender" type="object">
		///     <para>
		///     Object sending the request
		///     </para>
		/// </param>
		/// <param name="args" type="System.EventArgs">
		///     <para></para>
		/// </param>
		/// <returns>
		///     <para>A void value.</para>
		/// </returns>
		private void ExpandCollapseAll(object sender, EventArgs args)
		{
			if (expandedall)
			{
				foreach (UpdatePanel up in updatelist)
				{
					up.Expanded = false;
				}

				tb_expander.Text = ResourceManager.GetString("EXPAND_ALL_TEXT");
				img_expand_collapse.Source = ResourceManager.Expand;
				expandedall = false;
			}
			else
			{
				foreach (UpdatePanel up in updatelist)
				{
					up.Expanded = true;
				}

				tb_expander.Text = ResourceManager.GetString("COLLAPSE_ALL_TEXT");
				img_expand_collapse.Source = ResourceManager.Collapse;
				expandedall = true;
			}
			// to fix defect#160936
			tb_expander.Focus();
		}

		/// <summary>SelectDeselectAll</summary>
		/// <param name="sender" type="object">
		///     <para>
		///     Object sending the request
		///     </para>
		/// </param>
		/// <param name="args" type="System.EventArgs">
		///     <para></para>
		/// </param>
		/// <returns>
		///     <para>A void value.</para>
		/// </returns>
		private void SelectDeselectAll(object sender, EventArgs args)
		{
			// The cast throws on a null IsChecked, so select-all must stay two-state.
			bool check = (bool) cb_selectAll.IsChecked;
			// isUncheckAll is true only during a bulk uncheck, so panel handlers can tell it from
			// a single uncheck. The finally block resets it even if a panel throws.
			inUncheckAll = !check;
			try
			{
				foreach (UpdatePanel up in updatelist)
				{
					if (check)
					{
						// For a bool?, this is true only when Checked is false; null panels are
						// left alone.
						if (!up.Checked == true && up.Checked.HasValue)
						{
							up.UpdateCheckState = CheckState.Checked;
						}
					}

					else
					{
						// When unchecking, panels that are already false are skipped, and true and
						// null panels are unchecked.
						if (!(up.Checked == true && up.Checked.HasValue))
						{
							if (up.Checked.HasValue)
							{
								continue;
							}
						}

						up.UpdateCheckState = CheckState.Unchecked;
					}
				}
			}
			finally
			{
				inUncheckAll = false;
				cb_selectAll.Focus();//Workaround for Defect 157130
			}
		}

		private void HideUpdate(object sender, EventArgs args)
		{
			// sender must be an SUHyperLink whose MyParent is the panel.
			UpdatePanel cup = (UpdatePanel) ((SUHyperLink) sender).MyParent;
			HideUpdate(cup);
		}
		#endregion

		#region util methods

		/// <summary>
		/// InitUpdatePanel
		/// </summary>
		/// <param name="u"></param>
		private void InitUpdatePanel(UpdatePanel u)
		{
			u.SetExpandUpdateAction(new RoutedEventHandler(ExpandCollapseUpdate));

			u.SetDetailsAction(new RoutedEventHandler(detailshandler));

			u.SetCheckUpdateAction(new RoutedEventHandler[]
				                    {
					                    coreqCheckHandler, new RoutedEventHandler(CheckUpdate), diskCheckHandler
				                    });

			u.SetHideAction(new RoutedEventHandler[]
				             {
					             hidehandler, new RoutedEventHandler(HideUpdate), hideCheckHandler, coreqhandler
				             });

			u.SetDeferAction(new RoutedEventHandler[]
				              {
					              deferHandler
				              });

			u.SetLicenseAction(new RoutedEventHandler(licensehandler));

			u.SetUrlAction(new RoutedEventHandler(urlhandler));

			u.MyParent = this;

			// The panel goes into both the visible stack and updatelist. The properties read
			// either one, so both must stay in step.
			sp_updateList.Children.Add(u);
			updatelist.Add(u);
		}
		#endregion
	}
}
