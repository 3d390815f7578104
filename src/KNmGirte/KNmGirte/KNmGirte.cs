/*
 * Exposes a remote WCF application service to COM clients: KNmGirte implements Midas.IAppServer
 * and IKNmGirte by forwarding each call to an IAppServiceWcf channel built in Set_Appserver.
 * Set_Appserver and then ProgramLogin must run first, because every forwarding method dereferences
 * the channel, and the host, port and login data they store are what InicializaServer replays to
 * rebuild the connection. Service faults and other errors are rethrown as COMException. Some
 * methods meet a communication error or timeout by reconnecting, logging in again and repeating
 * the call once, while others report it with the fixed Message text. Dispose closes or aborts the
 * channel.
 */
using System;

using System.Runtime.InteropServices;
using KactusDiscovery;
using ComBridge.ServiceReference;
using System.ServiceModel;


namespace KNmGirteBD
{
    /// <summary>
    /// COM-visible contract with a fixed interface GUID, so COM clients bind to these members by
    /// their declared signatures; parameters typed object carry variant arrays that the
    /// implementation casts to object[].
    /// </summary>
    [Guid("4379296A-E556-4FDC-A08E-6FF621EB31BF")]
    [ComVisible(true)]
    public interface IKNmGirte
    {
        void Set_Appserver(string host, string port);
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
    /// The fixed class GUID and ProgId are what COM registration and late-bound creation use, and
    /// AutoDual also publishes the class's own public members, including the Midas.IAppServer ones,
    /// on a dual interface.
    /// </summary>
    [GuidAttribute("AEE8A655-D818-4330-B7FC-5A911EAF68EA")]
    [ProgId("KNmGirteBD.KNmGirte")]
    
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]  
    public class KNmGirte : Midas.IAppServer, IKNmGirte, IDisposable
    {


        /// <summary>
        /// Null until Set_Appserver runs; InicializaServer replaces it with a fresh proxy, and
        /// Dispose casts it to IClientChannel to close it.
        /// </summary>
        private IAppServiceWcf channel = null;
        /// <summary>
        /// Appended after an exception's type name when a communication error or timeout is
        /// reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente"; 

        public KNmGirte()
        {
       
        }


        /// <summary>
        /// Rebuilds the channel from the stored host and port and repeats the last login with the
        /// stored input, so it depends on Set_Appserver and ProgramLogin having run earlier. A
        /// login result of 1 becomes a COMException carrying the server's error text. ProgramLogin
        /// returns 0 on a communication error or timeout, so such a failure here does not throw.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }




        /// <summary>
        /// Host and port are saved before the proxy is built so that a later reconnect can reuse
        /// them; the channel created here replaces any earlier one without closing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;

            ServiceWrapper<IAppServiceWcf> wrapper = new ServiceWrapper<IAppServiceWcf>(host, port);

            this.channel = wrapper.Channel;
        }


 
        /// <summary>
        /// Login input captured by ProgramLogin and replayed by InicializaServer; g_data_out and
        /// g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in; 
        private object g_data_out;
        private string g_Txterror;

        private string g_host;
        private string g_port;








