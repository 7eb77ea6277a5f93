/*
 * Declares the WCF service contract that KNmPadis calls through its channel, one operation for
 * each forwarded call. SessionMode.Required needs a session-capable binding, so all calls on one
 * channel share a server session and a rebuilt channel starts a new one. Each Action and
 * ReplyAction must match the server's contract exactly, or WCF cannot dispatch the message.
 * ServiceKnownType(object[]) lets object-typed parameters and results carry object arrays through
 * serialization.
 */
namespace KNmPadisBD.ServiceReference {
    using System;
    
    
    /// <summary>
    /// ConfigurationName is the contract name that the client endpoint configuration refers to;
    /// Namespace joins with the interface and operation names to form each Action below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPadisWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPadisWCF {
        
        /// <summary>
        /// Delta is object-typed, so the known type lets an object array travel in it; ErrorCount
        /// and OwnerData return in the reply message.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPadisWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is typed object[] here though COM passes it as object, so KNmPadis has to wrap
        /// single values into an array before this call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPadisWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is typed object[], which is what the DBNull-to-{""} conversion in KNmPadis
        /// produces.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPadisWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPadisWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPadisWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPadisWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AS_Execute", ReplyAction="http://kactus/IKNmPadisWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Its int result is what KNmPadis returns and what InicializaServer compares with 1; the
        /// output array and error text travel as out parts of the reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPadisWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <summary>
        /// Object arrays go both ways, and the known type lets elements that are themselves object
        /// arrays be serialized.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/Generic", ReplyAction="http://kactus/IKNmPadisWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// DateTime is a primitive for the serializer, so this operation needs no known type.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPadisWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <summary>
        /// The operation is not marked one-way, so even this void call waits for its ReplyAction
        /// and server failures reach the caller.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPadisWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// The result comes only through the out array; the operation itself returns nothing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPadisWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPadisWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPadisWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns a code together with an output array and error text as out parts of the reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPadisWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPadisWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
