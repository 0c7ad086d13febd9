/*
 * Exposes provider and session calls to COM callers and forwards each one to a WCF service channel
 * held in com, turning WCF failures into COMException. Set_Appserver must run first to build the
 * channel. ProgramLogin then keeps its input so that InicializaServer can rebuild the channel and
 * log in again after a dropped connection. The AS_ methods other than AS_Execute, and EjecutarSQL,
 * catch CommunicationException, reconnect and send the request once more. The remaining methods
 * report the failure as the exception type name followed by an inactivity message. Dispose closes
 * or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

using KNmTipexBD.ServiceReference;
using KactusDiscovery;


namespace KNmTipexBD
{
    /// <summary>
    /// AutoDual makes the class members callable through a dual COM interface, and the ProgId lets
    /// callers create the object by name.
    /// </summary>
    [Guid("30DD1B4A-F688-4365-B81D-CE537EE65656")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmTipexBD.KNmTipex")]
    public class KNmTipex : IKNmTipex, IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. Every forwarding method dereferences it, so an
        /// earlier call fails with a NullReferenceException that the general catch wraps in a
        /// COMException.
        /// </summary>
        private IKNmTipexWCF com;
        /// <summary>
        /// Put after the exception type name when a call fails through a dropped connection or a
        /// timeout. Some methods add it with no separator and others with two spaces.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Holds the input of the last ProgramLogin call, so that InicializaServer can log in again
        /// with the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer repeats, and is overwritten on
        /// each reconnect.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Holds the error text from the repeated login. Any non-empty value makes InicializaServer
        /// throw.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept together with g_Puerto so that a reconnect goes to the same server and port that
        /// Set_Appserver last received.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;

        /// <summary>
        /// Does no work, because COM needs a public parameterless constructor. The channel only
        /// exists after Set_Appserver.
        /// </summary>
        public KNmTipex()
        {
        }

        /// <summary>
        /// Runs only inside CommunicationException or TimeoutException handlers. It depends on
        /// values stored by earlier Set_Appserver and ProgramLogin calls, and its COMException
        /// reaches the caller directly.
        /// </summary>
        private void InicializaServer()
        {
            // Rebuilds the channel, which also aborts the broken one, before the login is repeated
            // over the new channel.
            this.Set_Appserver(g_Servidor, g_Puerto);
            // A result of 1 from the service means the login was refused; the service's error text
            // becomes the COM error. A dropped connection during this login returns 0 with the
            // exception text, and is treated as refused too.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || !string.IsNullOrEmpty(g_Txterror))
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The address values are stored before the channel is built, so InicializaServer can reuse
        /// them later.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;
            // Builds a fresh channel each call; the previous channel is aborted, as on a reconnect
            // it may already be broken.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            ServiceWrapper<IKNmTipexWCF> instance = new ServiceWrapper<IKNmTipexWCF>(pStServidor, pStPuerto);
            com = instance.Channel;
        }

        /// <summary>
        /// Maneja el evento de error por caida de canal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        //Permite apagar correctamente la instancia del servicio
        public void Dispose()
        {
            // The check is needed because com is null when Set_Appserver never ran.
            if (com != null)
            {
                // In WCF, calling Close on a faulted channel throws, so a faulted channel is
                // aborted instead.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        /// <summary>
        /// A dropped connection leads to one reconnect and one retry. A timeout does not.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM interop passes a null object as an empty variant and DBNull as a null
                // variant, so callers get a null variant when the service returns nothing.
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // The repeated call runs outside the try block, so its exceptions reach the caller
                // unconverted.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.TimeoutException e)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other failure, such as a null channel, carries its type name in front of its
                // message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Turns the COM arguments into the typed array the contract needs, and retries once after
        /// both a dropped connection and a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string before the call.
            if (CommandText == null)
                CommandText = "";

            // For example, a DBNull Params becomes "" and then the one-element array {""}.
            if (Params is DBNull)
                Params = "";

            object[] pArrParams;
            // An object[] is passed through as it is. Any other single value is wrapped, so Params
            // = 5 is sent as {5}.
            if (Params is object[] && !(Params is DBNull))
                pArrParams = (object[])Params;
            else
            {
                pArrParams = new object[1];
                pArrParams[0] = Params;
            }
            try
            {
                object lo_Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                // The caller always gets "" back in Params, so any parameters the service returns
                // in pArrParams are not passed on.
                Params = "";
                return lo_Resultado;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object lo_Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                Params = "";
                return lo_Resultado;
            }
            catch (System.TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and reads again.
                InicializaServer();
                object lo_Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArrParams, ref OwnerData);
                Params = "";
                return lo_Resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// A DBNull Data is sent as {""}. Any other value must already be an object[].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pArrData;
            if (Data is DBNull)
            {
                pArrData = new object[1];
                pArrData[0] = "";
            }
            else
            {
                // The cast comes before the try block, so a value that is not an array fails with
                // an InvalidCastException that is not converted.
                pArrData = (object[])Data;
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pArrData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pArrData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern: a FaultException keeps the service message, and a dropped
        /// connection leads to a reconnect and one retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by reference, so changes the service makes to it reach the caller,
        /// including on the retried call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Row is forwarded as it is, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// A dropped connection is not retried. Its message is passed on without the type name or
        /// the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// The service's return code is passed through. A dropped connection or a timeout does not
        /// throw but returns 0, with the exception text in p_txtError and 0 in p_data_out.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so InicializaServer replays the same object
                // even if it is not an array.
                g_data_in = p_data_in;
                // A value that is not an array throws an InvalidCastException, which the last
                // catch turns into a COMException with only its message.
                object[] pArrDataIn = (object[])p_data_in;
                object[] pArrDataOut;
                int result = com.ProgramLogin(pArrDataIn, out pArrDataOut, out p_txtError);
                p_data_out = pArrDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Unlike the other methods, this drops the exception type name.
                throw new COMException(e.Message);
            }
        }
        /// <summary>
        /// A DBNull input is sent as {""}, the same as in AS_DataRequest. A dropped connection is
        /// reported rather than retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArrDataIn;
            if (pDataIN is DBNull)
            {
                pArrDataIn = new object[1];
                pArrDataIn[0] = "";
            }
            else
            {
                // This cast is outside the try block, so an input that is not an array surfaces as
                // an InvalidCastException.
                pArrDataIn = (object[])pDataIN;
            }
            try
            {

                object[] pArrDataOut;
                int result = com.Generic(pArrDataIn, out pArrDataOut);
                pDataOUT = pArrDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// This and the following methods join the type name and the text with two spaces. None of
        /// them reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                // The cast is inside the try block, so an input that is not an array becomes a
                // COMException naming System.InvalidCastException.
                object[] pArrDataIn = (object[])pArrPrograma;
                object[] pArrDataOut;
                com.BuscarPathProgramaArreglo(pArrDataIn, pStParams, pStTipUsua, pStCodUsua, out pArrDataOut);
                pDataOUT = pArrDataOut;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// The service's integer result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pArrDataIn = (object[])pDataIN;
                return com.GenerarRMT(pArrDataIn);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Has no result. Failures surface only as COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pArrDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pArrDataIn);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// pStError comes back from the service. Failures on this side raise COMException rather
        /// than filling it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrDataIn = (object[])pDataIN;
                object[] pArrDataOut;
                int result = com.EjecutarSQL(pArrDataIn, out pArrDataOut, out pStError);
                pDataOUT = pArrDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Reconnects and runs the statements once more. The input is cast again because
                // the array from the try block is not in scope here.
                InicializaServer();
                object[] pArrDataIn = (object[])pDataIN;
                object[] pArrDataOut;
                int result = com.EjecutarSQL(pArrDataIn, out pArrDataOut, out pStError);
                pDataOUT = pArrDataOut;
                return result;
            }
            catch (System.TimeoutException e)
            {
                // The server may have run the statements already, so they are not run again.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
    }
}
