/*
 * Declares the COM contract, under a fixed interface GUID, that COM clients use to reach a remote
 * application service: setting the connection, logging in, generic calls, SQL execution, server
 * date lookup, program path lookup and company assignment.
 */
namespace KNmSurelBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), GuidAttribute("60777718-65E8-4CB0-98C5-6ED1758AAF20")]
    public interface IKNmSurel
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams , string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
