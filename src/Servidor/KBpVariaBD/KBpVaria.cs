/*
 * Exposes a COM object that forwards each call to a WCF service channel held in `com`. It converts
 * COM-style arguments (DBNull, plain object) into the object[] shapes the contract expects, and
 * turns service exceptions into COMException. Set_Appserver must run before any other call because
 * it builds the channel. ProgramLogin records its input so InicializaServer can rebuild the
 * channel and log in again with the same data. Some methods react to a lost connection by
 * reconnecting and repeating the call once; the rest report the failure. Dispose ends the channel
 * according to its state.
 */
using KactusDiscovery;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KBpVariaBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind to these members both
    /// early and late through the ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("D11262EA-A2E4-4378-915E-238CB6EDFDB9")]
    [ProgId("KBpVariaBD.KBpVaria")]
    public class KBpVaria : IKBpVaria, IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that fails inside the try
        /// blocks, and the general handlers rethrow it as a COMException.
        /// </summary>
        ServiceReference.IKBpVariaWCF com;
        /// <summary>
        /// Text appended after the exception type name when a timeout or connection failure is
        /// reported instead of retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KBpVaria()
        {
        }
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer when reconnecting.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of replayed logins; nothing reads it back.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Address and port saved by Set_Appserver so InicializaServer can recreate the channel.
        /// </summary>
        string g_IpDestino;
        string g_Puerto;
        /// <summary>
        /// Rebuilds the channel and repeats the login with the saved data. Only a return of 1
        /// raises a COMException carrying the server's error text. A login that itself cannot reach
        /// the server returns 0, so no exception is thrown here and the retried call is what fails
        /// next.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_IpDestino, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #region IAppServer 
        /// <summary>
        /// On a connection failure or timeout it reconnects and retries once. A null result becomes
        /// DBNull.Value, so the COM caller receives a Null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return DBNull.Value;
                return ret;
            }
            catch (FaultException ex)
            {
                // This handler must stay ahead of the CommunicationException one. FaultException
                // derives from CommunicationException, and in the other order service-side faults
                // would trigger a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // An exception thrown by this retry is not handled by the sibling catch clauses.
                // It therefore leaves the method as the raw WCF exception, not as a COMException.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return DBNull.Value;
                return ret;
            }
            catch (TimeoutException)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own handler to get the same reconnect-and-retry treatment.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return DBNull.Value;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes COM input before the call. A Null Params becomes "" and is wrapped in a
            // one-element array. An array passes through unchanged, and any other single value is
            // wrapped. For example, Null yields { "" } and "x" yields { "x" }.
            if (CommandText == null)
                CommandText = "";
            if (Params == DBNull.Value)
                Params = "";
            object[] arrParams;
            if ((Params as object[]) != null && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After each successful call the caller's ref Params is reset to an empty string.
                // Whatever the service writes back into arrParams is not passed on.
                Params = "";
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj;

            // A Null Data becomes { "" }. Any other value must already be an object[]. Because
            // this cast runs before the try, a mismatch escapes as InvalidCastException rather
            // than COMException.
            if (Data != DBNull.Value)
                obj = (object[])Data;
            else
            {
                obj = new object[1];
                obj[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a connection failure triggers a reconnect and retry here.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException ex)
            {
                // Timeouts are reported, not retried. The text is the type name followed directly
                // by Message with no separator, e.g. "System.TimeoutException" then the inactivity
                // notice.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                // Same policy as AS_DataRequest: reconnect once on a connection failure, report
                // timeouts.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // Same policy as AS_DataRequest: reconnect once on a connection failure, report
                // timeouts.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Same policy as AS_DataRequest: reconnect once on a connection failure, report
                // timeouts.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No retry path in this method. A connection failure is reported with only the
                // exception's own message, and a timeout with the type name plus Message.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Stores the address for later reconnections and replaces `com` with a new channel built
        /// from it.
        /// </summary>
        public void Set_Appserver(string pStIpDestino, string pStPuerto)
        {
            g_IpDestino = pStIpDestino;
            g_Puerto = pStPuerto;
            com = new ServiceWrapper<ServiceReference.IKBpVariaWCF>(pStIpDestino, pStPuerto).Channel;
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The input is saved before the cast and the call, so a later reconnect replays it even if
        /// this login fails. The COM object must hold an object[]; otherwise the cast fails and is
        /// rethrown as COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures and timeouts are returned rather than thrown: 0 as the
                // result, 0 as the output, and the exception text as the error.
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
                throw new COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;
            // A Null input becomes { "" }. Any other value is cast outside the try, so a non-array
            // escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                DataIN=new object[1];
                DataIN[0]="";
            }
            else
            {
                DataIN=(object[])pDataIN;
            }
            try
            {
                object[] DataOUT;
                int ret = com.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)//server down
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)//server down
            {
                // From here on the messages insert two spaces between the type name and the text,
                // e.g. "System.TimeoutException  " followed by Message.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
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
            catch (CommunicationException ex)//server down
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument surfaces as a COMException
                // whose text starts with System.InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] DataOUT;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                pDataOUT = DataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)//server down
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The argument must be an object[]; a mismatch is reported through the general
                // handler. Connection failures are not retried.
                object[] DataIN = (object[])pDataIN;
                return com.GenerarRMT(DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)//server down
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same conversion and error policy as GenerarRMT; the call returns nothing.
                object[] DataIN = (object[])pDataIN;
                com.AsignaEmpresa(DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)//server down
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] DataIN;
            object[] DataOUT;
            int ret;
            try
            {
                // The cast sits inside the try, so a non-array input is reported by the general
                // handler and never reaches the retry handlers.
                DataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the whole call, including the cast, once after a
                // connection failure; the timeout handler below does the same.
                InicializaServer();
                DataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                DataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted channel throws. Otherwise Close
        /// ends the session the contract requires. Nothing happens when Set_Appserver was never
        /// called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
