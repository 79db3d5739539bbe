namespace KNmAsnivBD.ServiceReference
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;

    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmAsnivWCF", SessionMode = SessionMode.Required)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IRemoteDataService
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AS_Execute", ReplyAction = "http://kactus/IKNmAsnivWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmAsnivWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmAsnivWCF/Generic", ReplyAction = "http://kactus/IKNmAsnivWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmAsnivWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmAsnivWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmAsnivWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmAsnivWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmAsnivWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmAsnivWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmAsnivWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
