using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmTipexBD;
using KNmTipexServer;
using Xunit;

namespace KNmTipexBD.Tests
{
    /// <summary>
    /// Each test drives KNmTipex as the legacy application does, against the stand-in server hosted
    /// in this process on a free loopback port.
    /// </summary>
    public class KNmTipexTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;
        /// <summary>
        /// There is one client per test instance. The login test creates a second client when it
        /// needs a connection that has not logged in.
        /// </summary>
        private readonly KNmTipex tipex = new KNmTipex();
        private object propietario = null;

        public KNmTipexTests()
        {
            // Port 0 makes the system assign a free port. The listener is stopped right after its
            // port is read, so Iniciar can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Program.Iniciar(puerto);
        }

        public void Dispose()
        {
            // Demora is static and is read by every host in the process, so it is reset here.
            // Otherwise a test that called Demorar would slow every later test.
            ServidorKNmTipex.Demora = TimeSpan.Zero;
            // Abort closes the host at once without waiting for open sessions.
            host.Abort();
        }

        /// <summary>
        /// Set_Appserver runs before each login so the client targets this test's port.
        /// </summary>
        private int Login(KNmTipex instancia, string clave, out object datosSalida, out string error)
        {
            instancia.Set_Appserver("localhost", puerto.ToString());
            return instancia.ProgramLogin(new object[] { "ana", clave }, out datosSalida, out error);
        }

        private void Conectar()
        {
            object datosSalida;
            string error;
            Assert.Equal(0, Login(tipex, "secreto", out datosSalida, out error));
        }

        private void Reiniciar()
        {
            // Aborting drops every server session, and the new host starts with no logged-in
            // session. The static rows survive the restart.
            host.Abort();
            host = Program.Iniciar(puerto);
        }

        /// <summary>
        /// El servidor tarda dos segundos en cada llamada y el canal de tipex espera solo uno: la
        /// llamada vence después de que el servidor la recibió.
        /// </summary>
        private void Demorar()
        {
            // This reads the private field com of KNmTipex by reflection. The cast requires it to
            // be an IContextChannel.
            object canal = typeof(KNmTipex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tipex);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromSeconds(1);
            ServidorKNmTipex.Demora = TimeSpan.FromSeconds(2);
        }

        private void Guardar(string proveedor, params object[] filas)
        {
            int errores;
            Assert.Same(DBNull.Value, tipex.AS_ApplyUpdates(proveedor, filas, -1, out errores, ref propietario));
            Assert.Equal(0, errores);
        }

