/*
 * Exposes a remote workflow service to COM clients. Each public method forwards its arguments to a
 * WCF channel, turns COM variants into the object arrays the service contract expects, and wraps
 * the exceptions it catches in a COMException. Set_Appserver must run first because it creates the
 * channel and keeps the host and port. ProgramLogin then keeps its input so that InicializaServer
 * can rebuild the channel and log in again. Only the AS_ methods other than AS_Execute use that
 * reconnect, once, on a CommunicationException; the others just report the failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Midas;
using KactusDiscovery;
using KWfRcansBD.ServiceReference;
using System.ServiceModel;

namespace KWfRcansBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("CE4D6AFF-ECAE-4E40-8712-9E1B019535FB"), ProgId("KWfRcansBD.KWfRcans")]
    [ComVisible(true)]
    public class KWfRcans : IKWfRcans, IAppServer, IDisposable
    {
        /// <summary>
        /// Text placed after the exception type name for timeouts and for connection failures in
        /// methods that do not reconnect. AS_Execute and ProgramLogin report connection failures
        /// with the exception's own message instead, and ProgramLogin does the same for timeouts.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Service proxy, null until Set_Appserver assigns it, so a call made before that throws
        /// NullReferenceException, which the general catch turns into a COMException.
        /// InicializaServer replaces it with a new channel.
        /// </summary>
        IWorkflowServiceContract com;
        //Propiedades para la inicializacion del server
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Address given to Set_Appserver, reused by InicializaServer to build the replacement
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// COM creation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KWfRcans()
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an Empty one.
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (System.ServiceModel.FaultException ef)
            {

                // FaultException derives from CommunicationException, so it must be caught first;
                // a service-side fault passes its message through and does not trigger a
                // reconnect.
                throw new COMException(ef.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the login replayed, then the call is repeated once
                // with the same arguments. An exception thrown by this retry is not handled by the
                // sibling catch clauses below, so it leaves the method as it is.
                InicializaServer();
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException te)
            {
                // For example, a timeout yields "System.TimeoutException", then two spaces, then
                // Message.
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" directly followed by the cast error text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string, and a DBNull Params becomes an empty
            // string, so the wrapping step below sends {""}.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            // The service expects an object array, so a scalar value is wrapped in a one-element
            // array.
            var parms = Params is object[] ? (object[])Params : new object[] { Params };
            object obData;
            try
            {
                obData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref parms, ref OwnerData);
                // The ref Params seen by the COM caller is always an empty string afterwards,
                // whatever the service wrote back into parms.
                Params = "";
                return obData;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                obData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref parms, ref OwnerData);
                Params = "";
                return obData;
            }
            catch (System.TimeoutException texe)
            {
                // In this method and the AS_ methods after it, no spaces separate the type name
                // from Message.
                throw new COMException(texe.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes the one-element array {""}; any other value must already be an object
            // array, and because this cast runs before the try block, a mismatch leaves as an
            // InvalidCastException rather than a COMException.
            var parms = (!(Data is DBNull)) ? (object[])Data : new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Takes no arguments; on a connection failure the channel is rebuilt and the request
        /// repeated once.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException texe)
            {
                throw new COMException(texe.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference, so the value the service returns replaces the caller's.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException texe)
            {
                throw new COMException(texe.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, with no DBNull or array conversion, unlike AS_GetRecords and
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException texe)
            {
                throw new COMException(texe.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one does not reconnect: a connection failure is
        /// reported with its own message, and Params and OwnerData go straight through without the
        /// DBNull handling of AS_GetRecords.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (System.TimeoutException texe)
            {
                throw new COMException(texe.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's login code unchanged; InicializaServer treats any nonzero value as
        /// failure. No reconnect is attempted here because InicializaServer itself calls this
        /// method. Caught exceptions are wrapped with their bare message, without the type name the
        /// other methods add.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {

                // Saved before the cast and the call, so a later reconnect replays this input even
                // if this login failed.
                g_data_in = p_data_in;
                // A non-array input fails this cast inside the try, so it surfaces as a
                // COMException carrying the cast error text.
                object[] parms = (object[])p_data_in;
                object[] pDataOUT;
                int result = com.ProgramLogin(parms, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ef)
            {

                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                if (((com as IClientChannel).State == CommunicationState.Opened))
                {
                    throw new COMException(ce.Message);
                }
                else
                {
                    throw new COMException(ce.Message);
                }

            }
            catch (System.TimeoutException texe)
            {
                throw new COMException(texe.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parms;
            // DBNull is sent as {""}; any other value is cast outside the try block, so a
            // non-array input surfaces as an InvalidCastException.
            if (pDataIN is DBNull)
                parms = new object[] { "" };
            else
                parms = (object[])pDataIN;
            try
            {
                object[] pData;
                int result = com.Generic(parms, out pData);
                pDataOUT = pData;
                return result;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                // There is no reconnect: the connection failure is reported as the type name
                // followed directly by Message.
                throw new COMException(ce.GetType().FullName + Message);

            }
            catch (System.TimeoutException texe)
            {
                throw new COMException(texe.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method and the service methods after it neither reconnect nor retry; connection
        /// failures and timeouts are reported as the type name, two spaces, then Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Nothing is returned, so success is known only because no COMException was thrown.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                // The program array is cast inside the try, so a non-array value becomes a
                // COMException; the service's output array is handed back as a plain object.
                object[] parms = (object[])pArrPrograma;
                object[] pData;
                com.BuscarPathProgramaArreglo(parms, pStParams, pStTipUsua, pStCodUsua, out pData);
                pDataOUT = pData;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                // The service's integer result is returned as it comes, with no interpretation
                // here.
                object[] parms = (object[])pDataIN;
                return com.GenerarRMT(parms);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                // Nothing is returned; a non-array input or a service failure shows up only as a
                // COMException.
                object[] parms = (object[])pDataIN;
                com.AsignaEmpresa(parms);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parms = (object[])pDataIN;
                object[] pData;
                // Both the result code and the error text come straight from the service; the text
                // is not turned into an exception here and reaches the caller only through
                // pStError.
                int result = com.EjecutarSQL(parms, out pData, out pStError);
                pDataOUT = pData;
                return result;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new COMException(ef.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        private void InicializaServer()
        {
            /*ESTA FUNCIÓN SE CREO PARA QUE CUANDO POR SEGURIDAD, POR QUE ESTA INACTIVO POR MUCHO TIEMPO EL SERVIDOR, EL CHANNEL SE ABORTE  
             *AL EJECUTARCE OTRA FUNCIÓN SE VUELVA A CREAR UN NUEVO OBJETO QUE SUPLANTE EL CHANNEL ABORTADO
             */

            Set_Appserver(g_host, g_port);

            // Replays on the new channel the login input saved by ProgramLogin, overwriting
            // g_data_out and g_Txterror; if ProgramLogin was never called, g_data_in is null and
            // null is what gets sent.
            int i = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // A nonzero login result ends the reconnect with the service's error text, so the
            // caller's original operation is not retried.
            if (i != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {


            // Host and port are stored before the channel is built so InicializaServer can rebuild
            // it later from the same address.
            g_host = host;
            g_port = port;
            // The contract requires a session, so each new channel starts a new session; that is
            // why InicializaServer logs in again right after calling this method.
            com = new ServiceWrapper<IWorkflowServiceContract>(host, port).Channel;


        }



        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead; only
                // the channel currently held in com is released.
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as IClientChannel).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }

        }
    }
}
