/*
 * Exposes a remote WCF service to COM clients through a registered class that forwards each call
 * to one channel and turns WCF failures into COMException. Set_Appserver builds the channel from a
 * host and port and keeps them, and ProgramLogin caches its input, so InicializaServer can later
 * rebuild the channel and log in again with the same data. AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest reconnect and retry once when the connection
 * drops, and AS_GetRecords also does so on a timeout. The other calls report a dropped connection
 * or timeout as an error carrying the fixed inactivity text. Dispose releases the current channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;


namespace KNmPadisBD
{
    /// <summary>
    /// The GUID fixes this interface's identity for registered COM clients, so changing it means
    /// existing clients no longer find the interface.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("EC388056-A795-4E0B-98FD-E46C7883176C")]
    public interface IKNmPadis
    {
        /// <summary>
        /// Must run before any call that reaches the channel, since the channel field stays null
        /// until then; each call replaces the channel with a fresh one for the given host and port.
        /// </summary>
        void Set_Appserver(string host, string port);

        /// <summary>
        /// Returns the server's result code, or 1 when the server cannot be reached, and also caches
        /// the input, so later reconnects can log in again with the same data.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// DBNull input becomes a one-element array holding an empty string, and any other input
        /// must be an object array; returns the server's code with its output array.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// The value comes from the server, not from the local clock.
        /// </summary>
        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// pArrPrograma must be an object array; the server's result array comes back through
        /// pDataOUT.
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,string pStTipUsua, string pStCodUsua,out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// pStError carries the server's error text; on a dropped connection or timeout a
        /// COMException is raised instead of returning a code.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// ProgId is the name late-bound clients create this class by; AutoDual exposes every public
    /// member, not only the interface members, through a dual class interface whose layout follows
    /// member order, so reordering public members changes it for early-bound clients.
    /// </summary>
    [GuidAttribute("F425D874-DA20-47CF-BF9C-CB4B81F28723")]
    [ProgId("KNmPadisBD.KNmPadis")]
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    public class KNmPadis : IKNmPadis, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on each Set_Appserver, including the one inside InicializaServer; Dispose casts
        /// it to IClientChannel, so the object taken from the wrapper's Channel property has to
        /// implement that interface.
        /// </summary>
        private ServiceReference.IKNmPadisWCF com; //'servidor que se desgloza en la conexion a la coneccion
        /// <summary>
        /// Input of the last ProgramLogin call, stored before any cast or server call and replayed
        /// by InicializaServer.
        /// </summary>
        private object g_data_in; 
        /// <summary>
        /// Receives the output of the relogin done by InicializaServer.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of that relogin, used as the COMException message when the relogin returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port kept by Set_Appserver so InicializaServer can build an equal channel
        /// again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended right after the exception type name in connection-loss and timeout errors, e.g.
        /// "System.TimeoutException" followed by this text; some methods put two spaces between
        /// them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Rebuilds the channel and logs in again with the cached input. A result of 1, which
        /// ProgramLogin also returns for a dropped connection or timeout, raises a COMException
        /// with the relogin's error text; any other code lets the caller's retry go ahead. A server
        /// fault during the relogin surfaces as the COMException thrown by ProgramLogin.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_host, g_port);
            // ProgramLogin stores g_data_in into the cache again, so repeated reconnects keep
            // replaying the last login data the caller supplied.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                 throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }       
        }

        #region IAppServer Members

        /// <summary>
        /// Applies a delta. Neither a dropped connection nor a timeout is retried here: the delta
        /// might already have been applied on the server.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop hands back as a null
                // variant rather than an empty one.
                if( result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // The server's fault message passes through unchanged, without the type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other error is reported as the exception type name followed directly by its
                // message, with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM-side Params into the object array the contract expects: DBNull
        /// becomes "" and is then wrapped, giving {""}; an object array is passed on as that same
        /// array; any other single value, e.g. 5, becomes {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = ""; 

            if (Params is DBNull)
                Params = ""; 

            object[] obj;
            object result;
            if( Params is object[] && !( Params is DBNull ) )
                obj = (object[])Params;
            else
                obj = new object[]{ Params };

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // Params is reset to an empty string on return, so whatever the server wrote into
                // obj is not handed back to the COM caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The channel is rebuilt and the call repeated once with the same obj; the retry
                // sits outside the try, so a second failure reaches the caller unwrapped rather
                // than as a COMException.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                // Same single retry for a timeout, reusing obj and OwnerData.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data other than DBNull must be an object array, and the cast runs before the try, so
        /// another type throws InvalidCastException straight to the caller; DBNull becomes {""},
        /// while null Data is not DBNull and goes through as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj;

            if (!(Data is DBNull))
                obj = (object[])Data;
            else
                obj = new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a dropped connection is retried, once, after reconnecting; a timeout is
                // reported without retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so nothing is converted; it follows the same reconnect-once rule as
        /// AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-once rule; OwnerData is a ref parameter of the contract too, so the
        /// server's value for it reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is sent as given, without the DBNull or array conversion done for Data and Params
        /// above.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Not retried on a dropped connection; that failure is wrapped with only its own message,
        /// unlike the other methods that use the type name and the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion IAppServer Members

        #region IKNmPadis Members

        public void Set_Appserver(string host, string port)
        {
            // Se guardan los datos para reiniciarlos en caso de necesitarse
            g_host = host;
            g_port = port;

            // Host and port are stored first, so they remain available to InicializaServer even
            // when building the channel throws.
            com = new KactusDiscovery.ServiceWrapper<KNmPadisBD.ServiceReference.IKNmPadisWCF>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Cached before the cast, so even input that is not an object array replaces the
                // cached login data.
                g_data_in = p_data_in; //'variable para guardar el data in generico
                object[] dataIn = (object[])p_data_in;
                object[] dataOut;
                int resultado = com.ProgramLogin(dataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException is also a CommunicationException, so this earlier catch keeps
                // server faults out of the return-1 path and raises them as COMException.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A dropped connection or timeout is returned as code 1 with the exception text
                // instead of being thrown; p_data_out is a boxed 0 here, so callers check the code
                // before reading it as an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Input is cast before the try, so a value that is neither DBNull nor an object array
        /// throws InvalidCastException rather than a COMException. There is no reconnect: a dropped
        /// connection or timeout is reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataInt;

            if (pDataIN is System.DBNull)
                pDataInt = new object[] { "" };
            else
                pDataInt = (object[])pDataIN;

            try 
            {
                object[] dataOut;
                int resultado = com.Generic(pDataInt, out dataOut);
                pDataOUT = dataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect here either; in this method and those below, the type name and text are
        /// separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns nothing, so success is known only by the absence of a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma sits inside the try, so a wrong type comes back as a
        /// COMException whose text starts with "System.InvalidCastException" and two spaces.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams ,string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArrayPrograma = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(pArrayPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Returns the server's integer result as is; the input must be an object array.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pArrayData = (object[])pDataIN;
                return com.GenerarRMT(pArrayData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Asigna la empresa que consulta como variable global para cargar la conexion
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // InicializaServer replays only the login, not this call, so after a reconnect
                // made by one of the retrying methods the new channel has not received this
                // assignment.
                object[] pArrayData = (object[])pDataIN;
                com.AsignaEmpresa(pArrayData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta una orden SQL en la conexion
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast runs inside the try, so non-array input arrives as a COMException
                // naming InvalidCastException.
                object[] pArrayData = (object[])pDataIN;
                object[] pdataOut;
                int pResult = com.EjecutarSQL(pArrayData, out pdataOut, out pStError);
                pDataOUT = pdataOut;
                return pResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Not retried: the command might already have run on the server.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion IKNmPadis Members
        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead, and so is a
        /// channel still Opened after a dropped connection, whose Close fails on the socket. Only the
        /// current channel is released; channels replaced earlier are not.
        /// </summary>
        public void Dispose()
        {
            // An instance whose channel was never built has a null channel, and Dispose then does
            // nothing.
            if (com != null)
            {
                // The state is checked before choosing Close or Abort, and a Close that still
                // fails with a CommunicationException falls back to Abort, so Dispose does not
                // pass that exception on.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion IDisposable Members

    }
}
