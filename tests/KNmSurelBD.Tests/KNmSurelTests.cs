/*
 * Exercises each call of the KNmSurel client through the inherited servidor, log and Login
 * members, one xUnit fact per call. Most facts store data with AS_ApplyUpdates or AS_Execute and
 * then read it back, so a write is always paired with the read that proves it round-trips. Others
 * check the text written to log, or the Message of the COMException a rejected input raises. The
 * only state the facts share is the ownerData field, and xUnit builds a new instance for each
 * fact.
 */
namespace KNmSurelBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using Xunit;

    /// <summary>
    /// One test per call of KNmSurel, against the stand-in application server.
    /// </summary>
    public class KNmSurelTests : ConServidor
    {
        /// <summary>
        /// Passed by ref to every AS_ call; AS_ApplyUpdates_LuegoAS_GetRecords expects it to come
        /// back unchanged.
        /// </summary>
        private object ownerData = "dueño";

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroConElError()
        {
            // Port 0 lets the system pick a free loopback port. Stopping the listener before the
            // client connects leaves that port with nothing listening, so the login meets a
            // refused connection.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            KNmSurel cliente = new KNmSurel();
            cliente.Set_Appserver("127.0.0.1:" + puerto, Servicio);

            object datos;
            string error;
            // A failed connection also returns 0, the same value a successful login returns, so
            // only the error text and datos of 0 show the failure.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Contains("refused", error);
            Assert.Equal(0, datos);
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            object datos;
            string error;
            // Login returns 0 and the user array on acceptance, and 1 with the error text on
            // rejection.
            Assert.Equal(0, Login("ana", "clave", out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login("ana", "", out datos, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void AS_ApplyUpdates_LuegoAS_GetRecords()
        {
            int errores, registros;
            object parametros = "";
            // DBNull.Value with errores 0 means all three rows were stored.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Nomina", new object[] { "Ana", "Luis", "Marta" }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // MaxRecords of 2 over three stored rows yields the first two, Ana and Luis, and
            // registros counts the rows returned, 2.
            object filas = servidor.AS_GetRecords("Nomina", 2, out registros, 0, "", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "Ana", "Luis" }, filas);
            Assert.Equal(2, registros);
            Assert.Equal("dueño", ownerData);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            int errores;
            // Storing a row under a new name makes that name a provider, so it appears in the
            // comma-separated list.
            servidor.AS_ApplyUpdates("Cargos", "Gerente", 0, out errores, ref ownerData);
            Assert.Contains("Cargos", ((string)servidor.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_Execute_LuegoAS_GetParams()
        {
            object parametros = new object[] { 7, "activo" };
            // The parameters given to AS_Execute are kept per provider and returned unchanged by
            // AS_GetParams.
            servidor.AS_Execute("Contratos", "UPDATE", ref parametros, ref ownerData);
            Assert.Equal(new object[] { 7, "activo" }, servidor.AS_GetParams("Contratos", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest()
        {
            int errores;
            servidor.AS_ApplyUpdates("Sedes", new object[] { "Norte", "Sur" }, 0, out errores, ref ownerData);
            // Row index 1 is zero-based: Norte is row 0, Sur is row 1.
            Assert.Equal("Sur", servidor.AS_RowRequest("Sedes", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest()
        {
            Assert.Equal(new object[] { 1, "dos" }, servidor.AS_DataRequest("Sedes", new object[] { 1, "dos" }));
        }

        [Fact]
        public void Generic()
        {
            object salida;
            // Generic returns the element count, 3, and echoes the array in salida.
            Assert.Equal(3, servidor.Generic(new object[] { "a", 2, "c" }, out salida));
            Assert.Equal(new object[] { "a", 2, "c" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The server time must fall within one minute either side of the local clock.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            servidor.ActualizarSalidas("NOM001");
            // The log records the call name followed by its argument; an empty code raises a
            // COMException whose Message is the server's text.
            Assert.Contains("ActualizarSalidas NOM001", log.ToString());
            Assert.Equal("Código de programa vacío", Assert.Throws<COMException>(() => servidor.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object rutas;
            // Each code maps to one path under /programas/ana, in input order.
            servidor.BuscarPathProgramaArreglo(new object[] { "NOM001", "SEL002" }, "", "A", "ana", out rutas);
            Assert.Equal(new object[] { "/programas/ana/NOM001", "/programas/ana/SEL002" }, rutas);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(2, servidor.GenerarRMT(new object[] { "2026", "12" }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            servidor.AsignaEmpresa(new object[] { "01" });
            // Array arguments are logged as braces around their elements, as {01}; an empty array
            // raises.
            Assert.Contains("AsignaEmpresa {01}", log.ToString());
            Assert.Equal("Empresa vacía", Assert.Throws<COMException>(() => servidor.AsignaEmpresa(new object[0])).Message);
        }

        [Fact]
        public void EjecutarSQL()
        {
            object salida;
            string error;
            // Success returns 0 with the statement echoed; an empty statement returns 1 with the
            // error text instead of throwing.
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            object salida;
            // The first call opens the channel, so Dispose has one to close. Afterwards the call
            // fails with a COMException whose Message starts with the ObjectDisposedException type
            // name.
            servidor.Generic(new object[] { 1 }, out salida);
            servidor.Dispose();
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => servidor.Generic(new object[] { 1 }, out salida)).Message);
        }
    }
}
