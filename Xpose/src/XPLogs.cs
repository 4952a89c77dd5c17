/*
 * Writes diagnostics to a fixed log folder as separate text files, one new file per call, each
 * named with a timestamp to the second.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Xposé
{
    public static class XPLogs
    {
        public static void LogError(Exception ex)
        {
            StackFrame stackFrame = new StackTrace(ex, true).GetFrame(0);
            // The frame is null when the exception has no frames, so line is null and prints
            // empty.
            int? line = stackFrame?.GetFileLineNumber();
            string logFile = string.Format("C:\\Tech\\XAGENT\\LOGS\\Expose_error_{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmss"));

            // WriteAllText overwrites, so two errors in the same second keep only the last.
            System.IO.File.WriteAllText(logFile, ex.Message + "\r\nXPOSE.cs Line:\r\n" + line + "\r\nStackTrace:\r\n" + ex.StackTrace);
            
        }
        public static void LogMessage(string filename, string content = "")
        {
            string logFile = string.Format("C:\\Tech\\XAGENT\\LOGS\\XPOSE_{0}_{1}.txt", filename, DateTime.Now.ToString("yyyyMMddHHmmss"));
            System.IO.File.WriteAllText(logFile, content);
        }
    }
}
