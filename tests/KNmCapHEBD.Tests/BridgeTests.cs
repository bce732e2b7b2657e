using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmCapHEBD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmCapHEBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on a free loopback port and reaches it
    /// through KNmCapHE as a COM client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class BridgeTests : IDisposable
    {
        private readonly int port = FreePort();
        private ServiceHost host;
        private readonly KNmCapHE bridge = new KNmCapHE();

        public BridgeTests()
        {
            host = AppServer.AppServerService.Host(port, new[] { "clientes", "pedidos" });
        }

        public void Dispose()
        {
            bridge.Dispose();
            host.Abort();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void LogIn()
        {
            object dataOut;
            string error;
            bridge.Set_Appserver("localhost", port.ToString());
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        [Fact]
        public void LogsInAndReadsTheServersDate()
        {
            LogIn();
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }
}
