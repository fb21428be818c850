// Stand-in app server: hosts AppServerService on net.tcp://localhost:{port}/ until Enter or end of input.
using System;
using System.ServiceModel;
using KactusComBridge.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + args[0] + "/"));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), typeof(IAppServerService).Name);
            host.Open();
            Console.WriteLine("App server stand-in listening on " + host.BaseAddresses[0] + typeof(IAppServerService).Name);
            Console.ReadLine();
            host.Close();
        }
    }
}
