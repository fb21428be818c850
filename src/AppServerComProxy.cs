/*
 * Exposes a WCF session service to COM clients. Each member forwards its arguments to the channel
 * held in service, turns COM variants such as DBNull or single values into the object arrays the
 * contract expects, and converts WCF errors into COMException. Set_Appserver must run first to
 * build the channel. ProgramLogin records its input so that, when several members hit a
 * CommunicationException, InicializaServer can rebuild the channel, replay that login and retry
 * the call once. Members differ in what they retry: AS_GetRecords also retries on a timeout, while
 * others retry nothing.
 */
using System;
using System.ServiceModel;
using KactusComBridge.ServiceReference;
using System.Runtime.InteropServices;

namespace KactusComBridge
{
    /// <summary>
    /// COM entry point for desktop clients. The Guid and ProgId are the identities that clients
    /// register and create by, so changing either breaks existing callers. Every operation goes
    /// through service, which stays null until Set_Appserver runs.
    /// </summary>
    [ComVisible(true)]
    [Guid("D70DE54D-07F0-4200-9497-DE7664D04AE4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmVhcloBD.KNmVhclo")]

    public class AppServerComProxy : IAppServerComProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel proxy created by Set_Appserver, replaced on each reconnect and closed or
        /// aborted by Dispose. Every member uses it without a null check.
        /// </summary>
        private IAppServerService service;

        /// <summary>
        /// Login input kept by ProgramLogin and sent again by InicializaServer after the channel is
        /// rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output and error text of a replayed login; g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values saved by Set_Appserver so that InicializaServer can build the same
        /// channel again.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Inactivity text appended to the exception type name when a call fails by timeout or, in
        /// several members, by lost connection.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public AppServerComProxy() 
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved values and replays the last login on it, since the
        /// new channel opens a new session (the contract requires sessions). A return of 1 from
        /// ProgramLogin becomes a COMException carrying the server's error text. ProgramLogin
        /// returns 0 when this login itself cannot connect, so that case does not throw here and
        /// the caller's retry still runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first.
        /// Otherwise a server-side fault would trigger a reconnect and a second apply. A lost
        /// connection gets one reconnect and one retry; a timeout is reported with the inactivity
        /// message. An exception from the retry leaves the catch block as it is, not as a
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object returnValue;
                returnValue = this.service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop marshals as a VT_NULL
                // variant rather than an empty object reference.
                if (returnValue == null)
                    returnValue = DBNull.Value;

                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A service fault keeps only the server's message, without the type-name prefix
                // that the other branches add.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object returnValue;
                returnValue = this.service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // Same null mapping as the first attempt, so callers see one result shape whether
                // or not a retry happened.
                if (returnValue == null)
                    returnValue = DBNull.Value;

                return returnValue;
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A null CommandText becomes empty, and Params is turned into the object[] the contract
        /// needs. For example, Params = DBNull gives va = [""], Params = 7 gives va = [7], and an
        /// object[] is passed as it is. Both a lost connection and a timeout lead to a reconnect
        /// and one retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] va;
            if ((Params is object[]) && (!(Params is System.DBNull)))
            {
                va = (object[])Params;
            }
            else
            {
                va = new object[1];
                va[0] = Params;
            }

            try
            {
                object returnValue;
                returnValue = this.service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref va, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so whatever the
                // server writes back into va is not returned through Params.
                Params = "";

                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object returnValue;
                returnValue = this.service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref va, ref OwnerData);
                Params = "";

