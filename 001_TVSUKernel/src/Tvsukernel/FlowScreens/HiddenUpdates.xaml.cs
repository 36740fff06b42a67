using System.Windows.Controls;
using System.Windows;
using System;
using System.Collections.Generic;
using Tvsukernel.Logic;
using Tvsukernel.CustomControls;
using Tvsu.Util.Log;
using Tvsu.Environment;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for HiddenUpdates.xaml
    /// </summary>
    public partial class HiddenUpdates : UserControl, FocusScreen
    {
        // The list of UI elements that the buttons on the ReviewUpdate custom
        // control are connected to should be handled in this class. Since the
        // HiddenUpdates overrides the Unhide button of the ReviewUpdate custom
        // controls. The list of UI elements need to be a part of this class.
        //
        RoutedEventHandler[] updateactions;

        /// <summary>
        /// Set through SetActions and invoked once the last hidden update is restored. It must be
        /// set before that happens.
        /// </summary>
        RoutedEventHandler showhidden;

        Tvsu.Beans.Update[] updatedetails;
        TvsuLogger logger = TvsuLogger.Instance;
        EnvironmentManager env = EnvironmentManager.Instance;
        



        /// <summary>
        /// This constructor lists no updates and sets no texts; only the other constructor runs
        /// SetNLSTexts and SetUpdates.
        /// </summary>
        public HiddenUpdates()
        {
            InitializeComponent();
        }

        public HiddenUpdates(Tvsu.Beans.Update[] ud, RoutedEventHandler[] eh)
        {
            this.updatedetails = ud;
            this.updateactions = eh;

            // The panels filled by SetUpdates exist only after InitializeComponent.
            InitializeComponent();
            SetNLSTexts();
            SetUpdates();
        }

        /// <summary>
        /// Selects the first tab that has updates. The optional tab is selected when the other two
        /// are empty, even if it is empty as well.
        /// </summary>
        public void SetFocusScreen()
        {
            // Set the focus appropriate to the tabs not to the tab headers.
            if (sp_critical_updates.Children.Count > 0)
            {
                tabControl1.SelectedIndex = 0;
            }
            else if (sp_recommended_updates.Children.Count > 0)
            {
                tabControl1.SelectedIndex = 1;
            }
            else
            {
                tabControl1.SelectedIndex = 2;
            }
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            // Only eh[0] is used, so an empty array throws.
            this.showhidden = eh[0];
        }

        void SetUpdates()
        {
            if (updatedetails != null)
            {
                Tvsu.Util.UpdateDetails ud;
                foreach (Tvsu.Beans.Update update in updatedetails)
                {
                    ud = new Tvsu.Util.UpdateDetails(update);

                    //Sets type before checking the severity
                    ud.Type = Tvsu.Util.UpdateDetails.ReviewType.HIDDEN;

                   // An update whose severity is none of these three goes into no tab.
                   switch (update.Package.Severity.Type)
                    {
                        case Telrevex.XmlPackageProcessor.SeverityType.Critical:
                            AddUpdate(sp_critical_updates, ud);
                            break;
                        case Telrevex.XmlPackageProcessor.SeverityType.Recommended:
                            AddUpdate(sp_recommended_updates, ud);
                            break;
                        case Telrevex.XmlPackageProcessor.SeverityType.Optional:
                            AddUpdate(sp_optional_updates, ud);
                            break;
                    }
                }
            }

            // Fix for disappeared headers - when the UI goes back to the review screen, the headers
            // that are created here for the panels were being stripped off. That is because this window
            // is seperate from the main window that is opened - and it closed this window. But the objects like
            // the stackpanels in this window are referenced in the updatemanager instance that is on the ReviewScreen
            // [opened while the buttons 'Restore hidden updates' and  'Show hidden updates' are clicked]. So not having a set of
            // UI objects just closed, solved this problem.

            tabCriticalHeader.Header = ResourceManager.GetString("CRITICAL_TAB_TEXT", (sp_critical_updates.Children.Count).ToString());
            // Each tab header shows the number of updates in its panel.
            tabRecommendedHeader.Header = ResourceManager.GetString("RECOMMENDED_TAB_TEXT", (sp_recommended_updates.Children.Count).ToString());
            tabOptionalHeader.Header = ResourceManager.GetString("OPTIONAL_TAB_TEXT", (sp_optional_updates.Children.Count).ToString());






        }

        void SetNLSTexts()
        {
            this.tb_title.Text = ResourceManager.GetString("RESTORE_UPDATES_HEADING_TEXT");
        }



        /// <summary>
        /// Function to create a new review update panel and add it to 
        /// the list of updates in the panel [sp_optional_updates, 
        /// sp_recommemnded_updates or sp_critical_updates] passed in as
        /// the first parameter. The second parameter is the UpdateDetails [new Tvsu.Util.UpdateDetails()]
        /// object that has the .net form equivalent of update xml file.
        /// 
        /// The created custom usercontrol  ReviewUpdates [Tvsukernel.CustomControls]
        /// is added to [p]'s children collection and the height is updated. Also
        /// the reviewupdate grid has the update actions set to its controls that
        /// were passed into the constructor of this class.
        /// </summary>
        /// <param name="p">Stackpanel to which the update is to be added</param>
        /// <param name="ud">"Forms" based copy of POJO update bean</param>
        void AddUpdate(StackPanel p, Tvsu.Util.UpdateDetails ud)
        {
            ReviewUpdate ru = new ReviewUpdate(ud);
            // From the constructor of this class - got connected to the 
            // subclassed hiddenupdates instance [this]
            ru.SetUpdateActions(this.updateactions);

            // The review button now restores the update instead of running the action given in
            // updateactions.
            ru.SetReviewAction(new RoutedEventHandler(UnhideUpdate));
            p.Children.Add(ru);
            // Hack to adjust the height of the parent - [Actually not needed,
            // leftover from old prototype]
            p.Height += ru.Height;
        }

        /// <summary>
        /// Function to unhide an already hidden update [as part of 
        /// the review-candidate list only]. The wrapper ReviewUpdate
        /// userControl that has the UI for the Review Update is removed
        /// from the children collection of the panel that contains it.
        /// 
        /// If no hidden updates remain in any panel, the show-hidden action
        /// is invoked; otherwise the tab headers are updated.
        /// </summary>
        /// <param name="sender">SUButton that was clicked to restore a hidden update.</param>
        /// <param name="args"></param>
        void UnhideUpdate(object sender, EventArgs args)
        {
            // The sender must be an SUButton whose MyParent is a ReviewUpdate; anything else makes
            // the cast throw.
            ReviewUpdate ru = (ReviewUpdate)((SUButton)sender).MyParent;

            System.Windows.Controls.Panel p = (System.Windows.Controls.Panel)ru.Parent;

            p.Children.Remove(ru);
            // Undoes the height added in AddUpdate.
            p.Height -= ru.Height;
            // Change the number display in the tabs
            int cc = sp_critical_updates.Children.Count;
            int rc = sp_recommended_updates.Children.Count;
            int oc = sp_optional_updates.Children.Count;
            // With every panel empty, the show-hidden action runs and the headers are left as they
            // were.
            if ((cc + rc + oc) == 0)
            {
                // Close the popup its not displaying anything.
                Dispatcher.Invoke(showhidden, null, null);
                
            }
            else
            {
                tabCriticalHeader.Header = ResourceManager.GetString("CRITICAL_TAB_TEXT", (sp_critical_updates.Children.Count).ToString());
                tabRecommendedHeader.Header = ResourceManager.GetString("RECOMMENDED_TAB_TEXT", (sp_recommended_updates.Children.Count).ToString());
                tabOptionalHeader.Header = ResourceManager.GetString("OPTIONAL_TAB_TEXT", (sp_optional_updates.Children.Count).ToString());
            }

            // update the count of critical pending updates shown in the banner.
            // If restoring a critical update, increment the count by one

            if (ru.UpdateDetails.Update.Package != null && 
                 ru.UpdateDetails.Update.Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.Critical)
            {
                // The count is clamped at zero after the increment. For example -3 becomes -2 and
                // is then set to 0.
                env.NumberOfCriticalPending += 1;
                if (env.NumberOfCriticalPending < 0)
                {
                    env.NumberOfCriticalPending = 0;
                }
            }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // MainFrame.Instance must exist. All three buttons stay hidden while this screen
            // shows.
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Hidden;
        }
    }
}
