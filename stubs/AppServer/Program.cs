// Stand-in app server: hosts AppServerService on net.tcp://localhost:{port}/ until Enter or end of input.
using System;
using System.ServiceModel;
using KactusComBridge.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost Host(int port)
        {
            var host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + port + "/"));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), typeof(IAppServerService).Name);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var host = Host(int.Parse(args[0]));
            Console.WriteLine("App server stand-in listening on " + host.BaseAddresses[0] + typeof(IAppServerService).Name);
            Console.ReadLine();
            host.Close();
        }
    }
}
