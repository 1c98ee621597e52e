/*
 * Lets COM clients, including those using the Midas.IAppServer data module interface, reach a
 * session-based WCF service by forwarding every call to a channel proxy. Set_Appserver must run
 * first to build that proxy, then ProgramLogin, whose input is kept so the session can be rebuilt
 * later. Each method turns COM variants such as DBNull or boxed arrays into the object[] shapes of
 * the service contract and converts WCF errors into COMException. On a lost connection, and in
 * some methods on a timeout, InicializaServer rebuilds the channel and logs in again before the
 * call is sent once more. Dispose closes or aborts the channel.
 */
using System;
using KNmBasrbBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace KNmBasrbBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmBasrbBD.KNmBasrb")]
    [Guid("47D71485-4E34-431E-8C66-BD72A8EC4EB6")]
    [ComVisible(true)]
    public class KNmBasrb : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy shared by every method; null until Set_Appserver runs, and replaced each
        /// time the connection is rebuilt.
        /// </summary>
        IKNmBasrbWCF com;

        /// <summary>
        /// Text used instead of the underlying error message when a communication error or timeout
        /// is not retried; it says the inactivity time was exceeded and asks the user to log in
        /// again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin so InicializaServer can repeat the same login after
        /// reconnecting.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Error text from the reconnect login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and port saved by Set_Appserver so InicializaServer can open a new channel to the
        /// same endpoint.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Builds no channel; every service call raises an error until Set_Appserver has been
        /// called.
        /// </summary>
        public KNmBasrb()
        {
        }

        /// <summary>
        /// Reconnects by rebuilding the channel from the saved server and port and replaying the
        /// saved login input, so Set_Appserver and ProgramLogin must both have run before. A result
        /// of 1, which ProgramLogin also returns for its own communication errors and timeouts, is
        /// raised as COMException, so the caller's resend never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new COMException(g_Txterror); }
        }

        #region Propiedades - Metodos

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Each call opens a new channel and, because the contract requires sessions, a new
            // service session; InicializaServer therefore repeats the login after calling this.
            com = new ServiceWrapper<IKNmBasrbWCF>(pStServidor, pStPuerto).Channel;
        }

        #endregion


        #region Metodos incorporados para el DataModule 


        /// <summary>
        /// Null results come back as DBNull.Value, which COM receives as a Null variant. On a
        /// communication error or timeout the channel is rebuilt and the same delta is sent again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref  object OwnerData)
        {
            try
            {
                object ls_data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ls_data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ls_data;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // first; otherwise a server-side fault would trigger a reconnect and resend
                // instead of being reported with its own message.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The resend is outside any try block, so if it fails too, the WCF exception
                // reaches the caller without conversion to COMException.
                this.InicializaServer();
                object ls_data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ls_data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ls_data;
                }
            }
            catch (TimeoutException ex)
            {
                // TimeoutException is not a CommunicationException, so timeouts need their own
                // reconnect path.
                this.InicializaServer();
                object ls_data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ls_data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ls_data;
                }
            }
            catch (Exception ex)
            {
                // Other errors, such as a null channel before Set_Appserver, report the exception
                // type name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Shapes Params into the object[] the contract requires: an existing array is passed as
        /// is, DBNull becomes {""} and any other value is wrapped, so Params = 5 is sent as {5}.
        /// Communication errors and timeouts reconnect and resend once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref  object Params, ref object OwnerData)
        {
            // The service receives an empty command text rather than null.
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }
            object[] parametro;
            if (Params is object[] && !(Params is DBNull)) parametro = (object[])Params;
            else
            {
                parametro = new object[1];
                parametro[0] = Params;
            }
            try
            {
                object ls_data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref parametro, ref OwnerData);
                // Params is set to an empty string after the call, so values the service writes
                // back into parametro never reach the caller.
                Params = "";
                return ls_data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                object ls_data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref parametro, ref OwnerData);
                Params = "";
                return ls_data;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object ls_data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref parametro, ref OwnerData);
                Params = "";
                return ls_data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The cast runs before the try block, so Data that is neither DBNull nor object[] fails
        /// with an InvalidCastException rather than a COMException. DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            if (!(Data is DBNull)) parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only communication errors reconnect here; a timeout is reported as the exception
                // type name followed by Message.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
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

        /// <summary>
        /// Same pattern as AS_DataRequest: reconnect and repeat after a communication error,
        /// Message text on a timeout.
        /// </summary>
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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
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
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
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

        /// <summary>
        /// OwnerData is passed by reference, so changes the service makes to it reach the caller,
        /// including on the repeated call after a reconnect.
        /// </summary>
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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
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

        /// <summary>
        /// Unlike the other data module calls, no error here leads to a reconnect; a communication
        /// error is reported with the WCF message and a timeout with Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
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

        #region Metodos Kactus WCFV3C

        /// <summary>
        /// Forwards the login and returns the service's result. Communication errors and timeouts
        /// do not throw: they return 1, set p_txtError to the WCF message and p_data_out to a boxed
        /// 0, which lets InicializaServer detect a failed reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even a failed attempt's input is what
                // later reconnects replay.
                g_data_in = p_data_in;
                // p_data_in must be an object[]; any other value makes this cast throw, reported
                // as COMException with the message only.
                object[] pArrProgramLogin = (object[])p_data_in;

                object[] pDataOUT;
                int result = com.ProgramLogin(pArrProgramLogin, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}; any other value must be an object[]. No error path
        /// reconnects; communication errors and timeouts are reported as the type name followed by
        /// Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrDatos;
            if (pDataIN is DBNull)
            {
                arrDatos = new Object[1];
                arrDatos[0] = "";
            }
            else
            {
                arrDatos = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int result = com.Generic(arrDatos, out pDataOut);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        /// <summary>
        /// Here and in the next four methods, messages put two spaces between the exception type
        /// name and the text, and no error leads to a reconnect.
        /// </summary>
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
            catch (CommunicationException ex)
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; the cast sits inside the try, so a wrong type
                // becomes a COMException with the type name.
                object[] pArrProg = (object[])pArrPrograma;
                object[] pDataOut;

                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        /// <summary>
        /// The service's integer result is returned unchanged; pDataIN must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrDatos = (object[])pDataIN;
                return com.GenerarRMT(arrDatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
                object[] arrDatos = (object[])pDataIN;
                com.AsignaEmpresa(arrDatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        /// <summary>
        /// Communication errors and timeouts rebuild the connection and resend the same input once;
        /// each catch repeats the cast because variables declared inside the try block are out of
        /// scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrDatos = (object[])pDataIN;
                object[] pDataOut;
                int resp = com.EjecutarSQL(arrDatos, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return resp;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the replayed login returns 1, InicializaServer throws and no SQL is resent.
                this.InicializaServer();
                object[] arrDatos = (object[])pDataIN;
                object[] pDataOut;
                int resp = com.EjecutarSQL(arrDatos, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return resp;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object[] arrDatos = (object[])pDataIN;
                object[] pDataOut;
                int resp = com.EjecutarSQL(arrDatos, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return resp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region Miembros de IDisposable

        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted channel throws; in any other
        /// state it is closed normally, ending the service session. Does nothing if Set_Appserver
        /// never ran.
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
                    channel.Close();
                }
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
    }
}
