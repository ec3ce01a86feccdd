/*
 * Declares user32 calls for finding child windows and replacing a window's procedure, with
 * CallWindowProc to pass messages on to the previous procedure.
 */
using System;
using System.Runtime.InteropServices;

namespace WeltaTo.ImageConnect
{
    public static class NativeMethods
    {
        [DllImport("user32", EntryPoint = "FindWindowEx", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newProc);

        /// <summary>
        /// Overload that marshals a WinProc delegate as a function pointer; the caller must keep
        /// the delegate referenced while it is installed.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, WinProc newProc);



        [DllImport("user32", EntryPoint = "CallWindowProc")]
        public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int Msg, IntPtr wParam,
            IntPtr lParam);

        public delegate IntPtr WinProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    }
    enum MouseMessages
    {
        /// <summary>
        /// Win32 mouse-move message value, for matching Msg inside a WinProc.
        /// </summary>
        WM_MOUSEMOVE = 0x0200
    }
}
