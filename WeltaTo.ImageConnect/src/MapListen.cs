using System;
using System.Collections.Concurrent;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using log4net;

namespace WeltaTo.ImageConnect
{
    public class MapListenEventArgs : EventArgs
    {
        public int MouseX { get; set; }
        public int MouseY { get; set; }
    }

    public class MapListen
    {
        // arcMap windproc
        private const int GWL_WNDPROC = -4;

        // win api setWindowLong returns the old WND prov hook
        private IntPtr oldWndProc = IntPtr.Zero;

        // my new overloaded WNDproc
        private NativeMethods.WinProc newWinProc = null;

        BlockingCollection<MapListenEventArgs> queue;
        IntPtr hWnd;

        // listen to the mouse over the document's active view (the map display), queueing each move
        public MapListen(IMxDocument document, BlockingCollection<MapListenEventArgs> queue)
        {
            this.queue = queue;
            this.hWnd = new IntPtr(document.ActiveView.ScreenDisplay.hWnd);
        }

        // start getting all the mouse click events
        public void StartMouseListening()
        {
            newWinProc = new NativeMethods.WinProc(OverrideWndProc);
            IntPtr old = new IntPtr(NativeMethods.SetWindowLong(hWnd, GWL_WNDPROC, newWinProc));

            if (oldWndProc == IntPtr.Zero)
            {
                oldWndProc = old;
            }
        }

        public void EndMouseListening()
        {
            if (oldWndProc != IntPtr.Zero)
            {
                NativeMethods.SetWindowLong(hWnd, GWL_WNDPROC, (int)this.oldWndProc);
            }
        }

        // override of the win proc intercepting the mouse messages, place any intercept logic in this method
        public IntPtr OverrideWndProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
        {
            if (Msg == (int)MouseMessages.WM_MOUSEMOVE && queue != null)
            {
                uint xy = (uint)(IntPtr.Size == 8 ? lParam.ToInt64() : lParam.ToInt32());
                int mouseX = (short)xy;
                int mouseY = (short)(xy >> 16);

                var args = new MapListenEventArgs()
                {
                    MouseX = mouseX,
                    MouseY = mouseY
                };

                queue.TryAdd(args);
            }

            // callwindowproc is a win api. use this to call origina win proc, so event delegates will fire :), ie the standard handling of a mouse event..
            return NativeMethods.CallWindowProc(oldWndProc, hWnd, Msg, wParam, lParam);
        }
    }
}
