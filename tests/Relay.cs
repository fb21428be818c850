using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KactusComBridge.Tests
{
    // Forwards each connection made to its port on to the app server's port, so that a test can
    // lose every open connection at once: Mono's ServiceHost.Abort does not always close them.
    public sealed class Relay : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> open = new List<TcpClient>();

        public int Port { get; private set; }

        public Relay(int target)
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var server = new TcpClient("localhost", target);
                    lock (open)
                        open.AddRange(new[] { client, server });
                    Forward(client, server);
                    Forward(server, client);
                }
            });
        }

        private static void Forward(TcpClient from, TcpClient to)
        {
            from.GetStream().CopyToAsync(to.GetStream()).ContinueWith(t => { from.Close(); to.Close(); });
        }

        public void Cut()
        {
            lock (open)
            {
                open.ForEach(c => c.Close());
                open.Clear();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            Cut();
        }
    }
}
