/*
 * Keeps a Windows service named XAgent updated and running, using settings kept in the
 * machine-wide registry. LoadConfig fills the static fields from the registry, and UpdateAvailable
 * relies on the version fields it sets. When the installed and available versions differ,
 * UpdateAvailable stops the service, downloads the executable from BaseURL, restarts the service
 * and records the new version only if the download succeeded. ensureAgentRunning starts the
 * service when no XAgent process exists. Logs go to timestamped text files in a fixed folder.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace XAGENT_HELPER
{
    public static class AgentInfo
    {
        public static string XNumber { get; set; }
        /// <summary>
        /// Default address, replaced by the registry's BaseURL value when LoadConfig finds one.
        /// </summary>
        public static string BaseURL = "https://downloads.example";
        public static string AgentDirectory = @"C:\Tech\XAGENT\";
        /// <summary>
        /// Built once at type initialization, so later changes to AgentDirectory do not change it;
        /// the log methods below use their own fixed path.
        /// </summary>
        public static string LogsDirectory = AgentDirectory + @"LOGS\";
        public static string clientGuid { get; set; }
        public static string agentVersion { get; set; }
        public static string agentVersionA { get; set; }
        public static string setupPerformed { get; set; }

        /// <summary>
        /// The file name has a timestamp down to the second, so two calls with the same filename in
        /// one second overwrite each other.
        /// </summary>
        public static void LogMessage(string filename, string content = "")
        {
            File.WriteAllText($@"C:\Tech\XAGENT\LOGS\Helper_{filename}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.txt", content);
        }

        public static void LogError(Exception ex)
        {
            // Frame 0 is where the exception was thrown; its line number is 0 without debug
            // symbols, and it is empty when there is no frame.
            var frame = new StackTrace(ex, true).GetFrame(0);
            var line = frame?.GetFileLineNumber();

            File.WriteAllText($@"C:\Tech\XAGENT\LOGS\Helper_error_{DateTime.Now.ToString("yyyyMMddHHmmss")}.txt", $"{ex.Message}\r\nXAGENTHELPER.cs Line:\r\n{line}\r\nStackTrace:\r\n{ex.StackTrace}");
        }

        public static void LoadConfig()
        {
            try
            {
                // Opens the 64-bit view so a 32-bit process reads the same keys.
                var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var softw64 = registryKey.OpenSubKey(@"Software\DRABEVEL\");
                var agent64 = registryKey.OpenSubKey(@"Software\DRABEVEL\XAGENT");

                // XNumber is required: if the value is missing, ToString throws, the remaining
                // steps are skipped, and the error is logged.
                XNumber = softw64.GetValue("XNumber").ToString();
                // Falls back to the current BaseURL when the registry has no value.
                BaseURL = softw64.GetValue("BaseURL", BaseURL).ToString();

                var version64 = registryKey.OpenSubKey(@"Software\DRABEVEL\XAGENT\Versions", true);
                if (version64 == null) version64 = registryKey.CreateSubKey(@"Software\DRABEVEL\XAGENT\Versions");
                if (version64.GetValue("XAgent") == null) version64.SetValue("XAgent", "0.0.0.0");
                agentVersion = version64.GetValue("XAgent").ToString();

                var versionA64 = registryKey.OpenSubKey(@"Software\DRABEVEL\XAGENT\AvailableVersions", true);
                if (versionA64 == null)
                    versionA64 = registryKey.CreateSubKey(@"Software\DRABEVEL\XAGENT\AvailableVersions");
                // Defaults the available version to the installed one, so no update starts until
                // something writes a different value.
                if (versionA64.GetValue("XAgent") == null) versionA64.SetValue("XAgent", agentVersion);
                agentVersionA = versionA64.GetValue("XAgent").ToString();

                // Read last, so a missing value here fails after the version keys have already
                // been created.
                setupPerformed = agent64.GetValue("SetupPerformed").ToString();
                softw64.Close(); agent64.Close(); version64.Close(); versionA64.Close();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// As async void, callers can't await it; its failures are only logged here.
        /// </summary>
        public static async void UpdateAvailable()
        {
            try
            {
                if (agentVersion != agentVersionA)
                {
                    LogMessage("Update Found", "Current Version: " + agentVersion + " New Version: " + agentVersionA);

                    // Waits for the stop so the executable isn't locked when it is overwritten.
                    Process.Start("net", "stop XAgent").WaitForExit();
                    LogMessage("Updating", "Download from " + BaseURL + "/XAgent.exe to C:\\Tech\\XAGENT\\XAgent.exe");

                    var url = BaseURL + "/XAgent.exe";
                    var filePath = @"C:\Tech\XAGENT\XAgent.exe";

                    using (var client = new HttpClient())
                    {
                        try
                        {
                            var response = await client.GetAsync(url);
                            response.EnsureSuccessStatusCode();

                            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await response.Content.CopyToAsync(fs);
                            }
                        }
                        catch (Exception ex)
                        {
                            AgentInfo.LogError(ex);
                        }
                    }
                    var downloaded = await WebHelper.downloadFile(BaseURL + "/XAgent.exe", @"C:\Tech\XAGENT\XAgent.exe");

                    // The service restarts whatever the result; the version is recorded only after
                    // a successful download, so a failed one is retried on the next check.
                    Process.Start("net", "start XAgent");
                    if (!downloaded) return;

                    var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var version64 = registryKey.OpenSubKey(@"Software\DRABEVEL\XAGENT\Versions", true);
                    if (version64 == null)
                        version64 = registryKey.CreateSubKey(@"Software\DRABEVEL\XAGENT\Versions");
                    // After this, both versions match and no update runs until the available
                    // version changes.
                    version64.SetValue("XAgent", agentVersionA);
                    version64.Close();

                    agentVersion = agentVersionA;
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        public static void ensureAgentRunning()
        {
            try
            {
                // Checks by process name, not service state.
                if (Process.GetProcessesByName("XAgent").Length == 0)
                {
                    Process.Start("net", "start XAgent");

                }

            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }
    }

    public static class WebHelper
    {
        /// <summary>
        /// Returns false after writing a DownloadError log on any failure, and true otherwise; the
        /// target file is truncated once a success status arrives.
        /// </summary>
        public static async Task<bool> downloadFile(string url, string filePath)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await response.Content.CopyToAsync(fs);
                    }
                }
                catch (Exception ex)
                {
                    var frame = new StackTrace(ex, true).GetFrame(0);
                    var line = frame?.GetFileLineNumber();

                    File.WriteAllText($@"C:\Tech\XAGENT\LOGS\DownloadError_{DateTime.Now.ToString("yyyyMMddHHmmss")}.txt", $"{ex.Message}\r\nWebHelper.cs Line:\r\n{line}\r\nStackTrace:\r\n{ex.StackTrace}");
                    return false;
                }
            }
            return true;
        }
    }

    static class Program
    {
        
        static void Main()
        {
            // Blocks while the service runs.
            ServiceBase.Run(new XAGENTHELPER());
        }
    }
}
