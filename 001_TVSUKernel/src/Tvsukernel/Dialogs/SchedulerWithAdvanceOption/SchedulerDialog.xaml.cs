/*
 * Loads a SchedulerInfo into the controls, keeps the advanced options consistent with the other
 * choices while the user edits, and builds a new SchedulerInfo from the controls when OK is
 * clicked. Combo box positions and SchedulerInfo indexes do not always match, so each direction
 * maps them explicitly. Info stays null unless OK was clicked.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.Dialogs.SchedulerWithAdvanceOption
{
    /// <summary>
    /// The settings of the scheduled search: whether it runs, when, for which updates and, in the advanced
    /// options, whether the critical updates it finds are downloaded and installed
    /// </summary>
    public partial class SchedulerDialog : Window
    {
        // the indexes of SchedulerInfo: FrequencyEnum { WEEKLY, MONTHLY }, UpdateTypeEnum { CRITICAL, RECOMMENDED, ALL },
        // NotifyOptionsEnum { DOWNLOADANDINSTALL, NOTIFY, DOWNLOAD }
        private const int WEEKLY = 0;
        private const int CRITICAL = 0;
        /// <summary>
        /// The notify combo lists notify-only first and install second, the reverse of these
        /// indexes, so positions are translated on load and on OK.
        /// </summary>
        private const int DOWNLOADANDINSTALL = 0;
        private const int NOTIFY = 1;

        private TvsuLogger logger = TvsuLogger.Instance;
        private SchedulerInfo info;
        /// <summary>
        /// The hour combo offers whole hours only, so the minutes of the loaded RunAt are kept here
        /// and written back unchanged.
        /// </summary>
        private string minutes = "00";

        /// <summary>
        /// The settings chosen, once the user clicked OK
        /// </summary>
        public SchedulerInfo Info
        {
            get { return info; }
        }

        public SchedulerDialog(SchedulerInfo current)
        {
            InitializeComponent();
            SetNLSTexts();

            cb_enabled.IsChecked = current.Enabled;
            // Only WEEKLY is tested; any other frequency selects the monthly entry.
            cmb_frequency.SelectedIndex = current.Frequency == WEEKLY ? 0 : 1;
            // Clamped so a stored day beyond the listed days still selects the last entry.
            cmb_runon.SelectedIndex = Math.Min(current.RunOn, cmb_runon.Items.Count - 1);
            string[] time = (current.RunAt ?? "0:00").Split(':');
            int hour;
            // An hour that fails to parse or is outside 0 to 23 falls back to 0:00. For example,
            // "14:30" selects index 14 and keeps "30" in minutes.
            cmb_runat.SelectedIndex = Int32.TryParse(time[0], out hour) && hour >= 0 && hour < 24 ? hour : 0;
            if (time.Length > 1)
                minutes = time[1];
            // Any type other than CRITICAL, ALL included, selects the second entry and is saved
            // back as index 1.
            cmb_search.SelectedIndex = current.TypeOfUpdates == CRITICAL ? 0 : 1;
            cmb_notify.SelectedIndex = current.NotifyOptions == DOWNLOADANDINSTALL ? 1 : 0;
            cb_includereboot.IsChecked = current.IncludeReboot;
            // Applies the rules of OnChanged to the loaded settings before the user sees them.
            OnChanged(this, null);
        }

        private void SetNLSTexts()
        {
            this.Title = ResourceManager.GetString("NAVIGATION_SCHEDULE_UPDATES_TEXT");
            tb_heading.Text = ResourceManager.GetString("SCHEDULER_HEADING_TEXT");
            cb_enabled.Content = ResourceManager.GetString("SCHEDULER_ENABLED_TEXT");
            tb_frequency.Text = ResourceManager.GetString("SCHEDULER_FREQUENCY_TEXT");
            cmb_frequency.Items.Add(ResourceManager.GetString("SCHEDULER_WEEKLY_TEXT"));
            cmb_frequency.Items.Add(ResourceManager.GetString("SCHEDULER_MONTHLY_TEXT"));
            tb_runon.Text = ResourceManager.GetString("SCHEDULER_RUN_ON_TEXT");
            tb_runat.Text = ResourceManager.GetString("SCHEDULER_RUN_AT_TEXT");
            // The index of each entry is its hour, which the constructor and btn_OK_Click rely on.
            for (int hour = 0; hour < 24; hour++)
                cmb_runat.Items.Add(hour + ":00");
            tb_search.Text = ResourceManager.GetString("SCHEDULER_SEARCH_TEXT");
            cmb_search.Items.Add(ResourceManager.GetString("REVIEW_CRITICAL_UPDATES_TEXT"));
            cmb_search.Items.Add(ResourceManager.GetString("SCHEDULER_RECOMMENDED_TEXT"));
            ep_advanced.Header = ResourceManager.GetString("ADVANCED_TEXT");
            tb_notify.Text = ResourceManager.GetString("SCHEDULER_NOTIFY_TEXT");
            cmb_notify.Items.Add(ResourceManager.GetString("SCHEDULER_NOTIFY_ONLY_TEXT"));
            cmb_notify.Items.Add(ResourceManager.GetString("SCHEDULER_INSTALL_TEXT"));
            cb_includereboot.Content = ResourceManager.GetString("SCHEDULER_INCLUDE_REBOOT_TEXT");
            btn_OK.Content = ResourceManager.GetString("OK_TEXT");
            btn_Cancel.Content = ResourceManager.GetString("CANCEL_TEXT");
        }

        /// <summary>
        /// The days to run on: the days of the week, or the days 1 to 28 of the month
        /// </summary>
        private void OnFrequencyChanged(object sender, SelectionChangedEventArgs e)
        {
            // The previous index is kept across the refill and clamped afterwards. For example,
            // day 28 (index 27) becomes index 6, the last weekday, when switching to weekly.
            int selected = Math.Max(cmb_runon.SelectedIndex, 0);
            cmb_runon.Items.Clear();
            if (cmb_frequency.SelectedIndex == WEEKLY)
            {
                foreach (string day in CultureInfo.CurrentUICulture.DateTimeFormat.DayNames)
                    cmb_runon.Items.Add(day);
            }
            else
            {
                for (int day = 1; day <= 28; day++)
                    cmb_runon.Items.Add(day.ToString());
            }
            cmb_runon.SelectedIndex = Math.Min(selected, cmb_runon.Items.Count - 1);
        }

        /// <summary>
        /// Only a search for critical updates may download and install what it finds
        /// </summary>
        private void OnChanged(object sender, RoutedEventArgs e)
        {
            // Returns until both controls exist.
            if (cmb_notify == null || cb_includereboot == null)
                return;
            bool enabled = cb_enabled.IsChecked == true;
            grid_schedule.IsEnabled = enabled;
            ep_advanced.IsEnabled = enabled && cmb_search.SelectedIndex == CRITICAL;
            // A non-critical search is forced back to notify-only.
            if (cmb_search.SelectedIndex != CRITICAL)
                cmb_notify.SelectedIndex = 0;
            cb_includereboot.IsEnabled = cmb_notify.SelectedIndex == 1;
            // Including reboot packages is only possible when installing, so it is cleared
            // otherwise.
            if (cmb_notify.SelectedIndex != 1)
                cb_includereboot.IsChecked = false;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            info = new SchedulerInfo();
            info.Enabled = cb_enabled.IsChecked == true;
            info.Frequency = cmb_frequency.SelectedIndex;
            info.RunOn = cmb_runon.SelectedIndex;
            // For example, index 9 with minutes "30" gives "9:30".
            info.RunAt = cmb_runat.SelectedIndex + ":" + minutes;
            info.TypeOfUpdates = cmb_search.SelectedIndex;
            // Translates the notify position back: position 1 (install) becomes DOWNLOADANDINSTALL
            // (0), and position 0 becomes NOTIFY (1).
            info.NotifyOptions = cmb_notify.SelectedIndex == 1 ? DOWNLOADANDINSTALL : NOTIFY;
            info.IncludeReboot = cb_includereboot.IsChecked == true;
            logger.Info(info.ToString());
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
