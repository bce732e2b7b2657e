/*
 * Wraps a session-based WCF service in a COM-visible object. Each call from a COM client is
 * forwarded through the channel proxy held in `com`, after COM-style arguments (DBNull, boxed
 * arrays) are converted into the `object[]` shapes the service contract expects. Set_Appserver
 * must run first to build the channel, and ProgramLogin must run next because it caches its input
 * for later reconnects. On a CommunicationException, and in two methods also on a
 * TimeoutException, a method rebuilds the channel and logs in again through InicializaServer, then
 * repeats its service call once. Every other failure is rethrown as a COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmCapHEBD
{
    /// <summary>
    /// COM contract for the non-IAppServer operations. A fixed Guid keeps the interface identity
    /// stable for clients registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("0C6F8CC0-95EB-4F26-9BE1-1AF624F5AF54")]
    public interface IKNmCapHE
    {
        void Set_Appserver(string host, string port);
        /// <summary>
        /// The return code is read by InicializaServer, which treats 1 as a failed login. A
        /// CommunicationException or TimeoutException makes this method return 0 rather than throw.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual generates a dual class interface, so all public members, including the
    /// Midas.IAppServer methods, are reachable from early- and late-bound COM clients through this
    /// ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCapHEBD.KNmCapHE")]
    [ComVisible(true)]
    [Guid("7F939425-C6DD-49D9-8E21-6244A043A8FB")]
    public class KNmCapHE : IKNmCapHE, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy to the service. It is null until Set_Appserver runs, so an earlier call
        /// dereferences null; each catch-all handler turns that into a COMException carrying the
        /// exception's type name.
        /// </summary>
        ServiceReference.IBridgeWcfService com;

        #region Global
        /// <summary>
        /// Text sent to the COM client in place of the exception message when a communication
        /// failure or timeout is not retried. It is appended to the exception's full type name.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer on every reconnect.
        /// It is null if ProgramLogin has not been called.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the login output during reconnects only; callers never read it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the server's error text from a reconnect login and becomes the COMException
        /// message when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to rebuild the channel after a
        /// failure.
        /// </summary>
        private string g_host;
        private string g_port;


        public KNmCapHE()
        {

        }

        /// <summary>
        /// Rebuilds the channel and repeats the login with the cached arguments. Only a return of 1
        /// stops the retry. For example, if the reconnect login itself hits a
        /// CommunicationException, ProgramLogin returns 0, nothing is thrown here, and the caller
        /// goes on to its single retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion Global

        #region Appserver
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Each call aborts the previous channel, usually faulted by then, and replaces it.
            // Values are cached for reconnects in InicializaServer.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Set_Appserver and Dispose both cast the wrapper's Channel to IClientChannel, so the
            // proxy must also implement that interface.
            com = new ServiceWrapper<ServiceReference.IBridgeWcfService>(host, port).Channel;
        }
        #endregion Appserver


        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IAppServer Members

        /// <summary>
        /// Retries on both communication failures and timeouts. A null reply is returned as
        /// DBNull.Value, which COM marshals as a Null variant instead of an empty object.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its handler has to come
            // first. Errors the server reports as faults are therefore passed to the client and
            // never trigger a reconnect.
            try
            {
                object p = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (p == null)
                {
                    return System.DBNull.Value;
                }
                return p;
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so a second failure is not caught by the
                // sibling handlers and propagates unchanged to the COM caller.
                InicializaServer();
                object p = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (p == null)
                {
                    return System.DBNull.Value;
                }
                return p;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object p = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (p == null)
                {
                    return System.DBNull.Value;
                }
                return p;

            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Normalizes COM inputs before calling the service, because the contract needs a non-null
        /// string and an object[]. Examples: Params of DBNull becomes "" and is then wrapped as
        /// {""}; Params of 5 becomes {5}; an existing object[] is passed through as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] oParams;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                oParams = (object[])Params;
            }
            else
            {
                oParams = new object[1] { Params };
            }

            try
            {
                object p = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                // Params is reset to "" after each successful call. Any values the service writes
                // back into oParams are therefore not returned to the COM caller.
                Params = "";
                return p;
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object p = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return p;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object p = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return p;
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }


        /// <summary>
        /// Data is cast to object[] unless it is DBNull. A non-array value throws
        /// InvalidCastException inside the try, and the catch-all reports it with its type name.
        /// Only communication failures are retried; a timeout produces the Message text instead.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, object Data)
        {
            object[] oParams = null;
            try
            {
                if (!(Data is System.DBNull))
                {
                    oParams = (object[])Data;
                }
                else
                {
                    oParams = new object[1] { "" };
                }
                return com.AS_DataRequest(ProviderName, oParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                // oParams was assigned before the failed call, so the retry resends the same
                // array.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, oParams);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }

        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one reconnect and retry on a communication
        /// failure, no retry on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// OwnerData is passed by ref on both attempts, so the retry sends the caller's value as it
        /// stands after the failed call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Row is forwarded untouched, with no DBNull or array normalization. The service receives
        /// whatever variant the client supplied.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Never reconnects. Communication failures surface directly with their own message, so the
        /// client must decide whether to repeat the command.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }


        #endregion IAppServer Members


        #region IKNmCapHE Members

        /// <summary>
        /// The input is cached before the call, so a later reconnect replays it even if this first
        /// login fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT;
                // The cast requires p_data_in to be an object[] or null. Anything else goes to the
                // final catch, which reports only the message, without the type name.
                int p = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return p;
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                // p_data_out is set to a boxed 0 rather than an array, so callers that read it
                // after a return of 0 must not assume an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
        }
        /// <summary>
        /// DBNull input is sent as the single-element array {""}. This method never reconnects:
        /// both communication failures and timeouts are reported with the Message text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] oParams;
            try
            {
                if (pDataIN is System.DBNull)
                {
                    oParams = new object[1] { "" };
                }
                else
                {
                    oParams = (object[])pDataIN;
                }
                object[] pDataOUTObj;
                int p = com.Generic(oParams, out pDataOUTObj);
                pDataOUT = pDataOUTObj;
                return p;
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                   ex.GetType().FullName + Message
               );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// From here on, error messages put two spaces between the exception type name and the
        /// text, unlike the IAppServer methods above.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " +
                    ex.Message
                );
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
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[] or null. The cast runs inside the try, so any other
        /// type is reported through the catch-all.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUTObj;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTObj);
                pDataOUT = pDataOUTObj;
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// The int result comes straight from the service. There is no reconnect path, so a dropped
        /// channel fails every call until the client calls Set_Appserver again.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Same cast and error mapping as GenerarRMT, with no result to return.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (TimeoutException ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " + Message
                );
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// Besides AS_ApplyUpdates, this is the only method that retries after a timeout as well as
        /// after a communication failure. The same unmodified input is resent.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUTObj;
                int p = com.EjecutarSQL((object[])pDataIN, out pDataOUTObj, out pStError);
                pDataOUT = pDataOUTObj;

                return p;
            }
            catch (FaultException ex)
            {
                throw new COMException(
                    ex.Message
                );
            }
            catch (CommunicationException)
            {
                // If the reconnect login returns 1, InicializaServer throws a COMException here
                // and the SQL is not resent.
                InicializaServer();
                object[] pDataOUTObj;
                int p = com.EjecutarSQL((object[])pDataIN, out pDataOUTObj, out pStError);
                pDataOUT = pDataOUTObj;

                return p;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataOUTObj;
                int p = com.EjecutarSQL((object[])pDataIN, out pDataOUTObj, out pStError);
                pDataOUT = pDataOUTObj;

                return p;
            }
            catch (Exception ex)
            {
                throw new COMException(
                    ex.GetType().FullName + "  " +
                    ex.Message
                );
            }
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed cleanly and Close would throw, so it is aborted
        /// instead. Only the current channel is left to release; Set_Appserver has aborted those it
        /// replaced.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    // Close is not wrapped in a try here, so a failure while closing a healthy
                    // channel propagates out of Dispose.
                    channel.Close();
                }
            }
        }
        #endregion IKNmCapHE Members
    }
}
