/*
 * Exposes a remote application service to COM clients. Each public member forwards its call over a
 * WCF channel held in com, turns COM variants such as DBNull or a lone value into the object[] the
 * service contract expects, and turns service exceptions into COMException. Set_Appserver must run
 * first, because it builds the channel and stores the two values needed to rebuild it, and
 * ProgramLogin then records its input. On a channel error some members call InicializaServer,
 * which rebuilds the channel, replays that login and retries the call once, while the others
 * report an inactivity message. Dispose releases the channel.
 */
namespace KNmSurelBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Midas;
    using KactusDiscovery;
    using KNmSurelBD.ServiceReference;

    /// <summary>
    /// Uses AutoDual so COM clients can bind to the class members directly as well as through
    /// IKNmSurel; each AS_ method forwards to the service operation of the same name.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual), ProgId("KNmSurelBD.KNmSurel"), ComVisibleAttribute(true), GuidAttribute("1516AF26-787B-4532-92D2-D30AC871E69B")]
    public class KNmSurel : IKNmSurel, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy shared by every member; it stays null until Set_Appserver runs and is
        /// replaced on each reconnection.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can log in again with
        /// the same data after rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the login replayed by InicializaServer; g_Txterror becomes
        /// the exception message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values last given to Set_Appserver, reused by InicializaServer to build a new
        /// channel.
        /// </summary>
        string g_valueA, g_valueB;
        /// <summary>
        /// Appended to the exception type name when a call fails with a timeout, or with a
        /// communication error that is not retried, so the user is told to log in again.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant instead of an empty one.
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resultado == null) ? DBNull.Value : resultado;
            }
            catch (FaultException ex)
            {
                // FaultException is caught ahead of CommunicationException because it derives from
                // it; a fault raised by the service is passed on with its message only and is
                // never retried.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A broken or timed-out channel is rebuilt and the session logged in again, then
                // the same call runs once more with the same arguments; an exception from this
                // second attempt is not caught by the sibling handlers.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resultado == null) ? DBNull.Value : resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resultado == null) ? DBNull.Value : resultado;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with its type name followed directly by its
                // message, with no separator between them.
                throw new COMException(ex.GetType().FullName + ex.Message); 
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service takes non-null command text and an array of parameters, so null text
            // becomes empty and a DBNull parameter set becomes an empty string.
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            // A value that is not already an array is wrapped in a one-element array; for example
            // DBNull becomes "" above and then { "" } here.
            object[] parametros = (Params is object[]) ? (object[])Params : new object[] { Params };
            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's Params is reset to an empty string after the call; whatever the
                // service wrote back into parametros is not returned to it.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message); 
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull stands for no data and is sent as a one-element array holding an empty
            // string. Any other value must already be an object[], and because this cast runs
            // before the try, an InvalidCastException reaches the caller unconverted.
            object[] parametros = new object[1] { "" };
            if (!(Data is System.DBNull)) 
                parametros = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only communication errors are retried here; a timeout is reported with the
                // inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other AS_ members, this one never reconnects: a communication error
                // is reported with its bare message and a timeout with the inactivity message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call so that InicializaServer can replay this
                // login even if this call itself fails.
                g_data_in = p_data_in;

                // The input must be an object[]; any other type fails the cast and surfaces as a
                // COMException from the general catch.
                object[] localdatain = (object[])p_data_in;
                object[] remotedataout;
                int cod = com.ProgramLogin(localdatain, out remotedataout, out p_txtError);
                p_data_out = remotedataout;
                return cod;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // Channel failures are not thrown here. The method returns 0, with the error text
                // in p_txtError and a boxed 0 in p_data_out, so a lost connection reaches the
                // caller through the out values.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {
            // As in AS_DataRequest, DBNull is sent as { "" } and any other value must be an
            // object[].
            object[] parametros = new object[1] { "" };
            if (!(pDataIN is System.DBNull))
                parametros = (object[])pDataIN;

            try
            {
                object[] remotedataout;
                int cod = com.Generic(parametros, out remotedataout);
                pDataOUT = remotedataout;
                return cod;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) {
                // Neither communication errors nor timeouts are retried here; both report the
                // inactivity message after the exception type name.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) {
                // From here on, messages put two spaces between the exception type name and the
                // text, and EjecutarSQL is the only member below that retries.
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] remotedataout;
                // The cast sits inside the try, so a non-array argument becomes a COMException
                // naming InvalidCastException through the general catch.
                object[] localprogs = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(localprogs, pStParams, pStTipUsua, pStCodUsua, out remotedataout);
                pDataOUT = remotedataout;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                int cod = com.GenerarRMT(parametros);
                return cod;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // Variables declared in the try are out of scope in the catch blocks, and out
                // values must be assigned on every returning path, so each retry below repeats the
                // cast, the call and the copy into pDataOUT.
                object[] parametros = (object[])pDataIN;
                object[] remotedataout;
                int cod = com.EjecutarSQL(parametros, out remotedataout, out pStError);
                pDataOUT = remotedataout;
                return cod;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // Communication errors and timeouts reconnect, log in again and repeat the query
                // once, as in AS_ApplyUpdates.
                InicializaServer();
                object[] parametros = (object[])pDataIN;
                object[] remotedataout;
                int cod = com.EjecutarSQL(parametros, out remotedataout, out pStError);
                pDataOUT = remotedataout;
                return cod;
            }
            catch (TimeoutException ex) { 
                InicializaServer();
                object[] parametros = (object[])pDataIN;
                object[] remotedataout;
                int cod = com.EjecutarSQL(parametros, out remotedataout, out pStError);
                pDataOUT = remotedataout;
                return cod;
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #region Cliente Servicio
        /// <summary>
        /// Rebuilds the channel from the stored connection values and replays the stored login; the
        /// caller then retries its own operation after this returns.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a login result of exactly 1 raises, with the server's error text. When the
            // replayed login itself hits a channel error it returns 0, so no exception is raised
            // here and the caller's retry goes ahead on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Must be called before any other member, since every call goes through com. Each call
        /// aborts the previous channel, which may be faulted, and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so InicializaServer can rebuild it later with
            // the same values.
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort, unlike Close, returns without waiting and does not throw when the channel is
            // faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Nothing is released if Set_Appserver was never called.
            if (com != null)
            {
                // Close throws on a faulted channel, so a faulted one is aborted and any other is
                // closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
