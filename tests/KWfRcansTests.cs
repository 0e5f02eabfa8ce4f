using System;
using System.Runtime.InteropServices;
using KWfRcansBD;
using Midas;
using Xunit;

namespace KWfRcansBD.Tests
{
    /// <summary>Calls KWfRcans as the desktop client does, against the stand-in server on a free loopback port.</summary>
    public class KWfRcansTests : IDisposable
    {
        /// <summary>
        /// Fresh for each test, so Logins starts at zero and Providers starts empty; that is why
        /// the first login below reports 1.
        /// </summary>
        readonly AppServer.AppServer server = new AppServer.AppServer();
        readonly int port;
        readonly KWfRcans client = new KWfRcans();

        public KWfRcansTests()
        {
            // Port 0 lets the system choose a free port; keeping it lets a second client reach the
            // server and lets a test restart the server at the same address.
            port = server.Start(0);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            server.Stop();
        }

        int Login(string user, out object dataOut, out string error)
        {
            // The user goes in as the only element of pDataIN, where WorkflowService.ProgramLogin
            // reads it.
            return client.ProgramLogin(new object[] { user }, out dataOut, out error);
        }

        [Fact]
        public void ProgramLoginTakesAUserAndRefusesAnEmptyOne()
        {
            Assert.Equal(0, Login("ana", out object dataOut, out string error));
            // The second element is the server's login counter after its increment: 0 becomes 1 on
            // this new server.
            Assert.Equal(new object[] { "ana", 1 }, (object[])dataOut);
            Assert.Equal("", error);

            // A second client, so the empty user is the first login of its own session and leaves
            // the first client's session untouched.
            var other = new KWfRcans();
            other.Set_Appserver("localhost", port.ToString());
            Assert.Equal(1, other.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.StartsWith("Usuario no válido", error);
        }

        [Fact]
        public void ACallBeforeLoginRaisesTheServersFaultText()
        {
            // No login ran on this session, so Dispatch answers with a fault, and the test expects
            // the fault's text as the COMException message.
            var e = Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
            Assert.StartsWith("Falta el inicio de sesión", e.Message);
        }

        [Fact]
        public void ProviderCallsReachTheServersProviders()
        {
            Login("ana", out _, out _);
            IAppServer provider = client;
            object owner = null;
            // WorkflowService.AS_ApplyUpdates returns null; the test expects the client to hand
            // that back as DBNull.Value.
            Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates("Clientes", new object[] { 1, "Ana" }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            provider.AS_ApplyUpdates("Clientes", new object[] { 2, "Luis" }, 0, out errors, ref owner);
            provider.AS_ApplyUpdates("Bancos", "B1", 0, out errors, ref owner);
            // The server sorts names ordinally, so "Bancos" comes first even though "Clientes" was
            // created first.
            Assert.Equal(new object[] { "Bancos", "Clientes" }, (object[])provider.AS_GetProviderNames());

            object parms = DBNull.Value;
            // A count of 1 takes only the first stored record, Ana; the call with -1 below takes
            // both.
            var records = (object[])provider.AS_GetRecords("Clientes", 1, out int count, 0, null, ref parms, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, records);
            // The server never assigns Params, so the expected "" comes from how the client
            // carries DBNull.Value through the call.
            Assert.Equal("", parms);
            provider.AS_GetRecords("Clientes", -1, out count, 0, "", ref parms, ref owner);
            Assert.Equal(2, count);
            // No call created provider "Otro", so WorkflowService throws KeyNotFoundException; its
            // message names the provider and reaches the client as a fault.
            var e = Assert.Throws<COMException>(() => provider.AS_GetRecords("Otro", -1, out _, 0, "", ref parms, ref owner));
            Assert.Contains("Otro", e.Message);

            // AS_Execute stores these parameters on the provider, and AS_GetParams returns them
            // unchanged.
            object execParams = new object[] { "fecha", 20261213 };
            provider.AS_Execute("Clientes", "UPDATE", ref execParams, ref owner);
            Assert.Equal(execParams, provider.AS_GetParams("Clientes", ref owner));
            // AS_DataRequest echoes Data. A DBNull.Value argument is expected to arrive as a
            // one-element array holding "".
            Assert.Equal(new object[] { "" }, (object[])provider.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal("fila", provider.AS_RowRequest("Clientes", "fila", 0, ref owner));
        }

        [Fact]
        public void TheOtherCallsReturnTheServersAnswers()
        {
            Login("ana", out _, out _);
            // Generic returns the length of pDataIN. DBNull.Value arrives as [""], so the result
            // is 1 and the same array comes back.
            Assert.Equal(1, client.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            // The server runs in this process and reads DateTime.Now, so a minute either way is
            // enough margin.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("P01");
            client.AsignaEmpresa(new object[] { "E01" });
            // The server joins pStParams and each program code with "/".
            client.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "C:/Kactus", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "C:/Kactus/P01", "C:/Kactus/P02" }, (object[])dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));

            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);
            // An empty SQL string makes the server answer code 1 with an error text.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AProviderCallRebuildsADroppedSessionAndReplaysTheLogin()
        {
            Login("ana", out _, out _);
            // WorkflowService is created for each connection, so after the restart the server
            // holds no session with a user for this client.
            server.Stop();
            server.Start(port);

            // Both calls are expected to fail on the dropped connection. The empty list asserted
            // next shows that AS_Execute never reached WorkflowService, because reaching it would
            // have created provider Clientes.
            Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
            object owner = null, parms = null;
            Assert.Throws<COMException>(() => client.AS_Execute("Clientes", "", ref parms, ref owner));
            // This can pass only if the client opened a new session and logged in again first,
            // because Dispatch refuses every operation except ProgramLogin on a session without a
            // user.
            Assert.Empty((object[])client.AS_GetProviderNames());
        }

        [Fact]
        public void AReplayedLoginThatIsRefusedRaisesItsErrorText()
        {
            // The empty user is refused; its error text is kept to compare with the text from the
            // replayed login.
            Login("", out _, out string error);
            server.Stop();
            server.Start(port);

            // The replayed login is refused in the same way, and its error text is expected as the
            // exception message.
            var e = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal(error, e.Message);
        }

        [Fact]
        public void WithNoServerTheFirstCallRaisesCOMException()
        {
            // Nothing listens on the port any more, so the first call cannot connect.
            server.Stop();
            Assert.Throws<COMException>(() => Login("ana", out _, out _));
        }

        [Fact]
        public void ACallAfterDisposeRaisesCOMException()
        {
            Login("ana", out _, out _);
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
