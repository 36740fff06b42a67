/*
 * Two checks of the running process: whether Windows is NT version 6 or later, and whether the
 * current Windows identity is in the built-in Administrators role.
 */
using System;
using System.Security.Principal;

namespace Tvsu.Service.Common.Util
{
  public sealed class Environment
  {
    private Environment() {}

    public static bool IsWindowsVista
    {
      get
      {
        OperatingSystem os = System.Environment.OSVersion;
        return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
      }
    }

    public static bool IsAdministrator
    {
      get
      {
        WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
      }
    }
  }
}
