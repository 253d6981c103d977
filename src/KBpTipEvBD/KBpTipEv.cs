/*
 * Exposes a COM object that forwards every call to a sessionful WCF service channel, both the
 * data-provider requests and the business operations, and turns service failures into COMException
 * for COM callers. Set_Appserver builds the channel and remembers the address and service name.
 * ProgramLogin remembers its input, so InicializaServer can later rebuild the channel and replay
 * the login. Some methods reconnect after a CommunicationException and resend the request once,
 * while the rest only report the failure. Callers need Set_Appserver before any other call and
 * ProgramLogin before any reconnect, and Dispose closes or aborts the channel at the end.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KBpTipEvBD
{
    /// <summary>
    /// AutoDual has COM generate a dual class interface, so COM clients can also reach the
    /// IAppServer members and Dispose, not only those of IKBpTipEv.
    /// </summary>
    [ComVisible(true)]
	[Guid("568B54F0-BAF6-443E-8DFE-E8B5FF868F24")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpTipEvBD.KBpTipEv")]

    public class KBpTipEv : IKBpTipEv, IAppServer, IDisposable
    {   
        #region Conexion al Middleware

        /// <summary>
        /// Leaves com unset, so any forwarding call fails until Set_Appserver has run.
        /// </summary>
        public KBpTipEv()
        {            
        }

        //Mensaje de Desconexion al servidor
        string MensajeDesconexion ="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Channel proxy that every call goes through. Each Set_Appserver call replaces it, and
        /// that includes the calls made during a reconnect.
        /// </summary>
        private KBpTipEvBD.ServiceReference.IKBpTipEvWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer after a lost
        /// connection.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of the replayed login. Only g_Txterror is read afterwards, as the text of the
        /// exception thrown on a failed replay.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Address and service name kept so that InicializaServer can rebuild the channel with the
        /// same endpoint.
        /// </summary>
        private string g_direccion, g_servicio;

        /// <summary>
        /// Restores a usable session after a communication error: it builds a new channel, then
        /// logs in again with the saved input.
        /// </summary>
        private void InicializaServer()       
        {


            // The new channel starts without a session, so the login replay below has to come
            // after this call.
            this.Set_Appserver(g_direccion, g_servicio);

            // Only a result of 1 throws. ProgramLogin returns 0 when the connection or timeout
            // fails, so a replay that cannot reach the server does not throw here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
               
        }

        /// <summary>
        /// Setear la Conexión del Appserver con la DLL
        /// </summary>
        public void Set_Appserver(string pStDireccion, string pStServicio)
        {            
            g_direccion = pStDireccion;
            g_servicio = pStServicio;
            // The wrapper's Channel is the typed proxy. All later calls use it until the next
            // Set_Appserver.
            com = new KactusDiscovery.ServiceWrapper<KBpTipEvBD.ServiceReference.IKBpTipEvWCF>(pStDireccion, pStServicio).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        #region Metodos de la interface DataSnap

        //Metodo que recibe las actualizaciones del cliente para aplicarlas
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A reply of null is turned into DBNull.Value, which reaches COM as a null variant
            // instead of an empty reference.
            try
            {
                object objRespuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRespuesta == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return objRespuesta;
                }
            }
            
            catch (System.ServiceModel.FaultException fe)
            {
                // FaultException is caught before CommunicationException because it derives from
                // it. A fault is an error reported by the service, so its message is passed on
                // without a reconnect.
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and sends the delta once more. Sibling catch clauses do not handle an
                // exception thrown here, so it leaves the method without being wrapped in
                // COMException.
                this.InicializaServer();
                object objRespuesta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);                
                if (objRespuesta == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return objRespuesta;
                }
            }
            catch (System.TimeoutException te)
            {
                //No se envía otra vez el delta: el servidor pudo haberlo aplicado antes de vencer el tiempo
                this.InicializaServer();
                // The message is the type name joined to MensajeDesconexion with no separator, for
                // example "System.TimeoutException" followed straight by "El tiempo...".
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                // Any other failure is reported the same way: the full type name and then the
                // original message, with nothing between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Adapts COM inputs to the contract, which takes a typed object[] for Params and does not
        /// accept a null command text.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null command text is sent as an empty string.
                CommandText = "";

            }
            if (Params is DBNull)
            {
                // DBNull becomes an empty string, and the step below then wraps it, so the service
                // receives {""}.
                Params = "";
            }

            object[] pStParams;
            // An object[] is passed through as it is, and any other value is wrapped in a
            // one-element array, so a Params of 7 is sent as {7}.
            if (Params is object[] && !(Params is DBNull))
            {
                pStParams = (object[])Params;
            }
            else
            {
                pStParams = new object[1];
                pStParams[0] = Params;
            }

            try
            {
                object objRespuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pStParams, ref OwnerData);
                // Params is reset to an empty string on every path, so the array the service sends
                // back through the ref argument never reaches the caller.
                Params = "";
                return objRespuesta;

            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object objRespuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pStParams, ref OwnerData);
                Params = "";
                return objRespuesta;
            }
            catch (System.TimeoutException)
            {
                // Here a timeout also reconnects and resends the request once, which
                // AS_ApplyUpdates and EjecutarSQL do not do.
                InicializaServer();
                object objRespuesta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pStParams, ref OwnerData);
                Params = "";
                return objRespuesta;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-once pattern as AS_GetRecords, but a timeout is only reported and does
        /// not reconnect.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pArrCamposPadres;
            // Any Data other than DBNull has to be an object[]. The cast runs outside the try, so
            // an InvalidCastException reaches the caller without being wrapped.
            if (!(Data is DBNull))
                pArrCamposPadres = (object[])Data;
            else
            {
                pArrCamposPadres = new object[1];
                // DBNull is sent as the one-element array {""}.
                pArrCamposPadres[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pArrCamposPadres);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, pArrCamposPadres);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting when the connection fails. A timeout is reported without
        /// a reconnect.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference on both the first attempt and the retry, so the caller
        /// sees whatever the last completed call wrote into it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same retry rule as AS_GetParams. Row is forwarded as an object, without conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Never retries or reconnects. A communication error is reported with its own message
        /// only, without the type name or the disconnection text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            
            try
            {
                 com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.Message);                
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion
        
        #region Metodos de la clase
        
        /// <summary>
        /// Sends the login to the service and keeps its input for later replays. A lost connection
        /// returns 0 with the reason instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
             try
            {
                // Saved before the cast and the call, so InicializaServer replays the latest input
                // even if this attempt fails.
                g_data_in = p_data_in;                       

                // The input has to be an object[]. A wrong type fails inside the try and surfaces
                // as a COMException carrying only the cast message.
                object[] pStDataIN = (object[])p_data_in;
                object[] pStDataOUT;

                int pIntResultado = com.ProgramLogin(pStDataIN, out pStDataOUT, out p_txtError);
                p_data_out = pStDataOUT;

                 return pIntResultado;
             }
 
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // p_data_out becomes the boxed integer 0, not an array, and the return value is
                // also 0, so callers must look at p_txtError to detect this case.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (System.TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                
                // Unlike the other methods, the message carries no type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

         /// <summary>
         /// Forwards a general request without any retry. DBNull input is sent as {""}.
         /// </summary>
         public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lObjPDataIN;

            if (pDataIN is DBNull)
            {
                lObjPDataIN = new object[1];
                lObjPDataIN[0] = "";
            }
            else
            {
                // This cast runs outside the try, so a wrong input type reaches the caller as a
                // raw InvalidCastException.
                lObjPDataIN = (object[])pDataIN;
            }
            try
            {
                object[] lObjPDataOUT;
                int lObjIntRspt = com.Generic(lObjPDataIN, out lObjPDataOUT);
                pDataOUT = lObjPDataOUT;
                return lObjIntRspt;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // A communication error gets the disconnection text here, just like a timeout, and
                // neither one reconnects.
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + MensajeDesconexion);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. In every error message the type name and the text
        /// are separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Forwards the program code, with no retry. Errors are reported as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program array has to be an object[]. A bad cast is wrapped as a COMException
                // together with its type name.
                object[] Arr = (object[])pArrPrograma;
                object[] Result;

                com.BuscarPathProgramaArreglo(Arr, pStParams, pStTipUsua, pStCodUsua, out Result);
                // The typed result array is handed back as a plain object for COM.
                pDataOUT = Result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged. The input has to be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                 object[] lObjPDataIN = (object[])pDataIN;
                 return com.GenerarRMT(lObjPDataIN);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
           

        }
        /// <summary>
        /// Forwards the array with no retry. Nothing comes back to the caller except errors.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lObjPDataIN = (object[])pDataIN;                
                com.AsignaEmpresa(lObjPDataIN);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the service's SQL operation and returns its result code, its output array and its
        /// error text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int lIntRespuesta = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return lIntRespuesta;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A lost connection reconnects and then sends the same input once more. An
                // exception thrown by this retry is not wrapped.
                InicializaServer();

                object[] pArrDataIN = (object[])pDataIN;
                object[] pArrDataOUT;
                int lIntRespuesta = com.EjecutarSQL(pArrDataIN, out pArrDataOUT, out pStError);
                pDataOUT = pArrDataOUT;
                return lIntRespuesta;
            }
            catch (System.TimeoutException te)
            {
                //No se envía otra vez el SQL: el servidor pudo haberlo ejecutado antes de vencer el tiempo
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeDesconexion);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Ends the session held by com. A null com, for example before Set_Appserver, is skipped.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast works on proxies created by WCF, which implement IClientChannel.
                IClientChannel channel = (IClientChannel)com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead, and
                // any other state is closed normally.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        
        #endregion       
    }
}
