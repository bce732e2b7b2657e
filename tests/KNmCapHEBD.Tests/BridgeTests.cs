/*
 * Runs KNmCapHE against an AppServerService hosted in this process, and checks that each bridge
 * call reaches the server and how the bridge converts arguments and answers. xUnit builds a new
 * BridgeTests for every test, so each test gets its own port, host and bridge, and Dispose tears
 * them down afterwards. Each test calls LogIn first, because the calls after it go through that
 * login's session. Host replaces the static records and parameters dictionaries of
 * AppServerService, and one test redirects the global Console, so tests running at once would
 * share both; the assembly attribute below runs them one at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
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
        /// <summary>
        /// Picked once per instance and reused by Restart, so the address the bridge was given
        /// stays valid after the host is replaced.
        /// </summary>
        private readonly int port = FreePort();
        private ServiceHost host;
        private readonly KNmCapHE bridge = new KNmCapHE();
        /// <summary>
        /// Shared out and ref targets. ownerData starts null and is passed by ref to the AS_ calls,
        /// so a value one call sets carries into the next call of the same test.
        /// </summary>
        private object dataOut;
        private string error;
        private object ownerData;

        public BridgeTests()
        {
            host = AppServer.AppServerService.Host(port, new[] { "clientes", "pedidos" });
        }

        public void Dispose()
        {
            bridge.Dispose();
            // Abort ends the host at once, without waiting for the sessions still open.
            host.Abort();
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose an unused loopback port. The listener is
            // stopped straight away so that Host can bind the same number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void LogIn()
        {
            // Host and port go in as strings, as the COM client passes them.
            bridge.Set_Appserver("localhost", port.ToString());
            // The server answers 0 and puts a session array in dataOut for a non-empty user; any
            // other answer fails the test here.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        /// <summary>
        /// Stops the host and starts a new one on the same port, so the session is lost.
        /// </summary>
        private void Restart()
        {
            // Abort drops the live session. The new Host call also gives the static records and
            // parameters fresh empty values, so anything stored before is lost.
            host.Abort();
            host = AppServer.AppServerService.Host(port, new[] { "clientes", "pedidos" });
        }

        [Fact]
        public void LogsInAndReadsTheServersDate()
        {
            LogIn();
            // The server reads DateTime.Now on its own side, so a minute either way is allowed.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramLogin_AnswersTheSessionOrTheServersError()
        {
            LogIn();
            Assert.Equal(new object[] { "Sesion de ana" }, dataOut);
            // An empty user makes the server answer 1 with its message, and the bridge passes the
            // code and the text on unchanged.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
            Assert.Equal("Debe indicar el usuario", error);
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroWithTheMessageWhenTheServerIsGone()
        {
            LogIn();
            host.Abort();
            // With the host gone the login can't reach the server, and the bridge is expected to
            // answer 0, put 0 in dataOut and describe the failure in error.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Generic_RoundTripsAnArrayAndSendsDBNullAsOneEmptyString()
        {
            LogIn();
            // The server returns the count of elements it received: two here, because the nested
            // array counts as one element.
            Assert.Equal(2, bridge.Generic(new object[] { 1, new object[] { "a", 2 } }, out dataOut));
            Assert.Equal(new object[] { 1, new object[] { "a", 2 } }, dataOut);
            // DBNull.Value is expected to arrive as a one-element array holding an empty string,
            // so the count is 1.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void NonArrayArgument_IsReportedAsACOMExceptionNamingTheCast()
        {
            LogIn();
            // An int where an array is needed is expected to surface as a COMException whose
            // message names InvalidCastException.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => bridge.AS_DataRequest("clientes", 5)).Message);
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => bridge.Generic(5, out dataOut)).Message);
        }

        [Fact]
        public void AS_ApplyUpdates_AnswersDBNullForNullAndAS_GetRecordsReadsTheRecords()
        {
            LogIn();
            int errorCount;
            int recsOut;
            object parameters = DBNull.Value;
            object delta = new object[] { new object[] { 1, "ana" }, new object[] { 2, "luis" } };
            // The server's AS_ApplyUpdates stores the delta as the provider's records and returns
            // null; the bridge is expected to turn that null into DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("clientes", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // A Count of -1 makes the server return every record, so both rows come back equal to
            // the delta and recsOut is 2.
            Assert.Equal(delta, bridge.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsAnArrayAndClearsTheCallersParams()
        {
            LogIn();
            object nested = new object[] { new object[] { "id", 1 }, new object[] { "nombre", "ana" } };
            // DBNull.Value goes out as an array holding an empty string, a scalar 5 as a
            // one-element array, and an array as it is.
            Assert.Equal(new object[] { "" }, ParamsReceived(DBNull.Value));
            Assert.Equal(new object[] { 5 }, ParamsReceived(5));
            Assert.Equal(nested, ParamsReceived(nested));
        }

        /// <summary>
        /// Sends parameters with AS_GetRecords and reads back with AS_GetParams what arrived.
        /// </summary>
        private object ParamsReceived(object parameters)
        {
            int recsOut;
            bridge.AS_GetRecords("pedidos", -1, out recsOut, 0, "select", ref parameters, ref ownerData);
            // Whatever was sent, the caller's params variable is expected to hold an empty string
            // afterwards.
            Assert.Equal("", parameters);
            return bridge.AS_GetParams("pedidos", ref ownerData);
        }

        [Fact]
        public void AS_GetProviderNamesAndAS_RowRequest_AnswerTheServersValues()
        {
            LogIn();
            Assert.Equal("clientes;pedidos", bridge.AS_GetProviderNames());
            // The server echoes the row it is sent, so this checks that the array makes the round
            // trip intact.
            Assert.Equal(new object[] { 7, "ana" }, bridge.AS_RowRequest("clientes", new object[] { 7, "ana" }, 1, ref ownerData));
        }

        [Fact]
        public void AS_ExecuteAndAS_DataRequest_HandBackTheirValues()
        {
            LogIn();
            object parameters = new object[] { "id", 1 };
            ownerData = "propio";
            // The server leaves Params as it was and sets OwnerData to the command followed by the
            // old OwnerData, so both ref arguments show what came back.
            bridge.AS_Execute("pedidos", "update", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "id", 1 }, parameters);
            Assert.Equal(new object[] { "update", "propio" }, ownerData);
            Assert.Equal(new object[] { "x", 2 }, bridge.AS_DataRequest("pedidos", new object[] { "x", 2 }));
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("pedidos", DBNull.Value));
        }

        [Fact]
        public void ActualizarSalidasGenerarRMTAndBuscarPathProgramaArreglo_ReachTheServer()
        {
            LogIn();
            // ActualizarSalidas returns nothing, so only the absence of an exception is checked.
            bridge.ActualizarSalidas("NM001");
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
            // The server joins the params string, a slash and each program name.
            bridge.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "/apps", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/apps/nomina", "/apps/personal" }, dataOut);
        }

        [Fact]
        public void EjecutarSQL_AnswersWithTheSessionsCompanyOrTheError()
        {
            LogIn();
            // The server keeps the company on its per-session instance, so EjecutarSQL only
            // returns it if the bridge stays on the same session between the two calls.
            bridge.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "EMP01", "select 1" }, dataOut);
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsACOMExceptionWithItsText()
        {
            LogIn();
            // facturas is not among the providers given to Host, so the server throws a
            // FaultException naming it; the caller is expected to see a COMException with that
            // text.
            Assert.Contains("facturas", Assert.Throws<COMException>(() => bridge.AS_GetParams("facturas", ref ownerData)).Message);
        }

        [Fact]
        public void LostSession_RetryingCallsLogInAgainAndOthersThrow()
        {
            LogIn();
            // Console is captured because the server in this process logs every call to it. The
            // original writer is restored in finally so that later output goes to the console
            // again.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Restart();
                // The old session is gone, and EjecutarSQL is expected to log in again and retry.
                // The first line the new server logs is therefore the repeated ProgramLogin for
                // ana.
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.StartsWith("ProgramLogin(ana)", log.ToString());
                Restart();
                // After a second restart Generic is expected to throw rather than log in again.
                Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out dataOut));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            LogIn();
            bridge.Dispose();
            // Calls after Dispose are expected to fail with a COMException naming
            // ObjectDisposedException. The class's Dispose later disposes the bridge a second
            // time.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
        }
    }
}
