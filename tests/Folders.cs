/*
 * Gives each test a fresh temporary working directory, optionally with the log folder already
 * created. Test parallelization is disabled because the working directory is shared by the whole
 * process.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Folders
    {
        // A fresh working directory; with MONO_IOMAP=all, C:\Tech\XAGENT\LOGS\ lands under it.
        public static string NewRoot(bool withLogs = true)
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            return withLogs ? Directory.CreateDirectory("C:/Tech/XAGENT/LOGS").FullName : null;
        }
    }
}
