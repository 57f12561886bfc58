/*
 * Each test gets a new instance, so xUnit runs the constructor to start a fresh AppServerHost on a
 * free loopback port and log a KSoTipse in as ana, then Dispose to end both; providers and the
 * Served log therefore start empty. The tests call KSoTipse through both of its interfaces and
 * check each answer, the out and ref values, and the lines the server printed to Served.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KSoTipseBD.AppServer;
using Midas;
using Xunit;

namespace KSoTipseBD.Tests
{
    /// <summary>
    /// Each test gets the stand-in on 127.0.0.1 and a free port, and a KSoTipse connected and
    /// logged in as the COM host does it.
    /// </summary>
    public class KSoTipseTests : IDisposable
    {
        /// <summary>
        /// Picked once per instance and used by Start and Connect, and by the restart test to bind
        /// a new host on the same port.
        /// </summary>
        private readonly string port = FreePort();
        /// <summary>
        /// Not readonly because the restart test replaces it with a new host.
        /// </summary>
        private AppServerHost server;
        private readonly KSoTipse client;
        private readonly IKSoTipse app;
        private readonly IAppServer provider;
        /// <summary>
        /// Shared targets for the out and ref arguments, so a test can read them after the call.
        /// </summary>
        private object owner, data;
        private string error;
        private int count;

        public KSoTipseTests()
        {
            server = Start(port);
            client = Connect(port, "ana");
            app = client;
            provider = client;
        }

        /// <summary>
        /// The client is disposed before the server is aborted; Abort does not wait for open
        /// sessions to close.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
            server.Abort();
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free port, which is read back and released so the
        /// host can bind it.
        /// </summary>
        private static string FreePort()
        {
            TcpListener lvListener = new TcpListener(IPAddress.Loopback, 0);
            lvListener.Start();
            int lvPort = ((IPEndPoint)lvListener.LocalEndpoint).Port;
            lvListener.Stop();
            return lvPort.ToString();
        }

        private static AppServerHost Start(string port)
        {
            AppServerHost lvServer = new AppServerHost("127.0.0.1", port);
            lvServer.Open();
            return lvServer;
        }

        /// <summary>
        /// Connects and then logs in, asserting a 1 answer, so a failed login fails the test before
        /// its own assertions run.
        /// </summary>
        private static KSoTipse Connect(string port, string user)
        {
            KSoTipse lvClient = new KSoTipse();
            lvClient.Set_Appserver("127.0.0.1", port);
            object lvOut;
            string lvError;
            Assert.Equal(1, lvClient.ProgramLogin(new object[] { user }, out lvOut, out lvError));
            return lvClient;
        }

        /// <summary>
        /// Set_Appserver on an already connected client moves it to the second host; that host's
        /// Served holding only the login proves the call reached it and not the first one.
        /// </summary>
        [Fact]
        public void SetAppserverConnectsToTheGivenServer()
        {
            string lvPort = FreePort();
            AppServerHost lvOther = Start(lvPort);
            app.Set_Appserver("127.0.0.1", lvPort);
            Assert.Equal(1, app.ProgramLogin(new object[] { "luis" }, out data, out error));
            lvOther.Abort();
            Assert.Equal(new[] { "ProgramLogin luis" }, lvOther.Served);
        }

        /// <summary>
        /// A second login on the same session is accepted. A blank user gives 0 and the error text,
        /// because the server rejects anything that is empty or only whitespace.
        /// </summary>
        [Fact]
        public void ProgramLoginAnswersTheUserOrRefusesABlankOne()
        {
            Assert.Equal(1, app.ProgramLogin(new object[] { "ana" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
            Assert.Equal(0, app.ProgramLogin(new object[] { " " }, out data, out error));
            Assert.Equal("Falta el usuario", error);
        }

        /// <summary>
        /// This client never logs in, so the server faults with its own reason, and KSoTipse passes
        /// that reason on as the COMException message.
        /// </summary>
        [Fact]
        public void ACallBeforeLoginIsACOMExceptionWithTheServersReason()
        {
            KSoTipse lvClient = new KSoTipse();
            lvClient.Set_Appserver("127.0.0.1", port);
            COMException lvError = Assert.Throws<COMException>(() => lvClient.GenerarRMT(new object[] { 1 }));
            Assert.Contains("Falta el login", lvError.Message);
            lvClient.Dispose();
        }

        [Fact]
        public void Generic()
        {
            Assert.Equal(2, app.Generic(new object[] { "uno", 2 }, out data));
            Assert.Equal(new object[] { "uno", 2 }, data);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // Client and server run on the same machine, so a minute each way covers the time the
            // call takes.
            Assert.InRange(app.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            app.ActualizarSalidas("NOM001");
            // Served lines take the form user, colon, then the text the server built for the call.
            Assert.Contains("ana: ActualizarSalidas programa NOM001 salió, usuario ana", server.Served);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            app.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "modo=1", "ADM", "U01", out data);
            // Each entry is "/" + "ADM" + "/" + "U01" + "/" + program + "?" + "modo=1", so NOM001
            // gives /ADM/U01/NOM001?modo=1.
            Assert.Equal(new object[] { "/ADM/U01/NOM001?modo=1", "/ADM/U01/CON002?modo=1" }, data);
        }

        [Fact]
        public void GenerarRMT()
        {
            // The server answers the number of items sent: three months give 3.
            Assert.Equal(3, app.GenerarRMT(new object[] { "ENE", "FEB", "MAR" }));
        }

        [Fact]
        public void AsignaEmpresaReachesTheServer()
        {
            app.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Contains("ana: AsignaEmpresa empresa EMP01", server.Served);
        }

        [Fact]
        public void EjecutarSQLAnswersOrReportsABlankStatement()
        {
            Assert.Equal(1, app.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, data);
            // An empty statement gives 0 and the error text, while the data is still echoed back.
            Assert.Equal(0, app.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void AS_ApplyUpdatesAnswersDBNullAndTheRowsAreKept()
        {
            Assert.Same(DBNull.Value, provider.AS_ApplyUpdates("Empleados", new object[] { new object[] { 1, "Ana" } }, 0, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal("Empleados", provider.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecordsAnswersTheRowsAndClearsParams()
        {
            provider.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis", "Eva" }, 0, out count, ref owner);
            object lvParams = new object[] { "activo" };
            // Three rows are stored, and Count 2 takes the first two, so RecsOut is 2. The
            // caller's Params comes back as an empty string, while the server keeps the array it
            // was sent, as AS_GetParams shows.
            Assert.Equal(new object[] { "Ana", "Luis" }, provider.AS_GetRecords("Empleados", 2, out count, 0, null, ref lvParams, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", lvParams);
            Assert.Equal(new object[] { "activo" }, provider.AS_GetParams("Empleados", ref owner));
        }

        [Fact]
        public void AS_ExecuteKeepsParamsForAS_GetParams()
        {
            object lvParams = new object[] { 7 };
            // The Params sent to AS_Execute are stored for the provider and answered unchanged by
            // AS_GetParams.
            provider.AS_Execute("Empleados", "UPDATE", ref lvParams, ref owner);
            Assert.Equal(new object[] { 7 }, provider.AS_GetParams("Empleados", ref owner));
        }

        [Fact]
        public void AS_RowRequestAndAS_DataRequest()
        {
            Assert.Equal(new object[] { 1, "Ana" }, provider.AS_RowRequest("Empleados", new object[] { 1, "Ana" }, 0, ref owner));
            Assert.Equal(new object[] { "dato" }, provider.AS_DataRequest("Empleados", new object[] { "dato" }));
        }

        [Fact]
        public void DBNullIsSentAsAnEmptyStringAndAScalarParamsIsWrapped()
        {
            // DBNull is sent as an empty string wrapped in an array, so Generic counts one item
            // and echoes [""]. With Count 0 every stored row is asked for, of which there are none
            // here; the scalar 5 is stored as [5].
            Assert.Equal(1, app.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
            Assert.Equal(new object[] { "" }, provider.AS_DataRequest("Empleados", DBNull.Value));
            object lvParams = DBNull.Value;
            provider.AS_GetRecords("Empleados", 0, out count, 0, "", ref lvParams, ref owner);
            Assert.Equal(new object[] { "" }, provider.AS_GetParams("Empleados", ref owner));
            lvParams = 5;
            provider.AS_GetRecords("Empleados", 0, out count, 0, "", ref lvParams, ref owner);
            Assert.Equal(new object[] { 5 }, provider.AS_GetParams("Empleados", ref owner));
        }

        [Fact]
        public void DisposeClosesTheConnection()
        {
            // Once disposed, the client throws COMException on any further call.
            client.Dispose();
            Assert.Throws<COMException>(() => app.BuscarFechaServidor());
        }

        [Fact]
        public void AfterTheServerRestartsTheRetriedCallsReconnectOnce()
        {
            // Two more sessions, eva and luis, are logged in on the first host so that each of
            // them can be seen after the restart.
            KSoTipse lvRecords = Connect(port, "eva");
            KSoTipse lvNames = Connect(port, "luis");
            server.Abort();
            server = Start(port);

            Assert.Equal(1, app.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            object lvParams = DBNull.Value;
            Assert.Equal(new object[0], lvRecords.AS_GetRecords("Empleados", 0, out count, 0, "", ref lvParams, ref owner));
            // Both retried calls log in again with their own user and then run once on the new
            // host. The new provider has no rows, and DBNull Params show as [] because the single
            // item is an empty string; luis has no line at all.
            Assert.Equal(new[] { "ProgramLogin ana", "ana: EjecutarSQL [SELECT 1]", "ProgramLogin eva", "eva: AS_GetRecords Empleados 0 []" }, server.Served);
            // AS_GetProviderNames is not retried: the call fails with a COMException whose message
            // carries this text, and it does not log in again.
            COMException lvError = Assert.Throws<COMException>(() => lvNames.AS_GetProviderNames());
            Assert.Contains("El tiempo de inactividad ha sido superado", lvError.Message);
        }
    }
}
