namespace KNmTipexBD.ServiceReference {
    using System;
    
    
    /// <summary>
    /// ServiceContract for WCF service
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmTipexWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmTipexWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmTipexWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(
                    string ProviderName, 
                    object Delta, 
                    int MaxErrors, 
                    out int ErrorCount, 
                    ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmTipexWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(
                    string ProviderName, 
                    int Count, 
                    out int RecsOut, 
                    int Options, 
                    string CommandText, 
                    ref object[] Params, 
                    ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmTipexWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmTipexWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_GetParams", ReplyAction="http://kactus/IKNmTipexWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmTipexWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AS_Execute", ReplyAction="http://kactus/IKNmTipexWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/ProgramLogin", ReplyAction="http://kactus/IKNmTipexWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/Generic", ReplyAction="http://kactus/IKNmTipexWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmTipexWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmTipexWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmTipexWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/GenerarRMT", ReplyAction="http://kactus/IKNmTipexWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmTipexWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmTipexWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmTipexWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
