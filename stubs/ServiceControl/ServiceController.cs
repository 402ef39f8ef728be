// Stand-in for the Windows service control manager's ServiceController, which Mono does not
// provide on Linux. It controls the service as Debian's mono-service runs it: the service's
// executable is SHARESCAN_SERVICE_EXE, or FenveVo.exe beside this assembly; its lock file is
// ServiceName.lock in the temporary folder, and holds the service's process id while it runs.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        public string MachineName { get; set; }

        public string ServiceName { get; set; }

        private string LockFile
        {
            get { return Path.Combine(Path.GetTempPath(), ServiceName + ".lock"); }
        }

        public ServiceControllerStatus Status
        {
            get { return File.Exists(LockFile) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void Refresh()
        {
        }

        /// <summary>Runs the service under mono-service, handing it args; it waits until the service runs.</summary>
        public void Start(string[] args)
        {
            string exe = Environment.GetEnvironmentVariable("SHARESCAN_SERVICE_EXE");
            if (string.IsNullOrEmpty(exe)) exe = Path.Combine(Path.GetDirectoryName(typeof(ServiceController).Assembly.Location), "FenveVo.exe");
            using (Process service = Process.Start("mono-service", "-l:" + LockFile + " -d:" + Path.GetDirectoryName(exe) + " " + exe + " " + string.Join(" ", args)))
            {
                service.WaitForExit();
                if (service.ExitCode != 0) throw new InvalidOperationException("mono-service could not start " + exe);
            }
            for (int i = 0; i < 50 && Status != ServiceControllerStatus.Running; i++) Thread.Sleep(100);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end) throw new TimeoutException(ServiceName + " did not reach " + desiredStatus);
                Thread.Sleep(100);
            }
        }

        /// <summary>Asks the service to stop, as SIGTERM does under mono-service.</summary>
        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped) throw new InvalidOperationException(ServiceName + " is not running");
            Process.Start("kill", "-TERM " + File.ReadAllText(LockFile).Trim()).WaitForExit();
        }
    }
}
