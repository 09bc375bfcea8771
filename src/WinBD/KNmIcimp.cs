/*
 * Exposes a COM-callable object that forwards its calls to a remote WCF service over one session
 * channel held in com, and turns the service's exceptions into COMException for COM clients.
 * Set_Appserver must run first to build the channel. ProgramLogin then records its input so that a
 * later reconnect can log in again. Every provider method in the midas region except AS_Execute
 * handles a CommunicationException by rebuilding the channel and replaying the login through
 * InicializaServer, then repeating the call once; the other methods only wrap the error. Dispose
 * closes the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel; //Communication Foundation (WCF)
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmIcimpBD.ServiceReference;

namespace KNmIcimpBD
{
    [ComVisible(true), Guid("266880E2-830E-4840-A303-4491B05283D1"), ProgId("KNmIcimpBD.KNmIcimp"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmIcimp : IKNmIcimp, IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity text added after the exception type name when a call times out, and also when
        /// the connection fails outside the retrying provider methods; it tells the user to log in
        /// again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Session channel to the service. It stays null until Set_Appserver runs, so a call made
        /// earlier fails with a NullReferenceException that the handlers wrap in a COMException.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// Login input saved by ProgramLogin so that InicializaServer can replay the same login
        /// after a reconnect. g_data_out and g_Txterror only receive that replay's outputs.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Server and service last passed to Set_Appserver, kept so the channel can be rebuilt with
        /// the same values.
        /// </summary>
        string g_Servidor;
        string g_Servicio;


        /// <summary>
        /// Rebuilds the channel from the stored server and service, then logs in again with the
        /// stored input. A nonzero login result is raised as a COMException that carries the
        /// server's error text. Set_Appserver and ProgramLogin must have run earlier for the stored
        /// values to exist.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            int i_return = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            if (i_return != 0)
                throw new COMException(g_Txterror);

        }


        #region Métodos de la clase

        #region Métodos de midas

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object _result;
            // FaultException is handled before CommunicationException because it derives from it.
            // In the other order, a fault reported by the service would cause a reconnect and a
            // resend instead of being passed on.
            try
            {
                _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced with DBNull.Value, so the COM caller gets a DBNull
                // value rather than a null reference.
                if (_result == null)
                    return DBNull.Value;
                return _result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A communication failure is treated as a lost session: the channel is rebuilt,
                // the login is replayed and the call is sent once more. An exception from this
                // second attempt is not caught by the sibling handlers and reaches the caller
                // unwrapped.
                InicializaServer();
                object _resultR = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_resultR == null)
                    return DBNull.Value;
                return _resultR;
            }
            catch (TimeoutException e)
            {
                // For example, a timeout yields "System.TimeoutException" followed by two spaces
                // and the inactivity text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                
                // The text is the full type name followed directly by the message, with no
                // separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }
    
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty command text instead of null.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes "" and is wrapped below, so the service receives the
            // one-element array {""}.
            if (Params is DBNull)
                Params = "";
            object[] Parametros;
            // An object[] is passed as it is, and any other value is wrapped as a single element;
            // for example, Params = 5 sends {5}.
            if (Params is object[] && !(Params is DBNull))
                Parametros = (object[])Params;
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;

            }


            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so values the
                // service writes back into Parametros are not returned to the COM client.
                Params = "";
                return obj;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retries once after the rebuild, sending the same CommandText and Parametros
                // prepared above.
                InicializaServer();
                object obj2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return obj2;
            }
            catch (TimeoutException e)
            {
                // Here the inactivity text follows the type name with no spacing between them.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Datos;
            // Any value other than DBNull is cast before the try block. A non-array value
            // therefore raises InvalidCastException straight to the caller without COMException
            // wrapping, while null passes through as a null array.
            if (!(Data is DBNull))
                Datos = (object[])Data;
            else
            {
                // DBNull becomes the one-element array {""}.
                Datos = new object[1];
                Datos[0] = "";

            }

            try
            {

                return com.AS_DataRequest(ProviderName, Datos);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after rebuilding the channel and logging in again.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Datos);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        /// <summary>
        /// Takes no arguments and retries once on a communication failure, like the other provider
        /// calls.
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// OwnerData is passed by reference, so whatever the service writes back reaches the COM
        /// caller, including after a retry.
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Row and RequestType go to the service unchanged; only OwnerData comes back by reference.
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Unlike the other provider methods, this one does not retry after a communication
        /// failure. The failure is reported as a COMException with only the original message, and
        /// the channel is left as it is.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                return;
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        #endregion Métodos de midas

        /// <summary>
        /// Returns the service's code unchanged; InicializaServer treats any nonzero value as a
        /// failed login. Every exception becomes a COMException carrying only the original message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so it is kept for InicializaServer even
                // when the cast or the login fails.
                g_data_in = p_data_in;
                // The cast is inside the try block, so a non-array input surfaces as a
                // COMException with the InvalidCastException message.
                object[] datain = (object[])p_data_in;
                object[] dataout;
                int retorno = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(e.Message);
                }
                else
                {
                    throw new COMException(e.Message);
                }
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }     
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] Datos2;
            // DBNull becomes {""}. Other values are cast before the try block, so a non-array
            // input raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                Datos2 = new object[1];
                Datos2[0] = "";
            }
            else
            {
                Datos2 = (object[])pDataIN;
            }

            try
            {
                object[] dataout;
                int retorno = com.Generic(Datos2, out dataout);
                pDataOUT = dataout;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A connection failure is not retried here. It is reported with the inactivity
                // text, prefixed by the actual exception type, which may be a subclass of
                // CommunicationException.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Returns the server's date and time. Connection failures and timeouts both report the
        /// inactivity text after two spaces.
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
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the code to the service with no retry; errors are wrapped the same way as in
        /// BuscarFechaServidor.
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try block, so a non-array pArrPrograma becomes a COMException
        /// naming InvalidCastException. pDataOUT is set only when the call succeeds; otherwise the
        /// exception ends the method.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] Datos2 = (object[])pArrPrograma;
                object[] dataout;
                com.BuscarPathProgramaArreglo(Datos2, pStParams, pStTipUsua, pStCodUsua, out dataout);
                pDataOUT = dataout;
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged. A non-array input fails the cast inside the try
        /// block and is wrapped like the other errors.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] Datos2 = (object[])pDataIN;
                int retorno = com.GenerarRMT(Datos2);
                return retorno;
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Sends the array to the service and returns nothing. Communication failures are not
        /// retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] Datos2 = (object[])pDataIN;
                com.AsignaEmpresa(Datos2);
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pStError is filled by the service and the return code is passed through unchanged. The
        /// result rows are copied into pDataOUT only after a successful call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] Datos2 = (object[])pDataIN;
                object[] dataout;
                int retorno = com.EjecutarSQL(Datos2, out dataout, out pStError);
                pDataOUT = dataout;

                return retorno;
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
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion Métodos de la clase

        #region AppServerMonitor

        /// <summary>
        /// Stores the server and service for later reconnects, then takes a new channel from a
        /// ServiceWrapper built from them. InicializaServer calls this again with the stored
        /// values.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {

            g_Servidor = pStServidor;
            g_Servicio = pStServicio;
            com = new ServiceWrapper<IAppServerService>(pStServidor, pStServicio).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion AppServerMonitor


        #region Dispose

        /// <summary>
        /// Does nothing when no channel was built. A faulted channel is aborted, because Close on a
        /// faulted WCF channel throws; otherwise the channel is closed normally, which ends the
        /// required session.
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

        #endregion Dispose
    }
}
