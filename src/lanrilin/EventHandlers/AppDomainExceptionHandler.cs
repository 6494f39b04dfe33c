/*
 * Logs the message of an exception that no code in the application domain caught, and does nothing
 * else with it.
 */
using System;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class AppDomainExceptionHandler
    {
        public static void DoAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.WriterNormalLog($"AppDomainExceptionHandler: DoAppDomainException => {(e.ExceptionObject as Exception).Message}");
        }
    }
}
