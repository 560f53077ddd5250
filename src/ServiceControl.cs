/*
 * Starts, stops and looks up Windows services by name through ServiceController, blocking until a
 * requested state change finishes.
 */
using System;
using System.ServiceProcess;

namespace CustomAction
{
    class ServiceControl
    {
        public ServiceControl() { }

        public void startService(String serviceName)
        {
            ServiceController serviceNameClass = new ServiceController(serviceName);
            // Only a fully stopped service is started; pending or paused services are left alone
            // and the call returns at once.
            if (serviceNameClass.Status == ServiceControllerStatus.Stopped)
            {
                serviceNameClass.Start();
                // Without a timeout this blocks until Running is reached.
                serviceNameClass.WaitForStatus(ServiceControllerStatus.Running);
            }
        }

        public void stopService(String serviceName)
        {
            ServiceController serviceNameClass = new ServiceController(serviceName);
            // Paused or pending services are not stopped.
            if (serviceNameClass.Status == ServiceControllerStatus.Running)
            {
                serviceNameClass.Stop();
                serviceNameClass.WaitForStatus(ServiceControllerStatus.Stopped);
            }

        }

        public Boolean ServiceIsExisted(String serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // The match is exact and case-sensitive on ServiceName, so a display name never
                // matches.
                if (s.ServiceName == serviceName)
                    return true;
            }
            return false;
        }
    }
}
