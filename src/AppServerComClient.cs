/*
 * Exposes a WCF application-server contract to COM clients: each public method forwards its
 * arguments to the channel in com and converts COM values such as DBNull or non-array variants
 * into the object[] shapes the contract expects. Set_Appserver must run first to build the channel
 * and remember host and port. ProgramLogin must succeed before any retry path runs, because
 * InicializaServer rebuilds the channel and replays the login stored in g_data_in. Several methods
 * react to a CommunicationException by calling InicializaServer and repeating the call once, and
 * AS_GetRecords and Progreso do the same after a TimeoutException. Business faults become a
 * COMException with the fault text, and most other failures a COMException carrying the exception
 * type name plus its message or the re-login text in Message; ProgramLogin and Procesar instead
 * return 0 on transport failures.
 */
#define TRACE

using System;
using KactusDiscovery;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace AppServerBridge
{
    /// <summary>
    /// AutoDual exposes every public member of the class as a dual COM interface, so the order and
    /// signatures of these public methods are part of what early-bound COM callers depend on.
    /// </summary>
    [ComVisible(true)]
    [Guid("58D619D4-AFB0-41A8-99BA-4055D735D69E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCtliqBD.KNmCtliq")]
    public class AppServerComClient    : IAppServerComClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel that every call goes through. It is null until Set_Appserver runs, and until
        /// then each call fails with a NullReferenceException that the generic catch reports as a
        /// COMException.
        /// </summary>
        AppServerBridge.ServiceReference.IAppServerWcfService com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can send it again. It is
        /// stored before the cast, so it holds whatever the caller passed.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of a replayed login. Only g_Txterror is read, as the text of the
        /// COMException when the replay fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint of the current channel, kept by Set_Appserver so InicializaServer can rebuild a
        /// connection to the same server.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name for timeouts and for some communication failures,
        /// telling the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Replaces the channel and replays the stored login. It must run only after ProgramLogin
        /// has succeeded once, because otherwise g_data_in is null and the cast inside ProgramLogin
        /// fails. A result of 1 (rejected) or 0 (transport failure) counts as a login failure and
        /// aborts the retry with its error text.
        /// </summary>
        private void InicializaServer()
        {
            // The contract declares SessionMode.Required, so the new channel starts a new session,
            // and the login is replayed on it before the caller's request is repeated.
            Set_Appserver(g_host, g_port);
            // ProgramLogin catches transport errors itself, so a second failure reaches this check
            // as a return value rather than as an exception.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) is 1 or 0) throw new COMException(g_Txterror);


        }
        /// <summary>
        /// Sends a delta to the provider. After a communication failure it logs in again and retries
        /// once; an exception thrown by the retry is not caught here. A timeout is reported with the
        /// re-login message, because the server may have applied the delta already.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // FaultException derives from CommunicationException, so its catch must stay ahead of
            // the CommunicationException one; otherwise a business fault would trigger a re-login
            // and a second apply.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);


                // DBNull.Value reaches COM as a Null variant, so the caller gets Null rather than
                // an empty variant when the service returns nothing.
                if (result == null) return DBNull.Value;

                return result;
            }
            catch (FaultException ex)
            {
                // Manejar error de negocio 
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);


                if (result == null) return DBNull.Value;

                return result;
            }

            catch (TimeoutException ex)
            {
                // A timeout yields the text "System.TimeoutException" followed directly by
                // Message, with no space between them.
                throw new COMException((ex).GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM callers may pass null or DBNull for optional arguments, so both are replaced
            // before the service sees them.
            if (CommandText == null) CommandText = ""; if (Params is DBNull) Params = "";
            object[] param;
            // Example: DBNull, already turned into "", gives {""}, the integer 5 gives {5}, and an
            // object[] is sent unchanged.
            if (Params is object[] && !(Params is DBNull)) param = (object[])Params;
            else { param = new object[1]; param[0] = Params; }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);

                // The param array written back by the service is dropped: on every success path
                // the caller's Params comes back as an empty string.
                Params = "";

                return result;
            }
            catch (FaultException ex)
            {
                // Manejar error de negocio
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // The retry runs inside the catch, so if it throws, the later catch blocks of this
                // try never see the exception and it reaches the COM caller unwrapped.
                InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);

                Params = "";

                return result;
            }

            catch (TimeoutException ex)
            {
                // A timeout is retried here the same way as a communication failure, while
                // AS_ApplyUpdates, AS_DataRequest and EjecutarSQL report a timeout instead.
                InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);

                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Dat;
            // The cast runs before the try, so a Data value of another type raises
            // InvalidCastException to the caller instead of a COMException. DBNull becomes {""}.
            if (!(Data is DBNull)) Dat = (object[])Data;
            else { Dat = new object[1]; Dat[0] = ""; }

            try
            {
                return com.AS_DataRequest(ProviderName, Dat);
            }
            catch (FaultException ex)
            {
                // Manejar error de negocio
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Dat);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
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
                // Manejar error de negocio
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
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
                // Manejar error de negocio
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Row and OwnerData are passed through as received, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                //Manejar error de negocio
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A communication failure is not retried here and comes back with only the exception text.
        /// The faulted channel is rebuilt only when a later retrying call or Set_Appserver runs.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref  Params, ref  OwnerData);
            }
            catch (FaultException ex)
            {
                // Manejar error de negocio
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Logs in and remembers p_data_in for later replays. The result is the service's own code,
        /// except 0 for a transport failure or timeout; InicializaServer counts both 1 and 0 as
        /// failures.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored first, so a later replay sends this input even if the call below fails.
                g_data_in = p_data_in;
                object[] prog = (object[])p_data_in;
                object[] datos;

                int result = com.ProgramLogin(prog, out datos, out p_txtError);

                p_data_out = datos;

                return result;
            }
            catch (FaultException ex)
            {     // manejar error de negocio  

                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // A return of 0 here means the transport failed, not that the server answered;
                // InicializaServer treats it as a failed login too.
                p_data_out = 0;
                p_txtError = ex.Message;

                return 0;
            }

            catch (TimeoutException ex)
            {
                // Here p_data_out is the boxed integer 0, not an array, so callers must check the
                // result before reading it as an array.
                p_data_out = 0;
                p_txtError = ex.Message;

                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException((ex).Message);
            }
        }
        
        /// <summary>
        /// As in AS_DataRequest, any non-DBNull input is cast outside the try. Communication
        /// failures are not retried, and both they and timeouts carry the re-login text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Datos;

            if (pDataIN is DBNull) { Datos = new object[1]; Datos[0] = ""; }
            else Datos = (object[])pDataIN;

            try
            {
                object[] dataOut;
                int result = com.Generic(Datos, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException ex)
            {
                // manejar error de negocio  
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// From here to AsignaEmpresa no method retries, and every failure other than a business
        /// fault puts two spaces between the type name and the text, e.g. "System.TimeoutException
        /// " followed by Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException ex)
            {
                // manejar error de negocio  
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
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
                // manejar error de negocio  
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array argument comes back as a
                // COMException from the generic catch.
                object[] tmpArr = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(tmpArr, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException ex)
            {
                // manejar error de negocio  
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }
        
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Datos = (object[])pDataIN;

                return com.GenerarRMT(Datos);
            }
            catch (FaultException ex)
            {
                // manejar error de negocio  
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] Datos = (object[])pDataIN;
                com.AsignaEmpresa(Datos);
            }
            catch (FaultException ex)
            {
                // manejar error de negocio  
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Runs SQL. On a communication failure it logs in again and sends the same statement once
        /// more. An exception thrown by the retry escapes the catch as it is. A timeout is reported
        /// with the re-login message, because the statement may have run already.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Datos = (object[])pDataIN;
                object[] Data;

                int result = com.EjecutarSQL(Datos, out Data, out pStError);

                pDataOUT = Data;

                return result;
            }
            catch (FaultException ex)
            {
                //// manejar error de negocio  
                throw new COMException((ex).Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();

                // The input is cast again because the Datos declared in the try block is out of
                // scope inside the catch.
                object[] Datos = (object[])pDataIN;
                object[] Data;
                int result = com.EjecutarSQL(Datos, out Data, out pStError);

                pDataOUT = Data;

                return result;
            }

            catch (TimeoutException ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Handles failures like ProgramLogin: a transport failure or timeout returns 0, with the
        /// exception text in pStError and the integer 0 in pDataOut, and nothing is retried.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIn;
                object[] datos;

                int result = com.Procesar(param, out datos, out pStError);

                pDataOut = datos;

                return result;
            }
            catch (FaultException ex)
            {
                // manejar error de negocio
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;

                return 0;
            }

            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;

                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Retries once after either a communication failure or a timeout, rebuilding the channel
        /// and replaying the login first.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIn;
                object[] datos;

                int result = com.Progreso(param, out datos, out pStError);

                pDataOut = datos;

                return result;
            }
            catch (FaultException ex)
            {

                // manejar error de negocio
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] param = (object[])pDataIn;
                object[] datos;

                int result = com.Progreso(param, out datos, out pStError);

                pDataOut = datos;

                return result;

            }

            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] param = (object[])pDataIn;
                object[] datos;

                int result = com.Progreso(param, out datos, out pStError);

                pDataOut = datos;

                return result;

            }
            catch (Exception ex)
            {
                throw new COMException((ex).GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Also used by InicializaServer to rebuild a faulted channel. The previous channel is
        /// aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is built, so InicializaServer aims at this endpoint even
            // if the construction below throws.
            g_host = host;
            g_port = port;

            // Abort is used rather than Close because this also runs for faulted channels during
            // retries, and Close on a faulted WCF channel throws.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<AppServerBridge.ServiceReference.IAppServerWcfService>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Does nothing when Set_Appserver never ran. Close on a faulted WCF channel throws, so
            // a faulted channel is aborted instead.
            if (com != null)
            {
                // Se que es redundante, pero se hace en caso de que se llegue a abortar la conexion
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else ((IClientChannel)com).Close();
            }
        }
    }
}
