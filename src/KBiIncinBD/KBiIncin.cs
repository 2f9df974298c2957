/*
 * Bridges COM callers to a session-based WCF service. Each public method casts the COM-style
 * object arguments to the arrays that IKBiIncinWCF expects, forwards the call over the channel in
 * com, and turns WCF exceptions into COMException. Set_Appserver must run first and ProgramLogin
 * next, because both keep their inputs in fields that InicializaServer replays to rebuild the
 * session. On CommunicationException, seven methods call InicializaServer and repeat the request
 * once, while the rest report it as an error. Most methods report timeouts with the inactivity
 * text in Message, and Dispose ends the channel.
 */
using Midas;
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiIncinBD.ServiceReference;

namespace KBiIncinBD
{
    // Para COM
    [ProgId("KBiIncinBD.KBiIncin")]
    [ComVisible(true)]
    [Guid("F4F89A9E-49A2-47B6-800B-A9F7D95F705B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KBiIncin : IKBiIncin, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service; it stays null until Set_Appserver runs, so a call made earlier
        /// fails on a null reference and reaches the caller as a COMException built from the
        /// catch-all clause, for example text starting with System.NullReferenceException.
        /// </summary>
        IKBiIncinWCF com = null;
        /// <summary>
        /// Login input kept by ProgramLogin, plus the output and error text that the replayed login
        /// fills, so InicializaServer can log in again with the same data after the channel is
        /// rebuilt.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Server and port kept by Set_Appserver so InicializaServer can build a fresh channel to
        /// the same endpoint.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Text appended to timeout errors and to some communication errors; it tells the user the
        /// inactivity time was exceeded and asks them to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members
        /// <summary>
        /// Passes the delta, error limit and owner data straight to the service; ErrorCount and
        /// OwnerData are filled from the reply.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object data;
            try
            {
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is replaced by DBNull.Value, so the COM caller receives a database
                // null rather than an empty reference.
                return (data != null ? data : DBNull.Value);
            }
            catch (FaultException ex)
            {
                // FaultException has to be caught ahead of CommunicationException because it
                // derives from it; a fault sent back by the service is reported as an error, not
                // treated as a lost connection.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Rebuild the channel and session, then repeat the call once; an exception thrown
                // by the repeat leaves the method as it is, because sibling catch clauses do not
                // cover code inside this block.
                this.InicializaServer();
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (data != null ? data : DBNull.Value);
            }
            catch (TimeoutException ex)
            {
                // The message is the exception's full type name followed directly by the
                // inactivity text, with no separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] aParams;
            object arrData;

            // COM arguments are normalised first: a null command becomes empty, and DBNull or any
            // non-array Params is wrapped in a one-element array, so DBNull ends up as [""] and a
            // single value 5 as [5].
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            if ((Params is object[]) && (!(Params is DBNull)))
                aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }
            try
            {
                // The contract takes the parameter array by reference, but after a successful call
                // the caller's Params is set to an empty string; the updated array is not returned
                // to it.
                arrData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return arrData;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                arrData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return arrData;
            }
            catch (TimeoutException ex)
            {
                // Unlike the other AS_ methods, a timeout here is also handled by reconnecting and
                // repeating the request once.
                this.InicializaServer();
                arrData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return arrData;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aData;

            // DBNull becomes a one-element array holding an empty string; any other value is cast
            // to an object array before the try block starts.
            if (!(Data is DBNull))
                aData = (object[])Data;
            else {
                aData = new object[1];
                aData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pass-through pattern as the neighbouring AS_ methods: a fault is reported, a
        /// communication failure triggers one reconnect and retry, and a timeout carries the
        /// inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Here a CommunicationException is reported with its own message; no reconnect or
                // retry is attempted.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the session: creates a new channel from the stored server and port, then
        /// replays the stored login. A returned status of 1 is raised as a COMException carrying
        /// the error text from that login. It reads fields filled by Set_Appserver and
        /// ProgramLogin, so both must have run before.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string servidor, String puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Each call replaces com with the Channel of a new ServiceWrapper built for this
            // server and port.
            this.com = new ServiceWrapper<IKBiIncinWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }



	public int ProgramLogin(object p_data_in,out object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast, so InicializaServer can replay exactly this login even
                // if this attempt fails.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] r_data_out;

                // The service's status is passed back unchanged; InicializaServer treats 1 as a
                // failed login.
                int status = this.com.ProgramLogin(data_in, out r_data_out, out p_txtError);
                p_data_out = r_data_out;
                return status;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection problems and timeouts do not throw here: they return status 1, with 0
                // as output and the exception text as error, which is the shape InicializaServer
                // checks for.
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
                // Any other failure becomes a COMException carrying only the message, including an
                // InvalidCastException when p_data_in is not an object array.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull is replaced by [""], as in AS_DataRequest; any other value is cast to an
            // object array before the try block.
            if (pDataIN is DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else
                data_in = (object[])pDataIN;
            try
            {
                object[] r_data_out;
                // No retry here: communication errors and timeouts both become COMExceptions made
                // of the type name and the inactivity text.
                int status = this.com.Generic(data_in, out r_data_out);
                pDataOUT = r_data_out;
                return status;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime  BuscarFechaServidor() 
        {
            try
            {
                // Returns the service's date and time, which lets callers work from the server
                // clock instead of the local one.
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // These messages put two spaces between the type name and the text, unlike the AS_
                // methods, which join them directly.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT) 
        {
            try
            {
                // pArrPrograma must be an object array; because the cast is inside the try block,
                // a wrong type arrives as a COMException naming InvalidCastException.
                object[] data_in = (object[])pArrPrograma;
                object[] r_data_out;

                this.com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out r_data_out);
                // The service's result array is handed back typed as object so COM can receive it.
                pDataOUT  = r_data_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] data_in = (object[])pDataIN;

                // The service's integer result is returned unchanged; no reconnect is attempted on
                // any failure.
                return this.com.GenerarRMT(data_in);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The same cast-then-forward pattern as GenerarRMT; nothing is returned to the
                // caller.
                Object[] data_in = (object[])pDataIN;

                this.com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] data_in = (object[])pDataIN;
                object[] r_data_out;

                // The status and error text come straight from the service; only the output array
                // needs copying into the object-typed out parameter.
                int status = this.com.EjecutarSQL(data_in, out r_data_out, out pStError);

                pDataOUT = r_data_out;
                return status;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Same reconnect-and-retry as the AS_ data methods; the input is cast again
                // because the locals declared in the try block are out of scope here.
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] r_data_out;

                int status = this.com.EjecutarSQL(data_in, out r_data_out, out pStError);
                pDataOUT = r_data_out;
                return status;
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // A faulted channel is aborted because Close on a faulted WCF channel throws;
            // otherwise Close ends the session normally. Both casts require the channel to
            // implement IClientChannel.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion

    }
}
