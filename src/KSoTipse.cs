/*
 * Exposes a COM component, registered under a ProgId, that forwards each interface call from a COM
 * client to a session-based WCF service through the channel held in com, and turns .NET failures
 * into COMException. Set_Appserver must run first to build the channel, and ProgramLogin then
 * opens the session. Both store their arguments in fields so that InicializaServer can rebuild the
 * channel and log in again. Service faults surface with their own message. Depending on the
 * method, lost connections and timeouts either trigger one reconnect-and-retry or are reported
 * with the fixed inactivity message. Loosely typed object arguments are turned into object[]
 * before they cross the wire.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;

namespace KSoTipseBD
{
    /// <summary>
    /// AutoDual exposes the class's own members as a dual interface alongside IKSoTipse, so both
    /// late-bound and early-bound COM clients can reach them; the Guid and ProgId fix its registry
    /// identity.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("84CDBB57-C51C-41E4-9ED3-5C00B7D82356")]
    [ProgId("KSoTipseBD.KSoTipse")]
    public class KSoTipse : IKSoTipse, IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel to the WCF service. It is null until Set_Appserver runs, so a call made
        /// earlier fails on a null reference inside the method's try and surfaces as a
        /// COMException.
        /// </summary>
        private ServiceReference.IKSoTipseWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer; g_data_out and
        /// g_Txterror receive only the outputs of that replayed login.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Endpoint saved by Set_Appserver so that a reconnect targets the same server.
        /// </summary>
        private string g_host = null;
        private string g_port = null;
        /// <summary>
        /// Fixed user-facing text that replaces the exception's own message when a lost connection
        /// or timeout is not retried. The exception's type name is prefixed with no separator in
        /// the AS_ methods and Generic, and with two spaces in the other methods.
        /// </summary>
        private String InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Retries once after a lost connection or a timeout. A null result becomes DBNull.Value,
        /// so the COM caller gets a Null variant rather than an empty one. An exception thrown by
        /// the retry leaves the method as it is, because sibling catch clauses do not handle code
        /// running inside a catch block.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lvResult;
            try
            {
                lvResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lvResult == null)
                    return DBNull.Value;
                return lvResult;
            }
            catch (FaultException e)
            {
                // FaultException is caught before CommunicationException because it derives from
                // it; C# rejects a catch clause placed after one that already catches its base
                // type.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects through InicializaServer, then repeats the same call once with the
                // same arguments, so ErrorCount and OwnerData come from this second call.
                InicializaServer();
                lvResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lvResult == null)
                    return DBNull.Value;
                return lvResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                lvResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lvResult == null)
                    return DBNull.Value;
                return lvResult;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Prepares the COM arguments before the call: a null CommandText becomes "", and Params
        /// becomes an array. For example, DBNull gives {""}, a single value 5 gives {5}, and an
        /// object[] is passed through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] lvParams;
            if (Params is object[])
                lvParams = (object[])Params;
            else
            {
                lvParams = new object[1];
                lvParams[0] = Params;
            }

			try
			{
				object lvResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lvParams, ref OwnerData);
				// Params is reset to "" after every call, so whatever the service returns through
				// lvParams does not reach the caller.
				Params = "";
				return lvResult;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
                object lvResult2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lvParams, ref OwnerData);
				Params = "";
                return lvResult2;
			}
			catch (TimeoutException)
			{
				InicializaServer();
                object lvResult2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lvParams, ref OwnerData);
				Params = "";
                return lvResult2;
			}
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Only DBNull is replaced, by {""}. Any other Data is cast to object[] before the try, so
        /// a non-array value raises InvalidCastException directly rather than a COMException. A
        /// lost connection is retried once, but a timeout is reported with the inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lvData;
            if (!(Data is DBNull))
                lvData = (object[])Data;
            else
            {
                lvData = new object[1];
                lvData[0] = "";
            }
			try
			{
				return com.AS_DataRequest(ProviderName, lvData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
                return com.AS_DataRequest(ProviderName, lvData);
			}
			catch (TimeoutException e)
			{

				throw new COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (Exception e)
			{
                throw new COMException(e.GetType().FullName + e.Message);
			}
        }

        /// <summary>
        /// AS_GetParams and AS_RowRequest follow the same rule as this method: one retry after
        /// reconnecting on a lost connection, and none on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {

			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e)
			{

				throw new COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
			try
			{
				// OwnerData is passed by reference straight to the service, so the value the
				// service returns reaches the caller, unlike Params in AS_GetRecords.
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e)
			{

				throw new COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e)
			{

				throw new COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
        }

        /// <summary>
        /// The one AS_ method with no retry. A lost connection is reported with the exception's own
        /// message and no type name; a timeout is reported with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
			try
			{
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.Message);
			}
			catch (TimeoutException e)
			{

				throw new COMException(e.GetType().FullName + InactivityMessage);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
        }

        #region IKSoBD

        /// <summary>
        /// Order matters: the channel must be rebuilt before logging in, because the contract
        /// requires a session and a new channel starts without one. A login result of 0 is treated
        /// as failure.
        /// </summary>
        private void InicializaServer()
        {
            // Uses the host and port saved by the last Set_Appserver call, so the rebuilt channel
            // points at the same endpoint.
            Set_Appserver(g_host, g_port);
            // ProgramLogin returns 0 on a refused login and on connection loss or timeout, so a
            // still-unreachable server fails this check with the reason in g_Txterror.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
            {
                // The login's error text becomes the exception message, so callers of the retrying
                // methods see why reconnecting failed in place of the original error.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// COM needs a public parameterless constructor to create the class from its ProgId; the
        /// object has no channel until Set_Appserver is called.
        /// </summary>
        public KSoTipse()
        {
        }


        
        /// <summary>
        /// Each call saves the endpoint and replaces com with a fresh channel from ServiceWrapper.
        /// The new channel starts without a session, so ProgramLogin must follow.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            com = new ServiceWrapper<KSoTipseBD.ServiceReference.IKSoTipseWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close throws on a faulted WCF channel; otherwise
        /// Close ends the session in the normal way.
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

        /// <summary>
        /// Saves p_data_in before anything else, so even a rejected or failed attempt becomes the
        /// input that InicializaServer later replays. On a lost connection or a timeout, p_data_out
        /// is set to a boxed 0 rather than an array. Other errors are thrown.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // The cast comes after the input is saved, so a non-array input is still stored.
                // The call then ends in the catch-all as a COMException that carries only the
                // InvalidCastException message.
                object[] dataIN = (object[])p_data_in;
                object[] lvDataOut;
                int lvResult = com.ProgramLogin(dataIN, out lvDataOut, out p_txtError);
                p_data_out = lvDataOut;
                return lvResult;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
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
        
        /// <summary>
        /// DBNull becomes {""}, and other input is cast before the try, so a non-array value raises
        /// InvalidCastException without wrapping. There is no retry: lost connections and timeouts
        /// both become the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lvDatos;
            if (pDataIN is DBNull)
            {
                lvDatos = new object[1];
                lvDatos[0] = "";
            }
            else
                lvDatos = (object[])pDataIN;

            try
            {
                object[] lvResult;
                int lvCode = com.Generic(lvDatos, out lvResult);
                pDataOUT = lvResult;
                return lvCode;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same error mapping as Generic, but with two spaces between the type name and
        /// the text; the service's DateTime is returned unchanged.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma comes back as a
                // COMException that names System.InvalidCastException.
                object[] lvPrograma = (object[])pArrPrograma;
                object[] lvResult;
                com.BuscarPathProgramaArreglo(lvPrograma, pStParams, pStTipUsua, pStCodUsua, out lvResult);
                pDataOUT = lvResult;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's int unchanged; a non-array input surfaces as a
                // COMException that names System.InvalidCastException.
                object[] lvDatos = (object[])pDataIN;
                return com.GenerarRMT(lvDatos);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lvDatos = (object[])pDataIN;
                com.AsignaEmpresa(lvDatos);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The one non-AS_ method that reconnects: on a lost connection or a timeout, it logs in
        /// again through InicializaServer and repeats the call once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] lvDatos;
            object[] lvResult;
            int lvCode;
            try
            {
                lvDatos = (object[])pDataIN;
                lvCode = com.EjecutarSQL(lvDatos, out lvResult, out pStError);
                pDataOUT = lvResult;
                return lvCode;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // pDataIN is cast again because lvDatos is not definitely assigned when a catch
                // block starts.
                lvDatos = (object[])pDataIN;
                // pDataOUT and pStError come only from this second call.
                lvCode = com.EjecutarSQL(lvDatos, out lvResult, out pStError);
                pDataOUT = lvResult;
                return lvCode;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                lvDatos = (object[])pDataIN;
                lvCode = com.EjecutarSQL(lvDatos, out lvResult, out pStError);
                pDataOUT = lvResult;
                return lvCode;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
    }
}
