using System;
using System.IO;
using System.Windows.Forms;

namespace EMLoggerOp
{
    /// <summary>
    /// Appends each message as one line, time first, to a daily text file of its own kind in the
    /// Log folder under the startup path. A failed write is dropped and never reaches the caller.
    /// </summary>
    public static class EMLogger
    {
        private static readonly object logLocker = new object();

        public static void LogException(string msg)
        {
            LogException(msg, false);
        }
        /// <summary>
        /// bDebugLog also writes the line into the debug log, so the debug trace shows where a
        /// transfer broke.
        /// </summary>
        public static void LogException(string msg, bool bDebugLog)
        {
            WriteLog("Exception", msg);
            if (bDebugLog)
                WriteLog("Debug", msg);
        }
        public static void LogDebugInfo(string msg)
        {
            WriteLog("Debug", msg);
        }
        public static void LogInfoSystemOperation(string msg)
        {
            WriteLog("SystemOperation", msg);
        }
        public static void LogMachineInfo(string msg)
        {
            WriteLog("MachineInfo", msg);
        }
        public static void LogKernerlException(string msg)
        {
            WriteLog("KernelException", msg);
        }
        private static void WriteLog(string strKind, string msg)
        {
            lock (logLocker)
            {
                try
                {
                    DateTime dtNow = DateTime.Now;
                    string strLogDir = Path.Combine(Application.StartupPath, "Log");
                    Directory.CreateDirectory(strLogDir);
                    string strLogFile = Path.Combine(strLogDir, strKind + "_" + dtNow.ToString("yyyyMMdd") + ".txt");
                    File.AppendAllText(strLogFile, dtNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
