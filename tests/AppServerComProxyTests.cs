using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KactusComBridge.ServiceReference;
using Xunit;

namespace KactusComBridge.Tests
{
    // Each test hosts the stand-in app server on its own port, behind a relay that can lose the
    // connections, and calls the proxy as a COM client does: Set_Appserver with host and port,
    // then a login as "ana".
    public class AppServerComProxyTests : IDisposable
    {
        /// <summary>
        /// Text expected in the COMException message when a call fails from a lost connection; the
        /// tests find it after the exception's type name or at the end of the message.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int port;
        private readonly ServiceHost host;
        private readonly Relay relay;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own proxy;
        /// client and provider are this same object seen through two interfaces.
        /// </summary>
        private readonly AppServerComProxy proxy = new AppServerComProxy();
        private readonly IAppServerComProxy client;
        private readonly Midas.IAppServer provider;

        public AppServerComProxyTests()
        {
            // New ports are tried until the host opens, and the relay made for a failed try is
            // disposed so its listener is not left open.
            while (true)
            {
                int serverPort = FreePort();
                relay = new Relay(serverPort);
                port = relay.Port;
                // The server listens behind the relay but answers to the address that clients use.
                host = new ServiceHost(typeof(AppServer.AppServerService));
                host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                    "net.tcp://localhost:" + port + "/IAppServerService", new Uri("net.tcp://localhost:" + serverPort + "/IAppServerService"));
                try
                {
                    host.Open();
                    break;
                }
                catch (SocketException)
                {
                    // The free port was taken again before the host could listen on it.
                    host.Abort();
                    relay.Dispose();
                }
            }
            client = proxy;
            provider = proxy;
            // The proxy gets the relay's port, never the server's, so relay.Cut reaches every
            // connection it opens.
            client.Set_Appserver("localhost", port.ToString());
        }

