/*
 * Exposes a WCF session service to COM clients, both through IKNmCtaCo and through the Midas
 * IAppServer members, by forwarding each call to the channel held in com. Variant-style object
 * arguments are cast or wrapped into object[] for the contract, and most failures are rethrown as
 * COMException. Set_Appserver must run first to create the channel, and ProgramLogin then records
 * the login data. On a CommunicationException several methods call InicializaServer, which
 * rebuilds the channel from the saved server and port, replays that login and lets the method
 * retry once. Dispose closes or aborts the channel.
 */
namespace KNmCtaCoBD
{
    using System;
    using ServiceReference;
    using KactusDiscovery;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4085FB5D-1BA7-4932-ABA6-25D409CEACD4")]
    [ProgId(@"KNmCtaCoBD.KNmCtaCo")]
    public class KNmCtaCo : IKNmCtaCo, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity text appended after the exception type name for timeouts, and in several
        /// methods for communication failures.
        /// </summary>
        string Message = @"El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Current service channel. It is null until Set_Appserver runs and is replaced on each
        /// reconnect, so a call made earlier fails on null and reaches the caller as a COMException
        /// from the general catch.
        /// </summary>
        IKNmCtaCoWCF com;

        /// <summary>
        /// Last login input, replayed by InicializaServer. Before any ProgramLogin call it is null,
        /// so a reconnect then sends a null array as the login data.
        /// </summary>
        object g_data_in;

        /// <summary>
        /// Receives the output of a replayed login.
        /// </summary>
        object g_data_out;

        /// <summary>
        /// Receives the error text of a replayed login, which becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        string g_Txterror;

        /// <summary>
        /// Server and port from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        string g_servidor;

        string g_puerto;

        /// <summary>
        /// Left empty because COM creation needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KNmCtaCo()
        {

        }

        /// <summary>
        /// Runs inside a catch clause of the caller, so any exception it throws leaves that caller
        /// directly instead of reaching the sibling catches.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_puerto);
            // Replays the data saved by the last ProgramLogin call on the new channel. A result of
            // 1 becomes a COMException carrying the error text, and any other result lets the
            // caller go on to repeat its request.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string servidor, string puerto)
        {
            // Kept so InicializaServer can rebuild the channel with the same values after a
            // connection failure. The channel it replaces is aborted to release its connection.
            g_servidor = servidor;
            g_puerto = puerto;
            // On the first call there is no earlier channel to abort.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKNmCtaCoWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// Sends a Midas delta to the server. A null result is returned as DBNull.Value, which
        /// reaches the COM caller as a Null variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retorno;
            try
            {
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (retorno == null)
                {
                    return System.DBNull.Value;
                }
                return retorno;
            }
            catch (FaultException e)
            {
                // A fault reported by the server passes only its own message, with no type name.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retried call sits outside the try, so a second failure reaches the caller as
                // the raw WCF exception, not as a COMException.
                InicializaServer();
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (retorno == null)
                {
                    return System.DBNull.Value;
                }
                return retorno;
            }
            catch (TimeoutException e)
            {
                // A timeout is not retried: the server may have applied the delta already.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the arguments before forwarding, because the contract needs a non-null
        /// command text and an object[] of parameters. For example, a DBNull Params becomes "" and
        /// is sent as [""], a single value 5 is sent as [5], and an array is passed through
        /// unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            object[] parametrosPE;

            if (Params is System.DBNull)
                Params = "";
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            if (Params is object[])
                parametrosPE = (object[])Params;
            else
            {
                parametrosPE = new object[1];
                parametrosPE[0] = Params;
            }
            object retorno;
            try
            {
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosPE, ref OwnerData);
                // The caller's Params is reset to "" after each call, so the server's updated
                // parametrosPE is never handed back.
                Params = "";
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosPE, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                // Here a timeout also triggers a reconnect and one retry.
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosPE, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data is cast to object[] before the try. A value that is not an array
        /// therefore raises InvalidCastException unconverted. DBNull is sent as [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataPS;
            if (!(Data is System.DBNull))
                DataPS = (object[])Data;
            else
            {
                DataPS = new object[1];
                DataPS[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, DataPS);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataPS);
            }
            catch (TimeoutException e)
            {
                // Unlike record reads, a timeout here is not retried. The caller gets
                // the exception type name followed by the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as the other reads: a communication failure triggers a reconnect and one
        /// retry, and a timeout becomes a COMException carrying the inactivity message.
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so the retried call sends whatever value the failed
        /// attempt left in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards a row request; the failure handling matches AS_GetParams.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication failure becomes a COMException carrying only its
        /// message, without the type name.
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
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a refused or failed login becomes the data that
                // a later reconnect replays.
                g_data_in = p_data_in;
                // The cast runs inside the try. A non-array input reaches the general catch, which
                // here passes only the message, with no type name.
                int retorno = com.ProgramLogin((object[])p_data_in, out object[] pDataOUT, out p_txtError);
                // The server's array is returned to the caller as a variant.
                p_data_out = pDataOUT;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures are not thrown here. The caller gets 1 with
                // the exception text in p_txtError, as for a refused login, which InicializaServer
                // throws.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""], and any other input is cast to object[] before the try, so
        /// a non-array raises InvalidCastException unconverted. This method never reconnects.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            if (pDataIN is System.DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
                parametros = (object[])pDataIN;
            try
            {
                int retorno = com.Generic(parametros, out object[] parametrosRetorno);
                pDataOUT = parametrosRetorno;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures get the inactivity message rather than the exception
                // text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on, messages separate the type name and the text with two spaces, unlike the
        /// Midas members.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's clock value is returned unchanged.
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// No reconnect: any communication failure or timeout is reported with the inactivity
        /// message.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array must be object[]. A cast failure is caught by the general catch and
        /// reported with its type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] DataOUT);
                pDataOUT = DataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; failures are mapped as in
        /// ActualizarSalidas.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the input array without returning anything; failures are mapped as in
        /// ActualizarSalidas.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The only IKNmCtaCo member besides ProgramLogin's replay that reconnects. After
        /// InicializaServer, pDataIN is cast again and both outputs are filled from the retried
        /// call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var returnValue = com.EjecutarSQL((object[])pDataIN, out object[] dataOUT, out pStError);
                pDataOUT = dataOUT;
                return returnValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var returnValue = com.EjecutarSQL((object[])pDataIN, out object[] dataOUT, out pStError);
                pDataOUT = dataOUT;
                return returnValue;
            }
            catch (TimeoutException e)
            {
                // A timeout is not retried here.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Releases the channel without clearing com.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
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
