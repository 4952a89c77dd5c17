/*
 * Drives the XAGENTHELPER service end to end. Each test writes settings and version values to the
 * registry, calls OnStart by reflection, and then polls for the effects. A local HttpListener at
 * the configured BaseURL answers every request with three bytes and the current status code.
 * Dispose stops the service, closes the listener and kills any XAgent process, so the next test
 * starts without a running agent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using XAGENT_HELPER;
using Xunit;

namespace Tests
{
    public class HelperTests : IDisposable
    {
        static readonly byte[] Served = { 1, 2, 3 };
        readonly HttpListener listener = new HttpListener();
        readonly XAGENTHELPER service = new XAGENTHELPER();
        readonly string logs = Folders.NewRoot();
        int status = 200;

        static HelperTests()
        {
            // This is set in the static constructor so that Mono keeps its registry in a new
            // temporary folder before any test touches the registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        public HelperTests()
        {
            listener.Prefixes.Add("http://127.0.0.1:18731/");
            listener.Start();
            // The status field is read on each request, so a test can change it before calling
            // Start. The loop ends when GetContext throws after Dispose closes the listener.
            Task.Run(() => { while (true) { var c = listener.GetContext(); c.Response.StatusCode = status; c.Response.OutputStream.Write(Served, 0, Served.Length); c.Response.Close(); } });
        }

        public void Dispose()
        {
            Call("OnStop");
            listener.Close();
            Thread.Sleep(1000); // lets the stand-in net calls finish
            foreach (var agent in Process.GetProcessesByName("XAgent")) agent.Kill();
            WaitFor(() => !Process.GetProcessesByName("XAgent").Any()); // until reaped, as Mono lists the dead too
        }

        /// <summary>
        /// OnStart and OnStop are protected, so they are found among the instance's non-public
        /// methods and invoked by reflection.
        /// </summary>
        void Call(string method, params object[] args) => typeof(XAGENTHELPER).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);

        static RegistryKey Key(string path) => Registry.LocalMachine.CreateSubKey(@"Software\DRABEVEL\" + path);

        void Start(string installed, string available)
        {
            var softw = Registry.LocalMachine.CreateSubKey(@"Software\DRABEVEL");
            softw.SetValue("XNumber", "X0001");
            softw.SetValue("BaseURL", "http://127.0.0.1:18731");
            softw.Close(); // saves it for LoadConfig, which opens it as Software\DRABEVEL\
            Key("XAGENT").SetValue("SetupPerformed", "True");
            // Deleting both version subkeys means each test begins with only the versions it
            // passes in; a null argument leaves that value absent.
            Key("XAGENT").DeleteSubKeyTree("Versions", false);
            Key("XAGENT").DeleteSubKeyTree("AvailableVersions", false);
            if (installed != null) Key(@"XAGENT\Versions").SetValue("XAgent", installed);
            if (available != null) Key(@"XAGENT\AvailableVersions").SetValue("XAgent", available);
            // Passes null as the args array of OnStart.
            Call("OnStart", new object[] { null });
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls up to 100 times at 100 ms each, about ten seconds in all. An IOException, such
            // as a file still being written, counts as not done, and the final assert fails the
            // test on timeout.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                try { if (done()) return; } catch (IOException) { }
            Assert.True(done());
        }

        bool Logged(string pattern) => Directory.GetFiles(logs, pattern).Any();

        [Fact]
        public void NewVersionIsDownloadedAndRecorded()
        {
            Start("1.0.0.0", "1.0.0.1");
            // Both conditions must hold: the installed version has been rewritten and the
            // downloaded file has the served bytes.
            WaitFor(() => (string)Key(@"XAGENT\Versions").GetValue("XAgent") == "1.0.0.1" && File.ReadAllBytes("C:/Tech/XAGENT/XAgent.exe").SequenceEqual(Served));
            Assert.True(Logged("Helper_Update Found_*") && Logged("Helper_Updating_*"));
        }

        [Fact]
        public void MissingVersionKeysAreCreatedAndNothingIsDownloaded()
        {
            Start(null, null);
            Assert.Equal("0.0.0.0", Key(@"XAGENT\Versions").GetValue("XAgent"));
            Assert.Equal("0.0.0.0", Key(@"XAGENT\AvailableVersions").GetValue("XAgent"));
            Assert.False(Logged("Helper_Update Found_*") || File.Exists("C:/Tech/XAGENT/XAgent.exe"));
        }

        [Fact]
        public void FailedDownloadIsLoggedAndNotRecorded()
        {
            status = 404;
            Start("1.0.0.0", "1.0.0.1");
            WaitFor(() => Logged("Helper_error_*") && Logged("DownloadError_*"));
            // The extra half second after the error logs appear lets any late version write land
            // before checking that the version stayed 1.0.0.0.
            Thread.Sleep(500);
            Assert.Equal("1.0.0.0", Key(@"XAGENT\Versions").GetValue("XAgent"));
        }

        [Fact]
        public void StoppedAgentIsStarted()
        {
            // With installed and available versions equal, the test only waits for an XAgent
            // process to appear.
            Start("1.0.0.0", "1.0.0.0");
            WaitFor(() => Process.GetProcessesByName("XAgent").Any());
        }
    }
}
