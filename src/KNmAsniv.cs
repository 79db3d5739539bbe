/*
 * Exposes a COM-visible class that forwards each client call to a remote WCF service through a
 * channel proxy. It converts COM-style object and DBNull arguments into the object arrays the
 * service contract expects. Set_Appserver must run first to build the channel, and ProgramLogin
 * records the login input. Both are cached so InicializaServer can rebuild the channel and log in
 * again. Some methods react to a communication failure, and a few to a timeout, by reconnecting
 * and repeating the call once; other failures mostly reach the caller as COMException. Dispose
 * closes or aborts the channel.
 */
namespace KNmAsnivBD
{
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using ServiceReference;
    using KactusDiscovery;

    /// <summary>
    /// AutoDual exposes the public members to COM as a dual interface, so both late-bound and
    /// early-bound clients can call the AS_ methods that satisfy Midas.IAppServer and the IKNmAsniv
    /// members.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmAsnivBD.KNmAsniv")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C5E02943-E403-45E1-893B-F172BBC41E6B")]
    public class KNmAsniv : IKNmAsniv, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Channel proxy to the remote service; null until Set_Appserver runs, and replaced
        /// whenever InicializaServer reconnects. A call made before then raises a
        /// NullReferenceException, which the general handlers wrap in a COMException.
        /// </summary>
        IRemoteDataService com;

        /// <summary>
        /// Last login input and connection target, cached by ProgramLogin and Set_Appserver so
        /// InicializaServer can replay both; g_data_out and g_Txterror only receive the replayed
        /// login's outputs.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_host;
        string g_port;

        /// <summary>
        /// Fixed text reported in place of the exception's own message for timeouts, and for
        /// communication failures in methods that do not retry; the exception type name is prefixed
        /// to it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation needs a public parameterless constructor; no connection exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmAsniv() { }

        /// <summary>
        /// Rebuilds the channel from the cached host and port, then logs in again with the cached
        /// input. A result of 1 raises a COMException carrying the server's error text. A 0 from a
        /// failed login lets execution continue, so the caller's repeat runs on the new channel.
        /// Requires earlier Set_Appserver and ProgramLogin calls.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Each call stores a channel from a new wrapper in com, replacing any earlier one;
            // Dispose acts only on the channel held at that time.
            com = new ServiceWrapper<IRemoteDataService>(host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result from the service is returned to COM as DBNull.Value, so the caller
                // never receives a null reference.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? System.DBNull.Value;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one; otherwise server faults would trigger a reconnect instead
                // of reaching the caller.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The connection is rebuilt and the update sent once more. The repeat runs inside
                // the handler, so a second failure leaves the method as the raw WCF exception
                // rather than as a COMException.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? System.DBNull.Value;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? System.DBNull.Value;
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before the try, so the first call and any repeat send the
        /// same values: a null CommandText becomes "", and Params always reaches the service as an
        /// object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object result;

            // No puede ser null (variables mal inicializadas en VBNet pasan null en .Net)
            if (CommandText == null)
            {
                CommandText = "";
            }
            // La primera vez me llega un DBNull, (no tiene parametros)
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // Si me mandan un array los recibo como objet[], si no como string
            object[] parameters;
            // Arrays pass through unchanged; any other value, including the empty string produced
            // from DBNull above, is wrapped in a one-element array. For example, Params "abc"
            // becomes { "abc" } and DBNull becomes { "" }.
            if (Params is object[] && !(Params is System.DBNull))
            {
                parameters = ((object[])(Params));
            }
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // Params is set to the empty string after the call, so the caller's variable never
                // receives the parameter array the service may have updated through its ref
                // argument.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // Por si acaso lo necesitan recibir generico
            if (!(Data is System.DBNull))
            {
                // Any value that is not DBNull is cast directly, so a non-array value raises an
                // InvalidCastException here, before the try block and its COMException wrapping.
                data = ((object[])(Data));
            }
            else
            {
                data = new object[1];
                data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are repeated here; a timeout is reported at once
                // with the fixed text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects: both communication failures and timeouts become
                // COMExceptions straight away.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is cached before the cast, so InicializaServer replays exactly what
                // the last caller passed, even if this login then fails.
                g_data_in = p_data_in;
                object[] dataIn = ((object[])(p_data_in));
                object[] dataOut;
                // The service's object array output is handed back as a plain object, so COM
                // receives it as a variant.
                int result = com.ProgramLogin(dataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts do not throw. The out data becomes the boxed
                // integer 0, the error text is the exception message and the return is 0, which
                // InicializaServer does not treat as failure.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // Por si acaso lo necesitan recibir generico
            if (pDataIN is System.DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = ((object[])(pDataIN));
            }

            try
            {
                object[] dataOut;
                int result = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect; communication failures and timeouts both report the
                // exception type name followed by the fixed text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // This method and the ones after it join the type name and message with two
                // spaces, and none of them reconnect.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The program list must be an object array; the cast is inside the try, so a wrong
                // type reaches the caller as a COMException through the general handler.
                object[] programs = ((object[])(pArrPrograma));
                object[] dataOut;
                com.BuscarPathProgramaArreglo(programs, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dataIn = ((object[])(pDataIN));
                // Returns the service's integer result unchanged.
                return com.GenerarRMT(dataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                object[] dataIn = ((object[])(pDataIN));
                com.AsignaEmpresa(dataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this repeats the call once after either a communication failure or
        /// a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataIn;
            object[] dataOut;
            int result;

            try
            {
                dataIn = ((object[])(pDataIN));
                // The result code and pStError come straight from the service.
                result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the compiler cannot treat dataIn as assigned
                // once an exception has left the try block; the repeat then runs on the channel
                // rebuilt by InicializaServer.
                dataIn = ((object[])(pDataIN));
                result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                dataIn = ((object[])(pDataIN));
                result = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (System.Exception ex)// Exception inesperada
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            // Guards against Dispose before Set_Appserver, when no channel exists.
            if (com != null)
            {
                // A faulted WCF channel must be aborted, because Close on it throws; in any other
                // state Close lets the channel shut down in an orderly way.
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
