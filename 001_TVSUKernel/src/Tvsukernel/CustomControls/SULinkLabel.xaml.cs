using System.Windows.Controls;
using System.Windows;

using Tvsu.Util;
using Tvsu.Beans;
using Tvsu.Environment;

namespace Tvsukernel.CustomControls
{
  /// <summary>
  /// A link label whose click handlers are attached through LinkClick.
  /// </summary>
  public partial class SULinkLabel : System.Windows.Controls.UserControl
  {
    string strContent = string.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    public SULinkLabel()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Content of link
    /// </summary>
    public string TextContent
		{
      set
      {
        // Each set replaces all inlines with one run. A null value throws from ToString.
        hl_hide.Inlines.Clear();
        hl_hide.Inlines.Add(value.ToString());
      }
		}

    public System.Windows.HorizontalAlignment SULinkLabelHorizontalAlignment
		{
      set
      {
        // This applies to the inner tb_hide, not to this control.
        tb_hide.HorizontalAlignment = value;
      }
		}

    private object myParent;

    public object MyParent
    {
      get { return myParent; }
      set { myParent = value; }
    }

    /// <summary>
    /// Adds a click handler to the link; reading it returns null
    /// </summary>
    public RoutedEventHandler LinkClick {
      get { return null; }
      // Each set adds another handler and never replaces one, so setting the same handler twice
      // makes it run twice.
      set { hl_hide.Click += value; }
    }
  }
}
