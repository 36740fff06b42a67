using System.Drawing;

namespace Tvsukernel
{
    /// <summary>
    /// The icon of the application in the notification area
    /// </summary>
    internal class Res_TrayIcon
    {
        internal static Icon trayIcon
        {
            // Each read makes a new Icon from the embedded Tvsukernel.trayIcon.ico, and the caller
            // owns it.
            get { return new Icon(typeof(Res_TrayIcon).Assembly.GetManifestResourceStream("Tvsukernel.trayIcon.ico")); }
        }
    }
}
