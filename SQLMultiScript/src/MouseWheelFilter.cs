using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// Forwards mouse wheel messages to the window located under the mouse pointer.
/// </summary>
sealed class MouseWheelFilter : IMessageFilter
{
    #region Imports

    [DllImport("user32.dll")] private static extern IntPtr WindowFromPoint([In] NativePoint pt);
    [DllImport("user32.dll")] public static extern int SendMessage(IntPtr hWnd, uint wMsg, IntPtr wParam, IntPtr lParam);

    private struct NativePoint
    {
        public int X;
        public int Y;
    }

    private uint LowWord(IntPtr p)
    {
        return (uint)(p.ToInt64() & 0xFFFFL);
    }

    private uint HighWord(IntPtr p)
    {
        return (uint)((p.ToInt64() & 0xFFFF0000L) >>  16);
    }

    #endregion

    public bool PreFilterMessage(ref Message m)
    {
        // 0x020A is WM_MOUSEWHEEL. Its lParam carries the pointer's screen position, x in the low
        // word and y in the high word. Both are signed: a monitor left of or above the primary one
        // gives negative values.
        if (m.Msg == 0x020A)
        {
            // Mouse wheel event passed as message. Determine the window this mouse event is actually intended for.
            uint xp = LowWord(m.LParam);
            uint yp = HighWord(m.LParam);
            IntPtr targetWindow = WindowFromPoint(new NativePoint { X = (short)xp, Y = (short)yp });

            // Forward the message to that window.
            if (targetWindow != IntPtr.Zero) { SendMessage(targetWindow, (uint)m.Msg, m.WParam, m.LParam); }

            // Returning true swallows the original message, even when no window lies under the
            // pointer. SendMessage calls the target directly without passing this filter, so there
            // is no loop.
            return true;
        }
        return false;
    }
}
