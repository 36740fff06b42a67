#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using Tvsukernel.Logic;

#endregion Using Directives

namespace Tvsukernel.FlowScreens
{
  /// <summary>
  /// Interaction logic for EmptyPanel.xaml
  /// </summary>
  public partial class EmptyPanel : UserControl, FocusScreen
  {
    private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

    /// <summary>
    /// Default constructor
    /// </summary>
    public EmptyPanel()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Instanciate with content
    /// </summary>
    /// <param name="m"> Message text </param>
    public EmptyPanel(String m)
    {
      this.InitializeComponent();
      // tb_content exists only after InitializeComponent has run, so the text must be set after it
      // and not before.
      this.tb_content.Text = m;
    }

    /// <summary>
    /// Set the message for the textbox
    /// </summary>
    public string Message
    {
      // This is write-only, so the text can be replaced after construction but not read back.
      set
      { this.tb_content.Text = value;
      }
    } // END Message

    /// <summary>
    /// This method is called when the control is loaded
    /// </summary>
    /// <param name="sender">UserControl</param>
    /// <param name="e">EventArgs</param>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    { MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
      // Hidden rather than Collapsed keeps the space the buttons take up, so the frame's layout
      // does not shift while this panel is shown.
      MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
      MainFrame.Instance.btn_3.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Set the current control on focus
    /// </summary>
    public void SetFocusScreen()
    {
    } // END SetFocusScreen

    /// <summary>
    /// Set actions to the buttons
    /// </summary>
    /// <param name="eh"> Array of 3 RoutedEventHandler </param>
    public void SetActions(RoutedEventHandler[] eh)
    {
    }

  } // END Class EmptyPanel
} // END namespace Tvsukernel.FlowScreens