        #region Implementation of Midas.IAppServer

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it; with
        /// the opposite order, server faults would trigger a reconnect instead of being reported.
        /// TimeoutException is not a CommunicationException, so it needs its own clause.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objTmp;
        try
        {
            objTmp = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            // A null result becomes DBNull.Value, so the COM caller receives a Null variant rather
            // than an empty reference.
            if (objTmp == null)
                return DBNull.Value;
            else
                return objTmp;
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            // Reconnects and repeats the update once; the repeated call sits outside any try, so a
            // second failure leaves the method as the raw exception, not a COMException.
            InicializaServer();
            objTmp = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (objTmp == null)
                return DBNull.Value;
            else
                return objTmp;
        }
        catch (TimeoutException)
        {
            InicializaServer();

            objTmp = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (objTmp == null)
                return DBNull.Value;
            else
                return objTmp;
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + e.Message);
        }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The WCF contract takes CommandText as a string and Params as object[], so nulls and
            // DBNull are normalised before the call.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";
            object[] Parameters;
            // A single value is wrapped in a one-element array; for example Params = 5 is sent as
            // {5}, and DBNull is sent as {""} after the step above.
            if (Params is System.Object[])
                Parameters = (object[])Params;

            else
            {
                Parameters = new object[1];
                Parameters[0] = Params;
            }

            object objTmp;
            try
            {
                objTmp = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                // Params is reset to "" after every successful call, so anything the service
                // writes back into Parameters is not handed back to the COM caller.
                Params = "";
                return objTmp;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                objTmp = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return objTmp;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                objTmp = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parameters, ref OwnerData);
                Params = "";
                return objTmp;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parameters;
            // Data must be DBNull or an object[]; the cast runs before the try, so any other type
            // raises InvalidCastException rather than COMException.
            if (!(Data is System.DBNull))
                Parameters = (object[])Data;
            else
            {

                Parameters = new object[1];
                Parameters[0] = "";
            }
            try
            {
                return channel.AS_DataRequest(ProviderName, Parameters);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return channel.AS_DataRequest(ProviderName, Parameters);

            }
            catch (TimeoutException et)
            {
                // Unlike a communication error, a timeout here is not retried and is reported with
                // the fixed Message text.
                throw new COMException(et.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetProviderNames();
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + this.Message);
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
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + this.Message);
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
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No retry path: every exception, including a communication error, is turned straight into
        /// a COMException, so the command is never sent a second time.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

             
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
            
                throw new COMException(e.Message);
            }
            catch (CommunicationException ec)
            {
               
                throw new COMException(ec.Message);
            }
            catch (TimeoutException et)
            {
               
                throw new COMException(et.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// A return of 1 means the login was rejected, which is how InicializaServer reads it. The
        /// input is recorded before the call, so it is kept for reconnects even when the login
        /// fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
           
            try
            {
               
                    g_data_in = p_data_in;
                    object[] p_data_out2;
                    // p_data_in must be an object[]; any other type makes the cast throw, and the
                    // general handler reports it as a COMException.
                    int retorno = channel.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);
                    p_data_out = p_data_out2;
                    
                    return retorno;
               
                
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication errors and timeouts do not throw here: the caller gets 0, the
                // number 0 as output data and the exception message as error text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            
          

            // DBNull input is sent as the one-element array {""}; any non-array input fails the
            // cast before the try and is not wrapped.
            if (pDataIN is System.DBNull)
            {
                pData = new object[] { "" };
            }
            else
            {
                pData = (object[])pDataIN;
            }
            
            
            try
            {
                object[] temp;
                int iResult = channel.Generic(pData, out temp);
                pDataOUT = temp;
                return iResult;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects; a broken channel or timeout is reported using the
                // fixed Message text.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime with no reconnect on failure; error texts put two spaces
        /// between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return channel.BuscarFechaServidor();
                   
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                // The program code is passed unchanged, and failures are reported in the same way
                // as BuscarFechaServidor.
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                object[] pData2;
                // pArrPrograma must be an object[]; the array returned by the service is handed
                // back through the object-typed out parameter.
                channel.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData2);
                pDataOUT = pData2;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                // The integer result from the service is returned unchanged; a failed cast of
                // pDataIN lands in the general handler as a COMException.
                return channel.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                
                // No result is returned, so success is shown only by the absence of a
                // COMException.
                channel.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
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
                // The cast sits inside the try, so a non-array pDataIN is reported as a
                // COMException with the type name and message.
                object[] pData = (object[])pDataIN;
                object[] pData2;
                int iResult = channel.EjecutarSQL(pData, out pData2, out pStError);
                pDataOUT = pData2;
                return iResult;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects with the stored login and runs the statement once more; an exception
                // from this repeat is not converted to a COMException.
                InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] pData2;

                int iResult = channel.EjecutarSQL(pData, out pData2, out pStError);
                pDataOUT = pData2;
                return iResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] pData2;

                int iResult = channel.EjecutarSQL(pData, out pData2, out pStError);
                pDataOUT = pData2;
                return iResult;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel is aborted because calling Close on it throws; otherwise Close
        /// ends the session gracefully. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                if (((IClientChannel)channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)channel).Abort();
                }
                else
                {
                    ((IClientChannel)channel).Close();
                }
            }
        }

        #endregion
    }

}
