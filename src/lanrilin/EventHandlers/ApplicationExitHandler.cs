/*
 * On application exit, logs the event and then kills the current process, so it ends at once
 * instead of finishing a normal shutdown.
 */
using System;
using System.Diagnostics;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ApplicationExitHandler
    {
        public static void DoApplicationExit(object sender, EventArgs e)
        {
            Log.WriterNormalLog($"ApplicationExitHandler: DoApplicationExit");
            Process.GetCurrentProcess().Kill();
        }
    }
}
