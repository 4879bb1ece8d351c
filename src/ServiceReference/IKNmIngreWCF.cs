using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmIngreBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmIngreWCF", SessionMode = SessionMode.Required)]
    public interface IKNmIngreWCF 
    {
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmIngreWCF/AS_ApplyUpdatesResponse")]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmIngreWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object[] Params, ref Object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmIngreWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, Object[] Data); 

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmIngreWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmIngreWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmIngreWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AS_Execute", ReplyAction = "http://kactus/IKNmIngreWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmIngreWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/Generic", ReplyAction = "http://kactus/IKNmIngreWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmIngreWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmIngreWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmIngreWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmIngreWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmIngreWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmIngreWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmIngreWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmIngreWCF/DiviPol", ReplyAction = "http://kactus/IKNmIngreWCF/DiviPolResponse")]
        [ServiceKnownType(typeof(object[]))]
        int DiviPol(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
