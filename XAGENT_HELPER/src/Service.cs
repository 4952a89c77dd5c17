using System.ServiceProcess;
using System.Timers;

namespace XAGENT_HELPER
{
    public class XAGENTHELPER : ServiceBase
    {
        private readonly Timer timer = new Timer(60000);

        public XAGENTHELPER()
        {
            ServiceName = "XAGENTHELPER";
            timer.Elapsed += (sender, e) => Check();
        }

        protected override void OnStart(string[] args)
        {
            Check();
            timer.Start();
        }

        protected override void OnStop()
        {
            timer.Stop();
        }

        // The agent is checked before the update: UpdateAvailable stops the agent and returns at
        // its first await, so a check after it would start the old agent during the download.
        private void Check()
        {
            AgentInfo.LoadConfig();
            AgentInfo.ensureAgentRunning();
            AgentInfo.UpdateAvailable();
        }
    }
}