        [Fact]
        public void ProgramLogin_AceptaYRechazaSinClave()
        {
            object datosSalida;
            string error;
            Assert.Equal(0, Login(tipex, "secreto", out datosSalida, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datosSalida);
            Assert.Equal("", error);

            // A fresh client with an empty password is refused with 1, and the error names the
            // cause.
            Assert.Equal(1, Login(new KNmTipex(), "", out datosSalida, out error));
            Assert.Contains("incorrectos", error);
        }

        [Fact]
        public void AS_ApplyUpdates_LuegoAS_GetRecordsDevuelveLasFilas()
        {
            Conectar();
            Guardar("Registros", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            int leidas;
            object parametros = DBNull.Value;
            // Two rows are saved and a count of -1 returns both: leidas is 2, and filas[1] is {2,
            // "Luis"}.
            object[] filas = (object[])tipex.AS_GetRecords("Registros", -1, out leidas, 0, null, ref parametros, ref propietario);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { 2, "Luis" }, (object[])filas[1]);
            Assert.Equal("", parametros);

            parametros = new object[] { "filtro" };
            // A count of 1 returns only the first row, so leidas is 1.
            tipex.AS_GetRecords("Registros", 1, out leidas, 0, "", ref parametros, ref propietario);
            Assert.Equal(1, leidas);
            Assert.Equal("", parametros);

            // Vencida la llamada, el delta no se reenvía: el servidor lo aplica una sola vez.
            Demorar();
            int errores;
            // The channel waits 1 second and the server sleeps 2 seconds, so the call fails with
            // the timeout text. The server still stores the delta once its sleep ends.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => tipex.AS_ApplyUpdates("Una vez", new object[] { new object[] { 1 } }, -1, out errores, ref propietario)).Message);
            ServidorKNmTipex.Demora = TimeSpan.Zero;
            // Waiting 2 more seconds lets the delayed call finish on the server before its row is
            // read.
            Thread.Sleep(2000);
            // Under Mono, a host whose timed-out session is closing may accept the next connection
            // and never read it, so the login goes to a new host.
            Reiniciar();
            Conectar();
            tipex.AS_GetRecords("Una vez", -1, out leidas, 0, "", ref parametros, ref propietario);
            // A leidas of 1 shows the row under "Una vez" was stored exactly once.
            Assert.Equal(1, leidas);
        }

        [Fact]
        public void AS_GetProviderNames_NombraLosProveedoresConFilas()
        {
            Conectar();
            Guardar("Nombres", new object[] { 1 });
            // The reply is a comma-separated list of the providers that have rows. Other tests'
            // providers may also appear, so the test only checks that "Nombres" is present.
            Assert.Contains("Nombres", ((string)tipex.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFilaDeLaClave()
        {
            Conectar();
            Guardar("Filas", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            // Rows are matched on their first element, so the key {2} finds {2, "Luis"}.
            Assert.Equal(new object[] { 2, "Luis" }, (object[])tipex.AS_RowRequest("Filas", new object[] { 2 }, 0, ref propietario));
        }

        [Fact]
        public void AS_Execute_GuardaLosParametrosQueDevuelveAS_GetParams()
        {
            Conectar();
            object parametros = new object[] { "desde", 5 };
            tipex.AS_Execute("Parametros", "UPDATE", ref parametros, ref propietario);
            // Params stored by AS_Execute come back unchanged from AS_GetParams for the same
            // provider.
            Assert.Equal(new object[] { "desde", 5 }, (object[])tipex.AS_GetParams("Parametros", ref propietario));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLosDatos()
        {
            Conectar();
            Assert.Equal(new object[] { "a", 1 }, (object[])tipex.AS_DataRequest("Datos", new object[] { "a", 1 }));
        }

        [Fact]
        public void Generic_DevuelveLaEntradaYSuLargo()
        {
            Conectar();
            object salida;
            // Generic returns the input's length, here 2, and echoes the input as its output.
            Assert.Equal(2, tipex.Generic(new object[] { "x", 7 }, out salida));
            Assert.Equal(new object[] { "x", 7 }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElReloj()
        {
            Conectar();
            // Server and test share one machine clock, so a one-minute margin each way is enough.
            Assert.InRange(tipex.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveCadaProgramaConSusParametros()
        {
            Conectar();
            object salida;
            tipex.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out salida);
            // Each program is joined to the parameters with one space, so "P1" becomes "P1 -x".
            Assert.Equal(new object[] { "P1 -x", "P2 -x" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveCuantosDatosRecibe()
        {
            Conectar();
            Assert.Equal(3, tipex.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaSentenciaYRechazaLaVacia()
        {
            Conectar();
            object salida;
            string error;
            Assert.Equal(0, tipex.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);

            Assert.Equal(1, tipex.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Contains("vacía", error);

            // Vencida la llamada, las sentencias no se ejecutan otra vez.
            Demorar();
            // The delayed call surfaces the timeout message as a COMException.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => tipex.EjecutarSQL(new object[] { "DELETE" }, out salida, out error)).Message);
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_TerminanSinError()
        {
            Conectar();
            tipex.ActualizarSalidas("PRG01");
            tipex.AsignaEmpresa(new object[] { "EMP01" });
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Conectar();
            tipex.Dispose();
            // After Dispose, any call on the same object fails with COMException.
            Assert.Throws<COMException>(() => tipex.BuscarFechaServidor());
        }

        [Fact]
        public void SinLogin_ElFallaDelServidorLlegaComoCOMException()
        {
            tipex.Set_Appserver("localhost", puerto.ToString());
            // Calling without a login makes the server fault, and its message reaches the test
            // inside a COMException.
            Assert.Contains("Debe iniciar sesión", Assert.Throws<COMException>(() => tipex.GenerarRMT(new object[0])).Message);
        }

        [Fact]
        public void AS_DataRequest_AjustaDBNullYRechazaLoQueNoEsArreglo()
        {
            Conectar();
            // DBNull.Value sent as Data comes back as {""}. A value that is not an array throws
            // InvalidCastException.
            Assert.Equal(new object[] { "" }, (object[])tipex.AS_DataRequest("Datos", DBNull.Value));
            Assert.Throws<InvalidCastException>(() => tipex.AS_DataRequest("Datos", "a"));
        }

        [Fact]
        public void CanalCaido_ReconectaDondeElCodigoLoDice()
        {
            Conectar();
            Guardar("Reconexion", new object[] { 1 });

            Reiniciar();
            int leidas;
            object parametros = DBNull.Value;
            // After the first restart this call must succeed on a host where no session has logged
            // in. It must also read the row saved before the restart, which the static rows kept.
            tipex.AS_GetRecords("Reconexion", -1, out leidas, 0, null, ref parametros, ref propietario);
            Assert.Equal(1, leidas);

            Reiniciar();
            // After the second restart, BuscarFechaServidor must fail with the timeout message
            // instead of reconnecting.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => tipex.BuscarFechaServidor()).Message);
        }
    }
}
