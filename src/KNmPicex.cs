/*
 * Exposes a session-based WCF application service to COM clients by forwarding each call to the
 * channel held in com and turning failures into COMException. Set_Appserver saves the two
 * connection values and builds the channel, so it has to run first. ProgramLogin saves its input
 * so that InicializaServer can later rebuild the channel and replay the login. Most data-access
 * calls reconnect and retry once after a CommunicationException. AS_ApplyUpdates, AS_GetRecords
 * and EjecutarSQL also retry after a TimeoutException. The other calls turn the failure into a
 * COMException, usually carrying the inactivity message.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPicexBD
{
    /// <summary>
    /// AutoDual lets COM callers reach the class's methods both early and late bound, and the
    /// ProgId is the name a COM client resolves to create it.
    /// </summary>
    [Guid("E10C887D-BA4F-48B4-B77C-FFA9354DE272")]
    [ProgId("KNmPicexBD.KNmPicex")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPicex : IKNmPicex, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced by Set_Appserver, which first closes the old channel through Dispose.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// Inactivity message used in place of the exception text when most non-retrying methods
        /// report a communication or timeout failure; the exception's type name is put in front of
        /// it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved on every ProgramLogin call; InicializaServer replays it, so
        /// reconnecting relies on a login having been made earlier.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out target for the login that InicializaServer replays; only filled by that replay.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Connection values saved by Set_Appserver so InicializaServer can rebuild the channel
        /// with the same arguments.
        /// </summary>
        private string g_valueA;
        private string g_valueB;


        /// <summary>
        /// Leaves com null; a forwarding call made before Set_Appserver falls into its generic
        /// catch and surfaces as a COMException naming NullReferenceException.
        /// </summary>
        public KNmPicex() { }

        /// <summary>
        /// Forwards to the service; after a dropped connection or timeout it reconnects through
        /// InicializaServer and sends the same request once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retval = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop hands to the caller as a
                // Null variant rather than an empty one.
                return retval == null ? DBNull.Value : retval;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first: a fault raised by the server is reported with its own message instead of
                // triggering a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si el servidor esta offline lanzo excepcion. 
                InicializaServer();

                // This retry runs inside a catch block, so an exception it throws is not handled
                // by the sibling catch clauses and reaches the caller as it is.
                object retval = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retval == null ? DBNull.Value : retval;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object retval = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retval == null ? DBNull.Value : retval;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Shapes the COM arguments into what the typed channel method needs, a non-null string and
        /// an object array, then forwards with the same reconnect-and-retry handling as
        /// AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName,
            int Count,
            out int RecsOut,
            int Options,
            string CommandText,
            ref object Params,
            ref object OwnerData)
        {

            if (CommandText == null) CommandText = ""; //Permite que Delphi pase como NULL un string.
            // A Null Params is replaced by an empty string so it reaches the wrapping branch below
            // as a concrete value.
            if (Params is DBNull) Params = "";

            // The channel takes object[]: an array is passed as it is, and a single value is
            // wrapped; for example Params = 7 gives {7}, and a Null Params gives {""}.
            object[] in_params;
            if (Params is object[] && !(Params is DBNull))
                in_params = (object[])Params;
            else
            {
                in_params = new object[1];
                in_params[0] = Params;
            }

            try
            {
                // in_params goes by ref, but what the service returns in it is not copied back
                // into Params, which is overwritten after the call.
                object retval = com.AS_GetRecords(ProviderName,
                                                          Count,
                                                          out RecsOut,
                                                          Options,
                                                          CommandText,
                                                          ref in_params,
                                                          ref OwnerData);
                Params = ""; //Porque en delphi viene sin inicializar como "Unassigned".
                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si el servidor esta offline lanzo excepcion. 
                InicializaServer();

                object retval = com.AS_GetRecords(ProviderName,
                                                          Count,
                                                          out RecsOut,
                                                          Options,
                                                          CommandText,
                                                          ref in_params,
                                                          ref OwnerData);

                Params = ""; //Porque en delphi viene sin inicializar como "Unassigned".
                return retval;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object retval = com.AS_GetRecords(ProviderName,
                                                          Count,
                                                          out RecsOut,
                                                          Options,
                                                          CommandText,
                                                          ref in_params,
                                                          ref OwnerData);

                Params = ""; //Porque en delphi viene sin inicializar como "Unassigned".
                return retval;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;

            // The cast sits outside the try, so a Data that is neither Null nor an object array
            // raises InvalidCastException directly instead of a COMException.
            if (!(Data is DBNull))
                data = (object[])Data;
            else
            {
                data = new object[1];
                data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Retried once after reconnecting; a timeout in this method is not retried but
                // reported with the inactivity message.
                return com.AS_DataRequest(ProviderName, data);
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
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single retry after rebuilding the channel; an exception from this second
                // call is not converted.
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
                // OwnerData goes both ways by ref, so the caller sees whatever the service put in
                // it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si el servidor esta offline lanzo excepcion. 
                InicializaServer();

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

        public object AS_RowRequest(string ProviderName,
            object Row,
            int RequestType,
            ref object OwnerData)
        {
            try
            {
                // Row is passed through unchanged, with no Null-to-array conversion as in
                // AS_DataRequest.
                return com.AS_RowRequest(ProviderName,
                                         Row,
                                         RequestType,
                                         ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si el servidor esta offline lanzo excepcion. 
                InicializaServer();

                return com.AS_RowRequest(ProviderName,
                                         Row,
                                         RequestType,
                                         ref OwnerData);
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
        /// Does not reconnect on any failure; a CommunicationException keeps its own message here
        /// rather than the inactivity text.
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


        /// <summary>
        /// Saves the login input for later replay and forwards it; connection and timeout failures
        /// do not throw but return 0, with 0 in p_data_out and the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and call, so even a failing login replaces the input that
                // InicializaServer will replay.
                g_data_in = p_data_in;

                // A non-array argument throws InvalidCastException here, which the last catch
                // turns into a COMException.
                object[] _data_in = (object[])p_data_in;
                object[] _data_out;
                int retVal = com.ProgramLogin(_data_in, out _data_out, out p_txtError);
                p_data_out = _data_out;

                return retVal;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // InicializaServer checks only for a return of 1, so this path never makes it
                // throw.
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
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Maps a Null input to {""} as AS_DataRequest does, with the cast before the try; no
        /// failure is retried, and both connection and timeout errors carry the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            if (pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
                data = (object[])pDataIN;

            try
            {
                object[] _data_out;
                int retVal = com.Generic(data, out _data_out);
                pDataOUT = _data_out;
                return retVal;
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
        /// From here on the forwarders never reconnect and put two spaces between the type name and
        /// the message.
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
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so a non-array argument comes back as a COMException
                // whose text starts with System.InvalidCastException.
                object[] _pArrPrograma = (object[])pArrPrograma;
                object[] _pDataOUT;

                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);

                pDataOUT = _pDataOUT;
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;

                // The service's integer result is returned unchanged.
                return com.GenerarRMT(_pDataIN);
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
                // A non-array argument fails here and is reported through the last catch, as in
                // GenerarRMT.
                object[] _pDataIN = (object[])pDataIN;
               
                com.AsignaEmpresa(_pDataIN);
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
        /// Forwards the request and returns the service's result code, output array and error text;
        /// both a lost connection and a timeout lead to one reconnect and retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;

                object[] _pDataOUT;

                int retVal = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);

                pDataOUT = _pDataOUT;
                return retVal;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // The try block's locals are out of scope in a catch, so the cast and out
                // variables are set up again for the retry.
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;

                int retVal = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);

                pDataOUT = _pDataOUT;
                return retVal;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;

                int retVal = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);

                pDataOUT = _pDataOUT;
                return retVal;


            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Needs Set_Appserver and an earlier ProgramLogin to have stored their values. A return of
        /// 1 from the replayed login becomes a COMException with the login's error text; otherwise
        /// control goes back to the caller, which repeats its own request.
        /// </summary>
        private void InicializaServer()
        {

            /// Por lo que se espera desde Delphi que pase AppServer = (KNmPicex)CreateComObject(ProgIDToClassID('KNmPicexBD.KNmPicex'));

            /// Este proyecto va a ser invocado justo despues de haber creado el Appserver, entonces es cuestion de fijar de nuevo el AppServer
            /// y aprovechamos de probarlo con un metodo liviano, el ProgramLogin

            Set_Appserver(g_valueA, g_valueB);

            // Goes through this class's ProgramLogin rather than the channel, so a connection
            // failure during the check comes back as 0, and the check then lets the caller's retry
            // go ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the old channel is closed so that InicializaServer can reconnect later
            // with the same arguments.
            g_valueA = valueA;
            g_valueB = valueB;
            // Only closes or aborts the current channel and does not clear com; on the first call
            // com is null and nothing happens.
            Dispose();
            // A ServiceWrapper is built from the two values, and only its Channel is kept in com.
            com = new ServiceWrapper<KNmPicexBD.ServiceReference.IAppServerService>(valueA, valueB).Channel;
        }

        //--------------------------------------------------------
        #region Manejo Excepciones

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        //--------------------------------------------------------
        #region MIDAS IAppServer Members

        /// <summary>
        /// Apaga los canales.
        /// </summary>
        public void Dispose()
        {
            // Null before the first Set_Appserver, in which case there is nothing to close.
            if (com != null)
            {
                // WCF throws when a faulted channel is closed, so a faulted one is aborted; any
                // other state goes through Close, which ends the session normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion

    }
}
