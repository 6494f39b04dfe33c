/*
 * Writes timestamped text lines to one file per day, named yyyyMMdd.log, in a logs folder under
 * the application base directory, and deletes files older than 30 days. Both public writers end in
 * WriterLog, which opens the file in append mode with shared access for each line. Exception
 * entries are prefixed with the calling class, method and line number read from the stack trace.
 * Write failures are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace lanrilin.Controls
{
    public class Log
    {
        private static int _tempLogDay = 30;
        private static string _logDirectory = "logs";

        public static DateTime LastLogDate { get; set; }

        public static string LogDirectory { get { return AppDomain.CurrentDomain.BaseDirectory + _logDirectory + "\\"; } }

        /// <summary>
        /// 删除过期日志，长期开启的程序需每天调用
        /// </summary>
        public static void DeleteLog()
        {
            if (!Directory.Exists(LogDirectory))
            {
                Directory.CreateDirectory(LogDirectory);
            }
            else
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(LogDirectory);
                    FileInfo[] logFiles = dirInfo.GetFiles();
                    foreach (FileInfo file in logFiles)
                    {
                        // Reset to now before each comparison, so after the loop it holds the
                        // later of now and the last file's date.
                        LastLogDate = DateTime.Now;
                        // Every file name without its extension must parse as yyyyMMdd. Any other
                        // name throws FormatException, which stops the loop at that file and is
                        // logged. A file dated day D is deleted from D+30 onward.
                        var logDate = DateTime.ParseExact(file.Name.Substring(0, file.Name.LastIndexOf(".")), "yyyyMMdd", null);
                        LastLogDate = logDate > LastLogDate ? logDate : LastLogDate;
                        if (logDate.AddDays(_tempLogDay) <= DateTime.Today) file.Delete();
                    }
                }
                catch (Exception er)
                {
                    WriterLog("清除过期日志异常:" + er.Message);
                }
            }
            WriterNormalLog("清理过期日志文件");
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="log"></param>
        public static void WriterExceptionLog(string log)
        {
            StackTrace trace = new StackTrace(true);
            // Frame 1 is the method that called WriterExceptionLog. GetFileLineNumber returns 0
            // when no debug symbols are available.
            Type type = trace.GetFrame(1).GetMethod().DeclaringType;
            int lineNum = trace.GetFrame(1).GetFileLineNumber();
            string fn = trace.GetFrame(1).GetMethod().Name; 
            log = string.Concat("类:", type.FullName, "函数:", fn, "行:", lineNum, "中出现异常,异常信息如下:", log);
            WriterLog("异常:" + log);
        }

        /// <summary>
        /// 写运行日志
        /// </summary>
        /// <param name="log"></param>
        public static void WriterNormalLog(string log)
        {
            WriterLog(log);
        }

        /// <summary>
        /// 写运行日志
        /// </summary>
        /// <param name="log"></param>
        private static void WriterLog(string log)
        {
            FileStream fs = null;
            StreamWriter mysw = null;
            try
            {
                // The date in the file name is taken at each write, so entries move to a new file
                // at midnight. FileShare.ReadWrite lets other readers and writers keep the file
                // open.
                fs = new FileStream(LogDirectory + DateTime.Today.ToString("yyyyMMdd") + ".log", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                mysw = new StreamWriter(fs);
                mysw.WriteLine(DateTime.Now + ":" + log);
                mysw.Flush();
                mysw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                // On failure both streams are closed and the entry is dropped without rethrowing.
                if (mysw != null)
                {
                    mysw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
    }
}