        /// <summary>
        /// The proxy is disposed first, then the relay cuts its connections, then the host is
        /// aborted without waiting for sessions to close; some tests have already disposed the
        /// proxy, so disposing it again here must not throw.
        /// </summary>
        public void Dispose()
        {
            proxy.Dispose();
            relay.Dispose();
            host.Abort();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port, which Stop frees again; nothing holds
        /// it afterwards, so it can be taken before use, and it also serves as a port nobody
        /// listens on.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private int Login(string user, out object output, out string error)
        {
            return client.ProgramLogin(new object[] { user, "secret" }, out output, out error);
        }

        private void Login()
        {
            object output;
            string error;
            // 0 is the success code; any other result fails the calling test at its setup step.
            Assert.Equal(0, Login("ana", out output, out error));
        }

        [Fact]
        public void Set_Appserver_ConnectsToHostAndPort()
        {
            Login();
            // A port with no listener must make either Set_Appserver or the first call throw,
            // which is why ThrowsAny accepts any exception type; pointing back at the relay port
            // must then allow a new login.
            Assert.ThrowsAny<Exception>(() =>
            {
                client.Set_Appserver("localhost", FreePort().ToString());
                client.BuscarFechaServidor();
            });
            client.Set_Appserver("localhost", port.ToString());
            Login();
        }

        [Fact]
        public void ProgramLogin_ReturnsResultOutputAndError()
        {
            object output;
            string error;
            // The server echoes the user as a one-element array, with an empty error.
            Assert.Equal(0, Login("ana", out output, out error));
            Assert.Equal(new object[] { "ana" }, output);
            Assert.Equal("", error);

            // An empty user makes the server answer 1, and its error text reaches the caller
            // unchanged.
            Assert.Equal(1, Login("", out output, out error));
            Assert.Equal("No user was given", error);

            // After a cut the login is expected not to throw: it still returns 0, but output comes
            // back as 0 and error is not empty.
            relay.Cut();
            Assert.Equal(0, Login("ana", out output, out error));
            Assert.Equal(0, output);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AS_GetRecords_WrapsParamsAndClearsThem()
        {
            Login();
            int records;
            object parameters = 5, owner = null;
            // The scalar 5 reaches the server as a one-element array: the server counts
            // Params.Length, giving 1 record, and joins the array into "5". The server sends the
            // packet back as Params, yet the caller gets an empty string.
            var packet = (byte[])provider.AS_GetRecords("dsp", -1, out records, 0, "select 1", ref parameters, ref owner);
            Assert.Equal("dsp|select 1|5", Encoding.UTF8.GetString(packet));
            Assert.Equal(1, records);
            Assert.Equal("", parameters);

            parameters = DBNull.Value;
            // DBNull is also sent as one element, so records is 1, and both it and the null
            // command text come out empty in "dsp||".
            packet = (byte[])provider.AS_GetRecords("dsp", -1, out records, 0, null, ref parameters, ref owner);
            Assert.Equal("dsp||", Encoding.UTF8.GetString(packet));
            Assert.Equal(1, records);

            parameters = new object[] { "a", 2 };
            // An object array is sent as it is: two elements give 2 records and "a,2".
            packet = (byte[])provider.AS_GetRecords("dsp", -1, out records, 0, "q", ref parameters, ref owner);
            Assert.Equal("dsp|q|a,2", Encoding.UTF8.GetString(packet));
            Assert.Equal(2, records);
        }

        [Fact]
        public void AS_ApplyUpdates_NullResultBecomesDBNull()
        {
            Login();
            int errors;
            object owner = null;
            // The server returns null, which the caller sees as DBNull.Value; owner holds the
            // delta length, 3, set by the server.
            Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates("dsp", new byte[] { 1, 2, 3 }, 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(3, owner);
            // A timed-out apply may already be committed, so it is reported and not sent again.
            relay.Cut();
            // The message joins the TimeoutException type name and the inactivity text.
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => provider.AS_ApplyUpdates("dsp", new byte[] { 1 }, 0, out errors, ref owner)).Message);
        }

        [Fact]
        public void ProviderCalls_ReachTheServer()
        {
            Login();
            int records;
            object parameters = "x", owner = null;
            provider.AS_GetRecords("dsp", -1, out records, 0, "q", ref parameters, ref owner);
            // Only "dsp" is listed because this test's server session is new and GetRecords named
            // just that provider; AS_GetParams then returns the "x" stored for it.
            Assert.Equal("dsp", provider.AS_GetProviderNames());
            Assert.Equal("x", provider.AS_GetParams("dsp", ref owner));
            Assert.Equal("dsp[2]:a,b", provider.AS_DataRequest("dsp", new object[] { "a", "b" }));
            // DBNull given as Data is sent as a one-element array, so the count is 1 and the value
            // part is empty.
            Assert.Equal("dsp[1]:", provider.AS_DataRequest("dsp", DBNull.Value));
            Assert.Equal("dsp:3:row", provider.AS_RowRequest("dsp", "row", 3, ref owner));
        }

        [Fact]
        public void AS_Execute_ReturnsParams()
        {
            Login();
            object parameters = "p", owner = null;
            provider.AS_Execute("dsp", "run", ref parameters, ref owner);
            // The server replaces Params with its own text, and the caller's ref argument receives
            // that string.
            Assert.Equal("dsp executed run with p", parameters);
        }

        [Fact]
        public void Generic_SendsArrayAndDBNull()
        {
            Login();
            object output;
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out output));
            Assert.Equal(new object[] { "b", "a" }, output);
            // DBNull is sent as a one-element array: the server counts 1, and the reversed output
            // holds one empty string.
            Assert.Equal(1, client.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            Login();
            // Server and test run on the same machine, so the server clock must lie within a
            // minute of the test's.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            Login();
            // The server runs in this process, so redirecting Console.Out catches what
            // ActualizarSalidas writes; finally restores the real writer even when the call
            // throws.
            var console = Console.Out;
            var written = new StringWriter();
            Console.SetOut(written);
            try
            {
                client.ActualizarSalidas("NM001");
            }
            finally
            {
                Console.SetOut(console);
            }
            // "for ana" shows that the call ran in the session that logged in.
            Assert.Contains("NM001 updated for ana", written.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPaths()
        {
            Login();
            object output;
            client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p=1", "A", "ana", out output);
            Assert.Equal(new object[] { "A/ana/NM001?p=1", "A/ana/NM002?p=1" }, output);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerResult()
        {
            Login();
            // The server returns the number of elements sent.
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_And_EjecutarSQL_CarryTheSession()
        {
            Login();
            // The company is kept by the server session, and EjecutarSQL sends back user, company
            // and statement in that order.
            client.AsignaEmpresa(new object[] { "ACME" });
            object output;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "update t" }, out output, out error));
            Assert.Equal(new object[] { "ana", "ACME", "update t" }, output);
            Assert.Equal("", error);
            relay.Cut();
            // EjecutarSQL is not retried after a cut; it fails as a COMException naming
            // TimeoutException, followed by the inactivity text.
            Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "update t" }, out output, out error)).Message);
        }

        [Fact]
        public void LostConnection_ReconnectsReplaysLoginAndRetries()
        {
            Login();
            client.AsignaEmpresa(new object[] { "ACME" });
            relay.Cut();
            int records;
            object parameters = "p", owner = null, output;
            string error;
            // The first call after the cut is expected to succeed as if nothing had happened,
            // giving the same packet a live connection would.
            Assert.Equal("dsp|q|p", Encoding.UTF8.GetString((byte[])provider.AS_GetRecords("dsp", -1, out records, 0, "q", ref parameters, ref owner)));
            // A new session: the login was replayed, the company was not.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "update t" }, out output, out error));
            Assert.Equal(new object[] { "ana", null, "update t" }, output);
        }

        [Fact]
        public void LostConnection_ReplayedLoginAnswering1_IsCOMException()
        {
            object output;
            string error;
            // The failed login is what gets replayed after the cut; its answer of 1 becomes a
            // COMException carrying the server's error text.
            Assert.Equal(1, Login("", out output, out error));
            relay.Cut();
            int records;
            object parameters = "p", owner = null;
            Assert.Equal("No user was given", Assert.Throws<COMException>(() => provider.AS_GetRecords("dsp", -1, out records, 0, "q", ref parameters, ref owner)).Message);
        }

        [Fact]
        public void LostConnection_MembersThatDoNotRetry_AreCOMExceptions()
        {
            Login();
            relay.Cut();
            // BuscarFechaServidor reports the loss instead of reconnecting; only the end of the
            // message is checked.
            Assert.EndsWith("  " + Inactivity, Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);

            // Mono reports a lost connection as a TimeoutException, which these members do not retry.
            client.Set_Appserver("localhost", port.ToString());
            Login();
            relay.Cut();
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => provider.AS_GetProviderNames()).Message);

            client.Set_Appserver("localhost", port.ToString());
            Login();
            relay.Cut();
            object parameters = "p", owner = null;
            // For AS_Execute only the exception type is checked.
            Assert.Throws<COMException>(() => provider.AS_Execute("dsp", "run", ref parameters, ref owner));
        }

        [Fact]
        public void ServerFaults_AreCOMExceptionsAndNotRetried()
        {
            Login();
            client.AsignaEmpresa(new object[] { "ACME" });
            int errors;
            object parameters = "p", owner = null, output;
            string error;
            // FaultExceptions thrown by the server become COMExceptions whose message is just the
            // fault text, with no type name or inactivity text added.
            Assert.Equal("The delta for dsp is empty", Assert.Throws<COMException>(() => provider.AS_ApplyUpdates("dsp", new byte[0], 0, out errors, ref owner)).Message);
            Assert.Equal("No command was given for dsp", Assert.Throws<COMException>(() => provider.AS_Execute("dsp", "", ref parameters, ref owner)).Message);
            Assert.Equal("The SQL statement is empty", Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "" }, out output, out error)).Message);
            // Still the same session: no reconnect happened.
            client.EjecutarSQL(new object[] { "q" }, out output, out error);
            // Index 1 of the EjecutarSQL output is the company, still "ACME".
            Assert.Equal("ACME", ((object[])output)[1]);
        }

        [Fact]
        public void WrongInputType_EscapesOrIsWrapped()
        {
            Login();
            object output;
            string error;
            // A string is passed where an array is expected: AS_DataRequest and Generic let the
            // InvalidCastException through unchanged, while GenerarRMT, AsignaEmpresa and
            // EjecutarSQL wrap it in a COMException that names it.
            Assert.Throws<InvalidCastException>(() => provider.AS_DataRequest("dsp", "x"));
            Assert.Throws<InvalidCastException>(() => client.Generic("x", out output));
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => client.GenerarRMT("x")).Message);
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => client.AsignaEmpresa("x")).Message);
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => client.EjecutarSQL("x", out output, out error)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            // After Dispose any call fails as a COMException, and Set_Appserver followed by a
            // login then makes the proxy usable again.
            proxy.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());

            client.Set_Appserver("localhost", port.ToString());
            Login();
            relay.Cut();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            // Dispose must also work on a proxy whose connection was cut, and the test class's
            // Dispose calls it once more.
            proxy.Dispose();
        }
    }
}
