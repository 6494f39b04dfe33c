/*
 * Logs the message of an exception raised on a Windows Forms UI thread that no code handled; the
 * exception is not rethrown.
 */
using System;
using System.Threading;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ApplicationThreadExceptionHandler
    {
        public static void DoApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log.WriterNormalLog($"ApplicationThreadExceptionHandler: DoApplicationThreadException => {e.Exception.Message}");
        }
    }
}
