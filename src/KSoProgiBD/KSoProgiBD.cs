/*
 * Wraps a WCF session channel as a COM object so COM clients can call the remote service through
 * IKSoProgi and IAppServer. Set_Appserver must run first: it builds the channel in com and records
 * the server and port. ProgramLogin records the login payload. Together, these saved values let
 * InicializaServer rebuild the channel and log in again when a call fails with a communication
 * error or timeout. Each method casts the incoming variant to object[], calls the channel, and
 * maps exceptions to COMExceptions or to a 0 status with error text. Dispose closes the channel,
 * or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KSoProgiBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("80A22C3D-1518-42C1-A23E-67E9720EC27A"), ProgId("KSoProgiBD.KSoProgi")]
    [ComVisible(true)]
    public partial class KSoProgi : IKSoProgi, IDisposable
    {
        /// <summary>
        /// The session channel. It stays null until Set_Appserver runs, so any call made before
        /// then throws NullReferenceException, which the general catch blocks wrap as COMException.
        /// </summary>
        private ServiceReference.IKSoProgiWCF com = null;
        /// <summary>
        /// Fixed inactivity text that several handlers append to the exception type name in place
        /// of the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        string g_servidor, g_puerto;
        /// <summary>
        /// g_data_in holds the last login payload, which is replayed on reconnect. g_data_out
        /// receives the replayed login's output.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror;


        public KSoProgi()
        {
        }
        
        /// <summary>
        /// Reconnects and replays the last login. Only a login result of 1 aborts the reconnect
        /// with the server's error text. A login that fails with a communication error or timeout
        /// returns 0, so execution continues to the caller's retry.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            int result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            if (result == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        
        /// <summary>
        /// Records the address for later reconnects and replaces com with the Channel of a new
        /// ServiceWrapper built from the same two values.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            
            com = new ServiceWrapper<ServiceReference.IKSoProgiWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Logs in to the service and returns its status. On a communication error or timeout, it
        /// does not throw: it returns 0 with p_data_out set to boxed 0 and the exception text in
        /// p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is saved before the call so InicializaServer can replay it, even if
                // this login fails.
                g_data_in = p_data_in;
                object[] dataOut;
                // A p_data_in that is not an object array throws InvalidCastException here, which
                // the final catch turns into a COMException.
                int result = com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                p_data_out = 0;
                p_txtError = m.Message;
                return 0;
            }
            catch (TimeoutException m)
            {
                p_data_out = 0;
                p_txtError = m.Message;
                return 0;
            }
            catch (Exception m)
            {
                throw new COMException(m.Message);
            }
        }

        /// <summary>
        /// Runs a generic service operation. DBNull input is sent as a one-element array holding
        /// "". Any other input must be an object array; the cast happens outside the try, so a
        /// mismatch propagates unwrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] P;
            if (pDataIN is DBNull)
            {
                P = new object[1];
                P[0] = "";
            }
            else
            {
                P = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                int result = com.Generic(P, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                // No reconnect is attempted here. Communication errors and timeouts both report
                // the type name followed by the fixed inactivity text.
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Returns the server's current date and time. Like the following one-way wrappers, it
        /// never retries and prefixes error text with the exception type name and two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// Asks the service for program path data. pArrPrograma must be an object array, since the
        /// cast runs inside the try and a mismatch surfaces as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's int result directly. No out data or error text is
                // produced.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + "  " + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// Executes SQL through the service. On a communication error or timeout, it reconnects
        /// through InicializaServer and repeats the call once; an exception from that retry escapes
        /// uncaught.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataOut;
            int result;
            try
            {
                result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// Unlike EjecutarSQL, this does not reconnect. A communication error or timeout returns 0,
        /// with pDataOut set to boxed 0 and the exception text in pStError.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataOut;
                int result = com.Procesar((object[])pDataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                pDataOut = 0;
                pStError = m.Message;
                return 0;
            }
            catch (TimeoutException m)
            {
                pDataOut = 0;
                pStError = m.Message;
                return 0;
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// Queries progress with the same reconnect-and-retry-once pattern as EjecutarSQL.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] dataOut;
            int result;
            try
            {
                result = com.Progreso((object[])pDataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.Progreso((object[])pDataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.Progreso((object[])pDataIn, out dataOut, out pStError);
                pDataOut = dataOut;
                return result;
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + "  " + m.Message);
            }
        }

        /// <summary>
        /// Releases the channel when one exists. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel throws if closed, so it is aborted instead; a healthy
                // channel is closed normally.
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
