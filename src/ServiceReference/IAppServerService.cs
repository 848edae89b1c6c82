namespace KNmSurelBD.ServiceReference
{
    using System.ServiceModel;
    using System;

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmSurelWCF", SessionMode = SessionMode.Required)]
    public interface IAppServerService
    {
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmSurelWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmSurelWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmSurelWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmSurelWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmSurelWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmSurelWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AS_Execute", ReplyAction = "http://kactus/IKNmSurelWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmSurelWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/Generic", ReplyAction = "http://kactus/IKNmSurelWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmSurelWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmSurelWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmSurelWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams , string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmSurelWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmSurelWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmSurelWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmSurelWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
