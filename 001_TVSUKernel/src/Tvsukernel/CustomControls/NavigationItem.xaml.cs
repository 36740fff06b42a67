/*
 * Code-behind for a navigation entry that shows a text label and passes left-button presses on its
 * grid to the handlers assigned through Click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for NavigationItem.xaml
    /// </summary>
    public partial class NavigationItem : UserControl
    {

        public NavigationItem()
        {
            InitializeComponent();
        }

        private bool bold = false;

        public bool Bold{
            get
            {
                return bold;
            }
            set
            {
            }
        }

        public String Text
        {
            set {
                // Dispatcher.Invoke runs the assignment on the control's UI thread, so worker
                // threads can set the text; the caller waits until it is applied.
                Dispatcher.Invoke(new Action(() => {
                    navi_text.Text = value;
                }));
            }
            get
            {
                return this.navi_text.Text;
            }
        }

        public RoutedEventHandler Click { set 
        { 
            // Each assignment adds one more handler to the grid's mouse-down event; earlier
            // handlers stay attached.
            grid_navi.MouseLeftButtonDown += new MouseButtonEventHandler(value); 
        } 
            get 
            { 
                return null; 
            } 
        }
    }
}
