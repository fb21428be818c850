// Does a COM client's part: creates the proxy and calls it through its interfaces.
// Usage: Example.exe host port user password
using System;
using KactusComBridge;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Main expects four arguments in the order host, port, user, password; with fewer,
            // reading a missing one throws IndexOutOfRangeException.
            var proxy = new AppServerComProxy();
            // Both variables refer to the one proxy object, seen through the bridge's own
            // interface and through Midas.IAppServer.
            IAppServerComProxy client = proxy;
            Midas.IAppServer provider = proxy;

            // The server address is set before the login and before every later call.
            client.Set_Appserver(args[0], args[1]);
            object output;
            string error;
            // A result of 1 is a failed login, with the reason in error.
            if (client.ProgramLogin(new object[] { args[2], args[3] }, out output, out error) == 1)
            {
                Console.WriteLine("Login failed: " + error);
                proxy.Dispose();
                return;
            }
            Console.WriteLine("Logged in: " + string.Join(",", (object[])output));
            Console.WriteLine("Server date: " + client.BuscarFechaServidor());

            int records;
            // A single value, not an array, is passed as the query parameters.
            object parameters = "2026";
            object ownerData = null;
            var packet = (byte[])provider.AS_GetRecords("dspEmployees", -1, out records, 0, "select * from employees where year = :year", ref parameters, ref ownerData);
            Console.WriteLine("Records: " + records + ", packet: " + System.Text.Encoding.UTF8.GetString(packet));
            Console.WriteLine("Providers: " + provider.AS_GetProviderNames());

            // Generic gives back a count as its result and an array in output.
            int result = client.Generic(new object[] { "a", "b", "c" }, out output);
            Console.WriteLine("Generic: " + result + ", " + string.Join(",", (object[])output));
            proxy.Dispose();
        }
    }
}
