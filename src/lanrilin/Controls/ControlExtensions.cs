/*
 * Runs an action on a WinForms control's UI thread: directly when already on it, queued through
 * BeginInvoke from other threads, and dropped silently when the control has no handle or is being
 * disposed.
 */
using System;
using System.Windows.Forms;

namespace lanrilin.Controls
{
    public static class ControlExtensions
    {
        public static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.Disposing || control.IsDisposed || !control.IsHandleCreated)
            {
                return;
            }
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