                return returnValue;
            }
            catch (TimeoutException)
            {
                // A timeout here also rebuilds the channel and repeats the read. Exceptions from
                // this retry leave the method as they are, not as COMException.
                this.InicializaServer();
                object returnValue;
                returnValue = this.service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref va, ref OwnerData);
                Params = "";

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any Data that is not DBNull is cast to object[] outside the try, so a scalar raises an
        /// InvalidCastException that is not converted to COMException. A null Data passes through
        /// as a null array, and DBNull becomes [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] va;
            if ((!(Data is System.DBNull)))
            {
                va = (object[])Data;
            }
            else
            {
                va = new object[1];
                va[0] = "";
            }
            try
            {
                return this.service.AS_DataRequest(ProviderName,va);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // One reconnect and retry on a lost connection; a timeout is reported, not
                // retried.
                this.InicializaServer();
                return this.service.AS_DataRequest(ProviderName, va);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A FaultException keeps only the server message. A lost connection is retried once after
        /// a fresh login, a timeout gets the inactivity message, and any other exception is
        /// prefixed with its type name.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.service.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.service.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_GetProviderNames error pattern; OwnerData travels by ref to the service
        /// and back.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.service.AS_GetParams(ProviderName,ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded unchanged as an object, with no array conversion; errors follow the
        /// AS_GetProviderNames pattern.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return this.service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retried: a lost connection becomes a COMException with the WCF message and no
        /// inactivity text, so this method sends the command at most once.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                service.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region IAppServerComProxy Members

        /// <summary>
        /// Stores p_data_in before casting it, so a later reconnect replays this input even if this
        /// call fails. Returns the service's result code, and InicializaServer treats 1 as failure.
        /// On a lost connection or timeout it does not throw: it returns 0, sets p_data_out to the
        /// integer 0 and p_txtError to the exception message. A p_data_in that is not an object[]
        /// fails the cast and ends as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] va;
            object[] vas;
            int entero;

            try
            {
                g_data_in = p_data_in;
                va = (object[])p_data_in;
                entero = service.ProgramLogin(va, out vas, out p_txtError);
                p_data_out = vas;
                return entero;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        #endregion



        #region IAppServerComProxy Members

        /// <summary>
        /// DBNull input is sent as [""]. Anything else is cast to object[] outside the try, so a
        /// scalar causes an InvalidCastException that is not turned into a COMException. There is
        /// no retry; a lost connection and a timeout both report the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] va;
            if ((pDataIN is System.DBNull))
            {
                va = new object[1];
                va[0] = "";
            }
            else
            {
                va = (object[])pDataIN;
            }
            try
            {
                object[] vas;
                int entero = service.Generic(va, out vas);
                pDataOUT = vas;
                return entero;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// Stores both values for InicializaServer and builds a new channel from them, after
        /// aborting the one it replaces. It must run before any other member.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (service != null)
                ((IClientChannel)service).Abort();
            // This method and Dispose both cast service to IClientChannel, so the object returned
            // by Channel must implement that interface.
            service = new KactusDiscovery.ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// Returns the server's DateTime with no reconnect. A lost connection or a timeout both
        /// give the type name, two spaces and the inactivity text, e.g. System.TimeoutException
        /// followed by two spaces and the message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return service.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// pStCodProg is forwarded unchanged; errors are mapped as in BuscarFechaServidor, with no
        /// retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                service.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array argument becomes a
        /// COMException whose text starts with System.InvalidCastException. pDataOUT is assigned
        /// only when the call succeeds; every failure path throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vas;
                object[] va = (object[])pArrPrograma;
                service.BuscarPathProgramaArreglo(va, pStParams, pStTipUsua, pStCodUsua, out vas);
                pDataOUT = vas;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// Returns the service's integer result; the argument cast and error mapping work as in
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] va = (object[])pDataIN;
                return service.GenerarRMT(va);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// Forwards pDataIN as object[] and returns nothing; there is no reconnect on a lost
        /// connection or a timeout.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] va = (object[])pDataIN;

                service.AsignaEmpresa(va);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +  Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IAppServerComProxy Members

        /// <summary>
        /// pDataIN must be an object[]. A lost connection gets one reconnect and one retry with the
        /// same input; a timeout is reported with the inactivity message. Failures inside the retry
        /// are not converted to COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] va, vas;
            int entero;

            try
            {
                va = (object[])pDataIN;
                entero = service.EjecutarSQL(va, out vas, out pStError);
                pDataOUT = vas;
                return entero;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // va is not definitely assigned inside a catch block, so the cast has to be done
                // again before the retry.
                va = (object[])pDataIN;
                entero = service.EjecutarSQL(va, out vas, out pStError);
                pDataOUT = vas;
                return entero;
            }
            catch (TimeoutException ex)
            {
                // The server may already have run the statement, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead; otherwise it
        /// is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (service != null)
            {
                IClientChannel channel = (IClientChannel)service;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion
    }



}
