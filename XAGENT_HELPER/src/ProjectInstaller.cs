/*
 * Registers the XAGENTHELPER Windows service for installer tools so that it runs as LocalSystem
 * and starts automatically. Its name matches the ServiceName the service sets.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace XAGENT_HELPER
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "XAGENTHELPER", StartType = ServiceStartMode.Automatic });
        }
    }
}
