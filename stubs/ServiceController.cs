/*
 * Stand-in for the Windows service manager behind System.ServiceProcess.ServiceController, which
 * Mono leaves unimplemented. The services are those that the "net" stand-in (stubs/bin/net) keeps:
 * one file per service in the temp folder's stubs-services, holding Running or Stopped. Start and
 * Stop go through "net start|stop NAME", as a service is started and stopped on Windows.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "stubs-services");

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                string file = Path.Combine(Folder, ServiceName);
                if (!File.Exists(file))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return File.ReadAllText(file).Trim() == "Running" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            return Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(f => new ServiceController(Path.GetFileName(f))).ToArray() : new ServiceController[0];
        }

        public void Start()
        {
            Net("start");
        }

        public void Stop()
        {
            Net("stop");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        private void Net(string verb)
        {
            var info = new ProcessStartInfo("net", verb + " \"" + ServiceName + "\"") { UseShellExecute = false };
            using (var process = Process.Start(info))
                process.WaitForExit();
        }
    }
}
