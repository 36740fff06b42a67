/*
 * Lets a 32-bit process on 64-bit Windows switch the kernel's file system redirection off and back
 * on, keeping the state in two static fields shared by all callers. DisableRedirection saves the
 * value the kernel returns so that a later EnableRedirection can hand it back, so calls must be
 * paired in that order. Wow64RegistryKey reads the flag to choose its registry view.
 */
using System;
using System.Runtime.InteropServices;

namespace Tvsu.Gur
{
    /// <summary>
    /// The file system redirection of WOW64, for a 32 bit process on a 64 bit Windows
    /// </summary>
    public class Wow64
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        /// <summary>
        /// Filled by a successful disable and consumed by the revert; it has no meaning while
        /// redirection is on.
        /// </summary>
        private static IntPtr oldValue = IntPtr.Zero;
        private static bool redirectionEnabled = true;

        public static bool Is64bitOS
        {
            get { return System.Environment.Is64BitOperatingSystem; }
        }

        public static bool IsWow64RedirectionEnabled
        {
            get { return redirectionEnabled; }
        }

        public static void DisableRedirection()
        {
            if (Is64bitOS && !System.Environment.Is64BitProcess && redirectionEnabled)
            {
                // The flag turns false only when the kernel call succeeds; on failure it stays
                // true and no revert is attempted later.
                redirectionEnabled = !Wow64DisableWow64FsRedirection(out oldValue);
            }
        }

        public static void EnableRedirection()
        {
            if (!redirectionEnabled)
            {
                // If the revert fails, the flag stays false, so a later call retries with the same
                // saved value.
                redirectionEnabled = Wow64RevertWow64FsRedirection(oldValue);
            }
        }
    }
}
