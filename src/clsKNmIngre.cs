/*
 * Exposes a WCF service to COM clients: each public method forwards its arguments over the channel
 * held in com and turns failures into a COMException. Set_Appserver must run first, since it is
 * the only code that creates the channel, and ProgramLogin should follow, because it keeps its
 * input in g_data_in. When some calls hit a CommunicationException, InicializaServer rebuilds the
 * channel from the stored endpoint values, replays that login and sends the call once more; other
 * calls only report the failure. Variant arguments arrive as object and are cast to object[]
 * before sending, and in some methods DBNull becomes a one-element array holding an empty string.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;



using KactusDiscovery;
using KNmIngreBD.ServiceReference;

namespace KNmIngreBD
{
    /// <summary>
    /// COM-facing contract under a fixed GUID. Arrays travel as object because COM passes them as
    /// variants, and the class casts them to object[] before forwarding them to the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("605DA9AC-7B37-4E8C-B9F1-051DE1A277E5")]
    public interface IKNmIngre
    {
        /// <summary>
        /// Must be called before any other member, because it both stores the two values for later
        /// reconnects and creates the channel.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// A return of 1 from the class's implementation also covers communication and timeout
        /// failures, with the error text placed in p_txtError instead of an exception.
        /// </summary>
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        Int32 DiviPol(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes every public method of the class, including the AS_ members of
    /// Midas.IAppServer, through a dual interface, so both early- and late-bound COM callers can
    /// reach them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmIngreBD.KNmIngre")]
    [Guid("83409EC8-A818-4965-892F-334DEED985E1")]

    public class KNmIngre : IKNmIngre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// This text is shown to the COM client when a call that is not retried fails on
        /// communication or timeout. It is prefixed with the exception type name.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service. It is null until Set_Appserver runs and is replaced each time
        /// Set_Appserver runs again.
        /// </summary>
        IKNmIngreWCF com;

        /// <summary>
        /// Last input passed to ProgramLogin, which InicializaServer replays to log in again on a
        /// new channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the outputs of the replayed login. Only the error text
        /// is read, and only when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint values last given to Set_Appserver, reused by InicializaServer when the channel
        /// is rebuilt.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Leaves com null, so Set_Appserver has to be called before any forwarding method.
        /// </summary>
        public KNmIngre()
        {
        }


        /// <summary>
        /// Sends a delta to the service. A communication failure reconnects and sends it once more,
        /// while a timeout reconnects without resending.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            try
            {
                Object retorno;
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, so the COM caller receives a Null variant
                // instead of an empty reference.
                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (FaultException oEx)
            {
                // FaultException must be caught before CommunicationException because it derives
                // from it. The service's fault text is passed on without the type name.
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so anything it throws, including a second
                // CommunicationException, reaches the caller unconverted. If the replayed login
                // fails, InicializaServer throws first and the delta is not resent.
                InicializaServer();
                Object retorno;
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (TimeoutException oException)
            {
                // The server may have applied the delta before the reply timed out, so only the
                // channel is opened again and the delta is not sent again.
                InicializaServer();
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                // Any other failure carries its type name directly followed by its message, with
                // no separator.
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        /// <summary>
        /// Normalizes Params into an object[] before the call and clears it afterwards. Unlike the
        /// other AS_ methods, it retries after a timeout as well as after a communication failure.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            Object retorno;
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Worked cases: DBNull becomes "", which is not an array, so the service receives
            // [""]. An object[] is sent as it is, and a single value such as 5 is wrapped as [5].
            if (Params is DBNull)
            {
                Params = "";
            }
            Object[] parameter;
            if ((Params is object[]) && !(Params is DBNull))
            {
                parameter = (Object[])Params;
            }
            else
            {
                parameter = new object[1];
                parameter[0] = Params;
            }
            try
            {
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                // Params is reset to "" after every successful send. Values the service writes
                // back into parameter are not copied to the caller's Params.
                Params = "";
                return retorno;
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                // A read can be repeated without side effects, so a timeout here reconnects and
                // asks again.
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        /// <summary>
        /// The cast runs before the try, so a non-DBNull value that is not an object[] fails with
        /// InvalidCastException rather than a COMException. DBNull is sent as [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] parameter;
            if (!(Data is DBNull))
            {
                parameter = (Object[])Data;
            }
            else
            {
                parameter = new Object[1];
                parameter[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parameter);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameter);
            }
            catch (TimeoutException oException)
            {
                // A timeout neither reconnects nor retries, and the next call reuses the same
                // channel.
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting when the channel fails with a communication error. A
        /// timeout only reports Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so whatever the service returns in it reaches the COM
        /// caller, including on the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }


        /// <summary>
        /// Same pattern as AS_GetParams: one reconnect-and-retry on a communication failure, and no
        /// retry on a timeout.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        /// <summary>
        /// Never reconnects or retries. A communication failure reaches the client as a
        /// COMException carrying only the original message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }

        #region Metodos Say

        #region ProgramLogin
        /// <summary>
        /// Logs in on the current channel. It reports communication and timeout failures through
        /// the return value instead of throwing, and InicializaServer depends on this.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so even a login that fails is
                // the one InicializaServer replays later.
                g_data_in = p_data_in;
                object[] lArrDatosIn = (object[])p_data_in;
                object[] lArrDatosOut;
                int retorno = com.ProgramLogin(lArrDatosIn, out lArrDatosOut, out p_txtError);
                p_data_out = lArrDatosOut;
                return retorno;
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                // Both transport failures give p_data_out the value 0, the exception text as the
                // error, and a return of 1.
                p_data_out = 0;
                p_txtError = oException.Message;
                return 1;
            }
            catch (TimeoutException oException)
            {
                p_data_out = 0;
                p_txtError = oException.Message;
                return 1;
            }
            catch (Exception oEx)
            {
                // Unlike most methods, a general failure here carries only its message and no type
                // name.
                throw new COMException(oEx.Message);
            }
        }
        #endregion

        #region Generic
        /// <summary>
        /// DBNull input is sent as [""]. No failure reconnects, and both transport errors report
        /// Message.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataInTemporal;
            if (pDataIN is DBNull)
            {
                pDataInTemporal = new Object[1];
                pDataInTemporal[0] = "";
            }
            else
            {
                pDataInTemporal = (object[])pDataIN;
            }

            try
            {
                Object[] pDataOUTTemp;
                int retorno = com.Generic(pDataInTemporal, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;
                return retorno;
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + oEx.Message);
            }
        }
        #endregion

        #region BuscarFechaServidor
        /// <summary>
        /// Forwards the call with no retry. From here on, each error text separates the type name
        /// and the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #region ActualizarSalidas
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #region BuscarPathProgramaArreglo
        /// <summary>
        /// The cast sits inside the try, so a value that is not an object[] ends in the general
        /// catch as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lArrPrograma = (object[])pArrPrograma;
                object[] lArrDatosOut;
                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lArrDatosOut);
                pDataOUT = lArrDatosOut;
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #region GenerarRMT
        /// <summary>
        /// Forwards the array with no retry. The service's integer result is returned unchanged.
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lArrDatosIn = (object[])pDataIN;
                return com.GenerarRMT(lArrDatosIn);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #region AsignaEmpresa
        /// <summary>
        /// Same forwarding pattern as GenerarRMT, with no return value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lArrDatosIn = (object[])pDataIN;
                com.AsignaEmpresa(lArrDatosIn);
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #region EjecutarSQL
        /// <summary>
        /// Runs a statement on the service. A communication failure reconnects and runs it once
        /// more, while a timeout only reconnects.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lArrDatosIn = (object[])pDataIN;
                object[] lArrDatosOut;
                int lRetorno = com.EjecutarSQL(lArrDatosIn, out lArrDatosOut, out pStError);
                pDataOUT = lArrDatosOut;
                return lRetorno;
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because the variable declared inside the try is out of
                // scope in the catch.
                object[] lArrDatosIn = (object[])pDataIN;
                object[] lArrDatosOut;
                int lRetorno = com.EjecutarSQL(lArrDatosIn, out lArrDatosOut, out pStError);
                pDataOUT = lArrDatosOut;
                return lRetorno;
            }
            catch (TimeoutException oException)
            {
                // The statement may have run on the server before the reply timed out, so only the
                // channel is opened again and the statement is not run again.
                InicializaServer();
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #region DiviPol
        /// <summary>
        /// Forwards the call with no retry. pStError comes back only when the call succeeds, since
        /// every failure throws.
        /// </summary>
        public Int32 DiviPol(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] lArrDatosIn = (object[])pDataIn;
                object[] lArrDatosOut;
                int retorno = com.DiviPol(lArrDatosIn, out lArrDatosOut, out pStError);
                pDataOut = lArrDatosOut;
                return retorno;
            }
            catch (FaultException oEx)
            {
                throw new COMException(oEx.Message);
            }
            catch (CommunicationException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException oException)
            {
                throw new COMException(oException.GetType().FullName + "  " + Message);
            }
            catch (Exception oEx)
            {
                throw new COMException(oEx.GetType().FullName + "  " + oEx.Message);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Rebuilds the channel and replays the stored login. When that login returns 1, it throws
        /// a COMException with the login's error text, which stops the caller before its retry.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);
            // InicializaServer replays the last ProgramLogin input kept in g_data_in on the new
            // channel. A return of 1 is treated as a rejected login, and so is a communication or
            // timeout error in ProgramLogin, which also returns 1.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores both values for InicializaServer, discards any previous channel and creates a new
        /// one.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // The session is tied to this channel (SessionMode.Required), so a new channel starts
            // a new server session. That is why InicializaServer logs in again afterwards. The
            // channel it replaces is aborted, so its session and socket are released.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // ServiceWrapper is built from the two values, and only its Channel is kept.
            com = new ServiceWrapper<IKNmIngreWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. A null
        /// channel, meaning Set_Appserver never ran, needs nothing released.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
    }
}
