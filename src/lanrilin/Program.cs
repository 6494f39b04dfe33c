using System;
using System.Windows.Forms;
using lanrilin.Controls;
using lanrilin.EventHandlers;

namespace lanrilin
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += AppDomainExceptionHandler.DoAppDomainException;
            Application.ThreadException += ApplicationThreadExceptionHandler.DoApplicationThreadException;
            Application.ApplicationExit += ApplicationExitHandler.DoApplicationExit;
            Log.DeleteLog();
            SQLiteHelper.OpenDatabase();
            CefHelper.InitCef();
            Application.EnableVisualStyles();
            Application.Run(new FormShow());
        }
    }
}
