/*
 * Checks XPLogs output in the log folder. A message file holds its content and carries a timestamp
 * in its name. An error file holds the message, a line marker and the stack trace. Logging throws
 * when the folder is missing.
 */
using System;
using System.IO;
using Xposé;
using Xunit;

namespace Tests
{
    public class XPLogsTests
    {
        [Fact]
        public void LogMessageWritesContentUnderItsName()
        {
            var logs = Folders.NewRoot();
            XPLogs.LogMessage("Started", "hello");
            var file = Assert.Single(Directory.GetFiles(logs));
            // The characters from index 14 of the file name are parsed as a yyyyMMddHHmmss stamp,
            // which must fall within five seconds of now.
            var stamp = DateTime.ParseExact(Path.GetFileNameWithoutExtension(file).Substring(14), "yyyyMMddHHmmss", null);
            Assert.True(Math.Abs((DateTime.Now - stamp).TotalSeconds) < 5);
            Assert.Equal("hello", File.ReadAllText(file));
        }

        [Fact]
        public void LogErrorWritesMessageLineAndStackTrace()
        {
            var logs = Folders.NewRoot();
            try { throw new InvalidOperationException("boom"); }
            catch (Exception ex) { XPLogs.LogError(ex); }
            var file = Assert.Single(Directory.GetFiles(logs, "Expose_error_*.txt"));
            var text = File.ReadAllText(file);
            Assert.StartsWith("boom\r\nXPOSE.cs Line:\r\n", text);
            Assert.Contains("StackTrace:\r\n  at Tests.XPLogsTests", text);
        }

        [Fact]
        public void LogMessageWithoutLogFolderThrows()
        {
            Folders.NewRoot(false);
            Assert.Throws<DirectoryNotFoundException>(() => XPLogs.LogMessage("x"));
        }
    }
}
