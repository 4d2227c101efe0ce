using System;
using System.IO;

namespace Pdfcore.Src.Log
{
    /// <summary>
    /// Appends time-stamped lines to Pdfcore.log in the system temp folder.
    /// </summary>
    static class KLog
    {
        private static readonly object s_lock = new object();

        public static void WriteLog(string strLog)
        {
            lock (s_lock)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "Pdfcore.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + strLog + Environment.NewLine);
            }
        }
    }
}
