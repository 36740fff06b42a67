using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

using Tvsu.Beans;
using Tvsu.Util;
using Tvsu.Util.Log;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// One group of the review screen (critical, recommended or optional): a ReviewUpdate for each update
    /// selected on the pick list, to install (ReviewType.REVIEW) or to defer (ReviewType.TODEFER)
    /// </summary>
    public partial class ReviewGrid : UserControl
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        private ArrayList panels = new ArrayList();
        private RoutedEventHandler removehandler;

        /// <summary>
        /// Heading of the group
        /// </summary>
        public string Text
        {
            set { tb_header.Text = value; }
        }

        /// <summary>
        /// The updates to install, with the hidden or deferred coreqs they need
        /// </summary>
        public Update[] UpdatesToInstall
        {
            get { return GetUpdates(UpdateDetails.ReviewType.REVIEW); }
        }

        /// <summary>
        /// The updates to defer, with the hidden or deferred coreqs they need
        /// </summary>
        public Update[] UpdatesToDefer
        {
            get { return GetUpdates(UpdateDetails.ReviewType.TODEFER); }
        }

        public Update[] AllUpdates
        {
            get
            {
                ArrayList updates = new ArrayList();
                foreach (ReviewUpdate ru in panels)
                    updates.AddRange(ru.UpdateList);
                return (Update[])updates.ToArray(typeof(Update));
            }
        }

        public UpdateDetails[] AllUpdateDetails
        {
            get
            {
                ArrayList details = new ArrayList();
                foreach (ReviewUpdate ru in panels)
                    details.Add(ru.UpdateDetails);
                return (UpdateDetails[])details.ToArray(typeof(UpdateDetails));
            }
        }

        public ReviewUpdate[] ReviewUpdatePanels
        {
            get { return (ReviewUpdate[])panels.ToArray(typeof(ReviewUpdate)); }
        }

        /// <param name="details">The updates of the group on the pick list</param>
        /// <param name="eh">[0] called with the ReviewUpdate removed from the group, [1] called when an update is deferred or not</param>
        public ReviewGrid(UpdateDetails[] details, RoutedEventHandler[] eh)
        {
            InitializeComponent();
            // eh needs at least two entries. eh[0] is kept for removals and eh[1] is attached to
            // every panel's defer box.
            removehandler = eh[0];

            if (details != null)
            {
                foreach (UpdateDetails ud in details)
                {
                    // Only updates selected to install or defer get a panel. Any other type, such
                    // as PICKLIST, is skipped.
                    if (ud.Type != UpdateDetails.ReviewType.REVIEW && ud.Type != UpdateDetails.ReviewType.TODEFER)
                        continue;

                    ReviewUpdate ru = new ReviewUpdate(ud);
                    ru.SetReviewAction(new RoutedEventHandler(RemoveUpdate));
                    ru.SetDeferAction(eh[1]);
                    sp_updates.Children.Add(ru);
                    panels.Add(ru);
                }
            }
            logger.Fine("Review group with " + panels.Count + " updates");
            // A group with no panels is collapsed so it takes no room on the screen.
            if (panels.Count == 0)
                this.Visibility = Visibility.Collapsed;
        }

        private Update[] GetUpdates(UpdateDetails.ReviewType type)
        {
            ArrayList updates = new ArrayList();
            foreach (ReviewUpdate ru in panels)
            {
                // Type is read at call time. ReviewUpdate.AdjustDefer flips it between REVIEW and
                // TODEFER when the defer box changes, so this split follows the box state.
                if (ru.UpdateDetails.Type == type)
                    updates.AddRange(ru.UpdateList);
            }
            return (Update[])updates.ToArray(typeof(Update));
        }

        /// <summary>
        /// The user removed an update from the review: it is neither installed nor deferred
        /// </summary>
        private void RemoveUpdate(object sender, RoutedEventArgs args)
        {
            // sender must be the remove button, whose MyParent was set to its panel in
            // ReviewUpdate.UseDetails. Any other sender makes the cast throw.
            ReviewUpdate ru = (ReviewUpdate)((SUButton)sender).MyParent;
            logger.Info("Removed from the review: " + ru.UpdateDetails.Update.Title);
            // PICKLIST takes the update out of both install and defer lists.
            ru.UpdateDetails.Type = UpdateDetails.ReviewType.PICKLIST;
            sp_updates.Children.Remove(ru);
            panels.Remove(ru);
            if (panels.Count == 0)
                this.Visibility = Visibility.Collapsed;
            // The owner is told only after the panel is detached, with the panel as sender.
            removehandler(ru, args);
        }
    }
}
