using System;
using Win = System.Windows.Forms;

/// <summary>
/// Derived tab control that can suppress redrawing of its parent during focus changes as long as a caller requests it.
/// </summary>
class RedrawSuppressingTabControl : Win.TabControl
{
    private const int WM_SETFOCUS = 0x0007;
    private const uint WM_SETREDRAW = 0x000B;

    /// <summary>
    /// Counts outstanding requests so nested ones balance; releasing never drops below zero.
    /// </summary>
    private int SuppressionRequests = 0;

    /// <summary>
    /// Returns whether redraw suppression is active.
    /// </summary>
    public bool IsRedrawSuppressed() { return SuppressionRequests > 0; }

    /// <summary>
    /// Allows external objects to request or release redraw suppression.
    /// </summary>
    public void SetRedrawSuppressed(bool suppress)
    {
        if (suppress) { ++SuppressionRequests; }
        else { SuppressionRequests = Math.Max(0, SuppressionRequests - 1); }
    }

    private class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
    }

    protected override void WndProc(ref Win.Message m)
    {
        if (m.Msg == WM_SETFOCUS && IsRedrawSuppressed())
        {
            // For WM_SETFOCUS, wParam is the window that lost focus, or zero if there is none.
            IntPtr hwnd = m.WParam;

            // Requires a parent, whose handle receives WM_SETREDRAW.
            if (hwnd != IntPtr.Zero)
            {
                // Stop the parent from redrawing and hide the tab control while the focus change is handled.
                NativeMethods.SendMessage(this.Parent.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
                this.Visible = false;

                // Hand the focus over asynchronously.
                Win.MethodInvoker trigger = delegate() { RestoreFocusAndRedraw(hwnd); };
                // BeginInvoke defers the hand-over until after this message, which base.WndProc
                // still processes. The deferred call gives focus back to the window from wParam.
                this.BeginInvoke(trigger);
            }
        }
        base.WndProc(ref m);
    }

    /// <summary>
    /// Undoes the WndProc step: restores focus to the given window, shows the control and
    /// re-enables drawing on the parent.
    /// </summary>
    private void RestoreFocusAndRedraw(IntPtr focusWindow)
    {
        NativeMethods.SetFocus(focusWindow);
        this.Visible = true;
        // Re-enable redrawing on the parent and repaint it.
        NativeMethods.SendMessage(this.Parent.Handle, WM_SETREDRAW, new IntPtr(-1), IntPtr.Zero);
        // Children are invalidated too, since nothing was painted while redraw was off.
        this.Parent.Invalidate(true);
    }
}
