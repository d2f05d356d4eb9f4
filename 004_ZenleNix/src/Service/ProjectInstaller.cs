using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ZenleNix.Service
{
    /// <summary>
    /// Run by ManagedInstallerClass.InstallHelper (DORLADEX.exe /install and /uninstall): registers
    /// the service under WebProService's name, started automatically as LocalSystem.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            var processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            var serviceInstaller = new ServiceInstaller();
            using (var service = new WebProService())
            {
                serviceInstaller.ServiceName = service.ServiceName;
            }
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
