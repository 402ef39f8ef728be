/*
 * Registers the program as a Windows service that runs as LocalSystem and starts manually, with
 * its name and description read from application settings. The installer framework runs it because
 * of the RunInstaller attribute. After the service is installed, a WMI call on Win32_Service
 * changes it so that it may interact with the desktop.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
namespace FenveVo
{
    /// <summary>
    /// This attribute lets install tools find this class and run its Installers.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class PnSecMgrUtilInstaller : Installer
    {
        private ServiceInstaller m_serviceInstaller;
        private ServiceProcessInstaller m_processInstaller;

        string ServiceName;
        string ServiceDescription;

        public PnSecMgrUtilInstaller()
        {
            // Read once when the installer is built. The same name serves as service name, display
            // name and the key for the WMI lookup after install.
            ServiceName = FenveVo.Properties.Settings.Default.ServiceName;
            ServiceDescription = FenveVo.Properties.Settings.Default.ServiceDesc;


            m_serviceInstaller = new ServiceInstaller();
            m_processInstaller = new ServiceProcessInstaller();
            //set installer attributes
            m_processInstaller.Account = ServiceAccount.LocalSystem;
            // With the LocalSystem account, no username or password is needed.
            m_processInstaller.Password = null;
            m_processInstaller.Username = null;
            m_serviceInstaller.ServiceName = ServiceName;
            m_serviceInstaller.DisplayName = ServiceName;
            m_serviceInstaller.Description = ServiceDescription;
            m_serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Manual;
            // The change must wait until after install, because the Win32_Service object exists
            // only once the service is registered.
            m_serviceInstaller.AfterInstall += new InstallEventHandler(m_serviceInstaller_AfterInstall);
            Installers.Add(m_serviceInstaller);
            Installers.Add(m_processInstaller);
        }
        /// <summary>
        /// Runs after the service is installed.
        /// </summary>
        private void m_serviceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            ConnectionOptions connOptions = new ConnectionOptions();
            // Lets WMI act with the credentials of the user running the install.
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            ManagementScope managementScope = new ManagementScope("root\\CIMV2", connOptions);
            managementScope.Connect();

            //Service Object
            ManagementObject service = new ManagementObject(
                "Win32_Service.Name='" + ServiceName + "'");
            ManagementBaseObject inParam = service.GetMethodParameters("Change");
            // Only DesktopInteract is set; the other Change parameters are left unset.
            inParam["DesktopInteract"] = true;
            ManagementBaseObject outParam = service.InvokeMethod("Change", inParam, null);
        }
    }
}
