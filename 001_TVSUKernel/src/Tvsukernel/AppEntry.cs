/*
 * Checks the registry for an installed .NET Framework before handing control to the main startup
 * routine. The nested Startup.Main asks CDotNETChecker.IsDotNetInstalled about 3.5, then 4.0
 * Client, then 4.0 Full, and stops at the first one found. It then forwards the arguments
 * unchanged to Tvsukernel.Startup.Main. When none of the three is found, it shows an error box
 * through DisplayErrorDlg that names 3.5 as the minimum, and runs nothing else.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Globalization;

namespace Tvsukernel
{
    public class AppEntry
    {
        private class Startup
        {
            [STAThread]
            public static void Main(string[] args)
            {
                // The || chain short-circuits, so a later version is probed only when the earlier
                // ones are missing, and any one of the three is enough.
                if (CDotNETChecker.IsDotNetInstalled(EDotNet.Framework35, "Evritra System Update")
                    || CDotNETChecker.IsDotNetInstalled(EDotNet.Framework4Client, "Evritra System Update")
                    || CDotNETChecker.IsDotNetInstalled(EDotNet.Framework4Full, "Evritra System Update"))
                {
                    Tvsukernel.Startup.Main(args);
                }
                else
                {
                    CDotNETChecker.DisplayErrorDlg(EDotNet.Framework35, "Evritra System Update");
                }
            }
        }
    }

    /// <summary>
    /// Reads the per-version setup keys under HKEY_LOCAL_MACHINE and shows the error dialog when a
    /// required version is missing.
    /// </summary>
    internal static class CDotNETChecker
    {
        private const string DotNet35DetectionKey = @"Software\Microsoft\NET Framework Setup\NDP\v3.5";
        private const string DotNet4ClientDetectionKey = @"Software\Microsoft\NET Framework Setup\NDP\v4\Client";
        private const string DotNet4FullDetectionKey = @"Software\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string DotNet3DetectionSubKey = @"Setup";
        private const string InstallNameNET3 = "InstallSuccess";
        private const string InstallName = "Install";

        public static void DisplayErrorDlg(EDotNet requiredFramework, string appTitle)
        {
            string[] frameworkName = new string[] { "Microsoft .NET Framework 3.5", "Microsoft .NET Framework 4.0 Client", "Microsoft .NET Framework 4.0 Full" };

            // The enum's numeric value indexes frameworkName directly, so the enum order must
            // match the array order. Casting to uint turns a negative value into a huge one, so
            // both negative and too-large values fail the bounds check and throw.
            uint curFramework = (uint)requiredFramework;
            if (curFramework >= (ulong)frameworkName.Length)
                throw new ArgumentException("Must be a value from the DotNet enumeration.", "requiredFramework");

            string msg = string.Format(CultureInfo.CurrentCulture,
                    "This application requires the following version of the Microsoft .NET Framework:\r\n\r\n" +
                    "{0} or above.\r\n\r\n" +
                    "You can download and install this software for free from Microsoft's web site.\r\n\r\n" +
                    "Note:  Some versions of Windows include the .NET Framework as part " +
                    "of the operating system, but allow you to turn this feature off.  If you turned off " +
                    "the .NET Framework, please turn it on in Control Panel and restart the application.", frameworkName[curFramework]);

            MessageBox.Show(msg, appTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, 0);
        }

        /// <summary>
        /// Checks if .NET is installed.
        /// </summary>
        /// <param name="requiredFramework">The Framework version required.</param>
        /// <param name="appTitle">The app title.</param>
        /// <returns><c>true</c> if .NET is installed as found in the registry.</returns>
        public static bool IsDotNetInstalled(EDotNet requiredFramework, string appTitle)
        {
            bool isInstalled = false;
            string requiredFrameworkKey = null;

            switch (requiredFramework)
            {
                case EDotNet.Framework35:
                    requiredFrameworkKey = DotNet35DetectionKey;
                    break;
                case EDotNet.Framework4Client:
                    requiredFrameworkKey = DotNet4ClientDetectionKey;
                    break;
                case EDotNet.Framework4Full:
                    requiredFrameworkKey = DotNet4FullDetectionKey;
                    break;
                default:
                    throw new ArgumentException("Must be a value from the DotNet enumeration.", "requiredFramework");
            }

            if (requiredFrameworkKey != null)
            {
                // OpenSubKey returns null when the version's key does not exist, which leaves
                // isInstalled false.
                RegistryKey netFx = Registry.LocalMachine.OpenSubKey(requiredFrameworkKey);

                try
                {
                    if (netFx != null)
                    {
                        try
                        {
                            // A missing Install value yields the default 0, which counts as not
                            // installed. A value stored as anything other than a DWORD makes the
                            // int cast throw, and that is caught and also reads as not installed.
                            int install = (int)netFx.GetValue(InstallName, 0);
                            isInstalled = (install != 0);
                        }
                        catch (InvalidCastException)
                        { }
                    }
                }
                finally
                {
                    // Disposes the key handle whether or not the read threw.
                    if (netFx != null)
                        netFx.Dispose();
                }
            }

            return isInstalled;
        }

    }

}
