namespace KBpTipEvBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBpTipEvWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKBpTipEvWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBpTipEvWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_GetRecords", ReplyAction="http://kactus/IKBpTipEvWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_DataRequest", ReplyAction="http://kactus/IKBpTipEvWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBpTipEvWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_GetParams", ReplyAction="http://kactus/IKBpTipEvWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_RowRequest", ReplyAction="http://kactus/IKBpTipEvWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AS_Execute", ReplyAction="http://kactus/IKBpTipEvWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/ProgramLogin", ReplyAction="http://kactus/IKBpTipEvWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/Generic", ReplyAction="http://kactus/IKBpTipEvWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBpTipEvWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBpTipEvWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBpTipEvWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/GenerarRMT", ReplyAction="http://kactus/IKBpTipEvWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBpTipEvWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpTipEvWCF/EjecutarSQL", ReplyAction="http://kactus/IKBpTipEvWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
