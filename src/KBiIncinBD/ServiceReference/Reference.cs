namespace KBiIncinBD.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiIncinWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKBiIncinWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiIncinWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiIncinWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiIncinWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiIncinWCF/AS_GetProviderNamesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_GetParams", ReplyAction="http://kactus/IKBiIncinWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiIncinWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AS_Execute", ReplyAction="http://kactus/IKBiIncinWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/ProgramLogin", ReplyAction="http://kactus/IKBiIncinWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/Generic", ReplyAction="http://kactus/IKBiIncinWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiIncinWCF/BuscarFechaServidorResponse")]
        System.DateTime    BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKBiIncinWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKBiIncinWCF/ActualizarSalidasResponse")]
        void  ActualizarSalidas(string  pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKBiIncinWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKBiIncinWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void  BuscarPathProgramaArreglo(object [] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT );

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/GenerarRMT", ReplyAction="http://kactus/IKBiIncinWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiIncinWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiIncinWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiIncinWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
