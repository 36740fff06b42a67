using System;
using System.Drawing.Drawing2D;
using System.Windows.Input;
using System.Windows;
using Tvsu.Util.Log;

namespace Tvsukernel.Dialogs
{
  /// <summary>
  /// Interaction logic for About.xaml
  /// </summary>
  public partial class About : System.Windows.Window
  {
    /// <summary>
    /// The owner type given here is MainFrame, not About; the constructor's bindings are what
    /// connect these gestures to this window.
    /// </summary>
    public static RoutedUICommand EscCommand = new RoutedUICommand("EscCommand", "EscCommand", typeof(Tvsukernel.FlowScreens.MainFrame), new InputGestureCollection() { new KeyGesture(Key.Escape, ModifierKeys.None, "Close") });
    public static RoutedUICommand EnterCommand = new RoutedUICommand("EnterCommand", "EnterCommand", typeof(Tvsukernel.FlowScreens.MainFrame), new InputGestureCollection() { new KeyGesture(Key.Return, ModifierKeys.None, "Close") });

    private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
    private Boolean isEvritra = false;

    public About()
    {
      InitializeComponent();
      isEvritra = Tvsu.Environment.EnvironmentManager.Instance.Vendor == "EVRITRA";

      this.CommandBindings.Add(new System.Windows.Input.CommandBinding(EscCommand, CloseCommandHandler));
      this.CommandBindings.Add(new System.Windows.Input.CommandBinding(EnterCommand, CloseCommandHandler));

      tb_copyright.Text = Tvsukernel.Logic.ResourceManager.GetString("COPYRIGHT_EVRITRA_TEXT");
      tb_version.Text = Tvsukernel.Logic.ResourceManager.GetString("VERSION_TEXT", Tvsu.Environment.EnvironmentManager.Version);
    }

    private void CloseCommandHandler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      Close();
    }

    private void OnAboutLBtnDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      //Left mouse clicking closes the About window
      Close();
    }
  }


}
