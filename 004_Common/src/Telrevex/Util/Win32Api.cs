/*
 * Brings a window to the foreground through User32 P/Invoke calls. If the window's placement shows
 * it is not in the normal state, it is first restored with SetWindowPlacement and then given
 * focus.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrevex.Util
{
    /// <summary>
    /// 引导程序到前台
    /// </summary>
    public class Win32Api
    {
        //显示
        private const int SW_HIDE = 0;
        /// <summary>
        /// showCmd values matching the Win32 SW_ constants. Only SW_SHOWNORMAL and SW_RESTORE are
        /// read by SetFrontWindow.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        /// <summary>
        /// Sequential layout keeps the fields in the native WINDOWPLACEMENT order, so the struct
        /// can be passed by reference to User32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            /// <summary>
            /// This must hold the struct size in bytes before GetWindowPlacement is called.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINTAPI ptMinPosition;
            public POINTAPI ptMaxPosition;
            public RECT rcNormalPosition;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct POINTAPI
        {
            public int x;
            public int y;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Returns IntPtr.Zero when no window matches, and SetFrontWindow then does nothing.
        /// </summary>
        [DllImport("User32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("User32", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32", EntryPoint = "SetWindowPlacement")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        [DllImport("User32", EntryPoint = "GetWindowPlacement")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);


        public static void SetFrontWindow(IntPtr hWnd)
        {
            if (hWnd != IntPtr.Zero)
            {
                WINDOWPLACEMENT lpwndpl = new WINDOWPLACEMENT();
                // The size is 44 bytes: three 4-byte ints, two 8-byte points and a 16-byte
                // rectangle.
                lpwndpl.length = System.Runtime.InteropServices.Marshal.SizeOf(lpwndpl);
                //取得句柄的编排方式。
                Win32Api.GetWindowPlacement(hWnd, ref lpwndpl);
                //窗体是否因最小化失去焦点。
                if (lpwndpl.showCmd != SW_SHOWNORMAL)
                {
                    // Any other state, such as minimized (2) or maximized (3), is switched to
                    // SW_RESTORE. The window then returns to its normal position before it takes
                    // the foreground.
                    lpwndpl.showCmd = SW_RESTORE;
                    Win32Api.SetWindowPlacement(hWnd, ref lpwndpl);
                    Win32Api.SetForegroundWindow(hWnd);
                }
                else
                {
                    Win32Api.SetForegroundWindow(hWnd);
                }
            }
        }
    }
}
