// Stand-in for the application server: the service behind Listener. It answers from what it is
// sent, keeps the providers' tables for the whole process and runs no SQL.
namespace AppServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KNmSurelBD.ServiceReference;

    /// <summary>
    /// One instance a session.
    /// </summary>
    public class AppServerService : IAppServerService
    {
        private static readonly ConcurrentDictionary<string, List<object>> tablas = new ConcurrentDictionary<string, List<object>>();
        private static readonly ConcurrentDictionary<string, object> parametrosProveedor = new ConcurrentDictionary<string, object>();
        private string salidas;
        private object[] empresa;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> tabla = tablas.GetOrAdd(ProviderName, nombre => new List<object>());
            lock (tabla)
                tabla.AddRange(Delta as object[] ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> tabla;
            if (!tablas.TryGetValue(ProviderName, out tabla))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            object[] filas;
            lock (tabla)
                filas = tabla.Take(Count < 0 ? tabla.Count : Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", tablas.Keys.Concat(parametrosProveedor.Keys).Distinct());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object parametros;
            parametrosProveedor.TryGetValue(ProviderName, out parametros);
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            List<object> tabla = tablas[ProviderName];
            lock (tabla)
                return tabla[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            parametrosProveedor[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = null;
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Código de programa vacío");
            salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (object)("/programas/" + pStCodUsua + "/" + programa)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            if (pDataIN.Length == 0)
                throw new FaultException("Empresa vacía");
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }
    }
}
