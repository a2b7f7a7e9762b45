/*
 * Appends timestamped lines to TraceLog.txt or ErrorLog.txt in the application's startup folder.
 * Every public method goes through WriteLog, which serializes writes with one lock and drops any
 * failure to write.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WELMERIA.Utilities
{
    public static class Logger
    {
        private static readonly object m_objLock = new object();

        public static void TraceLog(string p_strMessage, string p_strSource)
        {
            WriteLog("TraceLog.txt", p_strMessage, p_strSource);
        }

        public static void ErrorLog(Exception p_exError)
        {
            // A null exception throws here, outside WriteLog's try, because Message is read before
            // the call.
            WriteLog("ErrorLog.txt", p_exError.Message + " Trace Exception : " + p_exError.StackTrace, p_exError.Source);
        }

        public static void ErrorLog(string p_strMessage, string p_strSource)
        {
            WriteLog("ErrorLog.txt", p_strMessage, p_strSource);
        }

        private static void WriteLog(string p_strFileName, string p_strMessage, string p_strSource)
        {
            try
            {
                // The lock keeps lines from different threads of this process from interleaving,
                // but it does not coordinate other processes writing the same file.
                lock (m_objLock)
                {
                    File.AppendAllText(Path.Combine(Application.StartupPath, p_strFileName),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + p_strMessage + " (" + p_strSource + ")" + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that can't be written must not break the caller.
            }
        }
    }
}
