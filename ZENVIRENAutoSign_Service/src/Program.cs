using System.ServiceProcess;

namespace ZENVIRENAutoSign_Service
{
    static class Program
    {
        static void Main()
        {
            // Run blocks until the service control manager stops the service.
            ServiceBase.Run(new MainService());
        }
    }
}
