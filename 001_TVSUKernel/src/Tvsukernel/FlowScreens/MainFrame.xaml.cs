using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

using Tvsu.Util.Log;
using Tvsukernel.Dialogs;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// The window of the application: the navigation panel, the screen of the current step
    /// and the three buttons (btn_1..btn_3) that each screen takes over through SetActions
    /// </summary>
    public partial class MainFrame : Window
    {
        /// <summary>
        /// Set by the last MainFrame created; null until then.
        /// </summary>
        private static MainFrame instance = null;

        // the handler each button runs now
        private static Hashtable buttonevents = new Hashtable();

        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// The window, once it was created
        /// </summary>
        public static MainFrame Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The screen shown in the window
        /// </summary>
        public UIElement Screen
        {
            get { return cc_screen.Content as UIElement; }
            set { cc_screen.Content = value; }
        }

        public MainFrame()
        {
            // Set before InitializeComponent so that code run while the window is built can reach
            // Instance.
            instance = this;
            InitializeComponent();
            this.Title = ResourceManager.ProductName;
            tb_product.Text = ResourceManager.ProductName;
            hl_about.Inlines.Add(ResourceManager.GetString("ABOUT_TEXT"));
        }

        /// <summary>
        /// Takes from the button the handler the last screen gave it
        /// </summary>
        public static void ClearButtonEvent(Button button)
        {
            // Removes only the handlers added through AddButtonEvent; handlers added to Click in
            // another way stay.
            RoutedEventHandler eh = buttonevents[button] as RoutedEventHandler;
            if (eh != null)
            {
                foreach (RoutedEventHandler handler in eh.GetInvocationList())
                    button.Click -= handler;
                buttonevents.Remove(button);
            }
        }

        /// <summary>
        /// Gives the button the handler of the current screen
        /// </summary>
        public static void AddButtonEvent(Button button, RoutedEventHandler eh)
        {
            button.Click += eh;
            // Combine with null returns eh. Adding again without clearing stacks the handlers, and
            // all of them run on a click.
            buttonevents[button] = Delegate.Combine(buttonevents[button] as RoutedEventHandler, eh);
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            logger.Fine("Showing About");
            About about = new About();
            about.Owner = this;
            about.ShowDialog();
        }
    }
}
