/*
 * Checks the rules that hold across all KNmSurel calls rather than any single one. A server fault
 * must reach the caller as a COMException carrying the fault text. After Reiniciar loses the
 * session, some calls log in again with the stored credentials while others fail, and the number
 * of ProgramLogin entries in log shows which happened. DBNull and null inputs must be turned into
 * empty values before they reach the server.
 */
namespace KNmSurelBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Xunit;

    /// <summary>
    /// The rules the calls rest on: faults, lost session and reconnect, DBNull and null inputs.
    /// </summary>
    public class ReglasTests : ConServidor
    {
        private object ownerData = "";

        [Fact]
        public void FaultDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            int registros;
            object parametros = "";
            // The Message equals the fault text exactly, with no prefix added.
            COMException ex = Assert.Throws<COMException>(() => servidor.AS_GetRecords("NoExiste", -1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Equal("Proveedor desconocido: NoExiste", ex.Message);
        }

        [Fact]
        public void SesionPerdida_LasLlamadasQueReconectanRepitenElLogin()
        {
            object datos, parametros = "";
            string error;
            int errores, registros;
            Login("ana", "clave", out datos, out error);
            servidor.AS_ApplyUpdates("Turnos", new object[] { "Mañana" }, 0, out errores, ref ownerData);

            // After each Reiniciar, AS_GetRecords and EjecutarSQL log in again with ana and clave
            // and then repeat the call. One first login plus two repeats gives the three log
            // entries counted below.
            Reiniciar();
            Assert.Equal(new object[] { "Mañana" }, servidor.AS_GetRecords("Turnos", -1, out registros, 0, "", ref parametros, ref ownerData));
            Reiniciar();
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(3, Regex.Matches(log.ToString(), "ProgramLogin \\{ana,clave\\}").Count);
        }

        [Fact]
        public void SesionPerdida_LasLlamadasQueNoReconectanFallan()
        {
            object datos, parametros = "";
            string error;
            Login("ana", "clave", out datos, out error);

            Reiniciar();
            // Generic and AS_Execute do not log in again: the Message only ends with the server's
            // inactivity text, and the log keeps the single first login.
            COMException ex = Assert.Throws<COMException>(() => servidor.Generic(new object[] { 1 }, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            Assert.Throws<COMException>(() => servidor.AS_Execute("Turnos", "", ref parametros, ref ownerData));
            Assert.Single(Regex.Matches(log.ToString(), "ProgramLogin"));
        }

        [Fact]
        public void LoginRepetidoRechazado_LanzaCOMExceptionConElError()
        {
            object datos, parametros = "";
            string error;
            int registros;
            // The rejected credentials are still stored. The reconnect after Reiniciar replays
            // them, and that rejection surfaces as a COMException with the login error text.
            Assert.Equal(1, Login("ana", "", out datos, out error));

            Reiniciar();
            COMException ex = Assert.Throws<COMException>(() => servidor.AS_GetRecords("Turnos", -1, out registros, 0, "", ref parametros, ref ownerData));
            Assert.Equal("Usuario o clave vacíos", ex.Message);
        }

        [Fact]
        public void EntradasDBNullYNull()
        {
            int errores, registros;
            object salida, parametros = DBNull.Value;
            // A single non-array value is accepted as a one-row update.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Festivos", "2026-12-25", 0, out errores, ref ownerData));

            // A null command text is logged as empty, which gives the two spaces in the log lines
            // checked below. A DBNull parameter is logged as {} and 5 as {5}, and both come back
            // as an empty string.
            servidor.AS_GetRecords("Festivos", -1, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal("", parametros);
            parametros = 5;
            servidor.AS_GetRecords("Festivos", -1, out registros, 0, "", ref parametros, ref ownerData);
            Assert.Equal("", parametros);
            Assert.Contains("AS_GetRecords Festivos -1 0  {} ", log.ToString());
            Assert.Contains("AS_GetRecords Festivos -1 0  {5} ", log.ToString());

            // DBNull becomes a one-element array holding an empty string, so Generic counts 1.
            Assert.Equal(new object[] { "" }, servidor.AS_DataRequest("Festivos", DBNull.Value));
            Assert.Equal(1, servidor.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void LlamadaAntesDeSet_Appserver_LanzaCOMException()
        {
            object salida;
            // Calling before Set_Appserver must raise a COMException, not some other exception
            // type.
            Assert.Throws<COMException>(() => new KNmSurel().Generic(new object[] { 1 }, out salida));
        }
    }
}
