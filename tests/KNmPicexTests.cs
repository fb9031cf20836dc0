using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPicexBD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmPicexBD.Tests
{
    /// <summary>
    /// Hosts the stand-in app server in-process, opened the same way as its Main.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Conectar and Abrir both use this port, so it must be free on the machine running the
        /// tests.
        /// </summary>
        public const int Puerto = 18733;
        public ServiceHost Host = AppServer.Program.Abrir(Puerto, "AppServer");

        /// <summary>
        /// Drops every session, as a server that goes down does, and opens again on the same port.
        /// </summary>
        public void Reiniciar()
        {
            // Abort drops the open sessions at once, so clients are left holding channels to a
            // host that no longer knows them.
            Host.Abort();
            // The new host has no sessions, so every earlier login is lost, while the records kept
            // in the server's static dictionaries survive; Reconexion_AS_GetRecordsRepiteElLogin
            // relies on both.
            Host = AppServer.Program.Abrir(Puerto, "AppServer");
        }

        public void Dispose()
        {
            Host.Abort();
        }
    }

    public class KNmPicexTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;
        /// <summary>
        /// Passed by ref as OwnerData to the AS_ calls; no test checks what comes back in it.
        /// </summary>
        private object owner = null;

        public KNmPicexTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        private static KNmPicex Conectar(string usuario)
        {
            KNmPicex appServer = new KNmPicex();
            appServer.Set_Appserver("127.0.0.1:" + ServidorFixture.Puerto, "AppServer");
            // With null the client is left without a login, so the server refuses its calls; an
            // empty string still calls ProgramLogin, which fails with code 1, and that result is
            // ignored here.
            if (usuario != null)
            {
                object dataOut;
                string txtError;
                appServer.ProgramLogin(new object[] { usuario }, out dataOut, out txtError);
            }
            return appServer;
        }

        /// <summary>
        /// What the stand-in prints while the action runs.
        /// </summary>
        private static string Impreso(Action accion)
        {
            // Console.Out is restored in finally even when the action throws, so a failing call
            // does not leave later tests writing into this StringWriter.
            TextWriter anterior = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try { accion(); }
            finally { Console.SetOut(anterior); }
            return salida.ToString();
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElTextoDelServidor()
        {
            KNmPicex appServer = Conectar(null);
            object dataOut;
            string txtError;

            // An empty user name is refused with code 1, and the server's text arrives in
            // txtError.
            Assert.Equal(1, appServer.ProgramLogin(new object[] { "" }, out dataOut, out txtError));
            Assert.Equal("Usuario no informado", txtError);

            Assert.Equal(0, appServer.ProgramLogin(new object[] { "pedro" }, out dataOut, out txtError));
            // On success the server echoes the user name back as the only output element.
            Assert.Equal(new object[] { "pedro" }, dataOut);
            Assert.Equal("", txtError);
        }

        [Fact]
        public void Generic_DevuelveLosDatos()
        {
            object dataOut;
            Assert.Equal(2, Conectar("pedro").Generic(new object[] { "uno", 2 }, out dataOut));
            Assert.Equal(new object[] { "uno", 2 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            DateTime fecha = Conectar("pedro").BuscarFechaServidor();
            // The host runs on the same machine clock, so the server's time should fall within a
            // minute either side of now.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultadoDelServidor()
        {
            Assert.Equal(3, Conectar("pedro").GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            object dataOut;
            Conectar("pedro").BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "", "A", "pedro", out dataOut);
            // The server appends .exe to each program name and returns one path per input element.
            Assert.Equal(new object[] { "NM01.exe", "NM02.exe" }, dataOut);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            KNmPicex appServer = Conectar("pedro");
            object dataOut;
            string error;

            Assert.Equal(0, appServer.EjecutarSQL(new object[] { "select 1", 7 }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1", 7 }, dataOut);

            Assert.Equal(1, appServer.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacia", error);
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            KNmPicex appServer = Conectar("pedro");
            // These calls return nothing, so the test checks the lines the server prints instead;
            // the array prints as [EMP, 5] in the server's bracketed format.
            string impreso = Impreso(() =>
            {
                appServer.ActualizarSalidas("NM01");
                appServer.AsignaEmpresa(new object[] { "EMP", 5 });
            });
            Assert.Contains("ActualizarSalidas NM01", impreso);
            Assert.Contains("AsignaEmpresa [EMP, 5]", impreso);
        }

        [Fact]
        public void AS_Proveedores_GuardanYDevuelvenRegistros()
        {
            KNmPicex appServer = Conectar("pedro");
            int errores, recsOut;

            // The server returns null, which reaches the client as DBNull.Value; the three names
            // are stored under Empleados.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Empleados", new object[] { "ana", "luis", "eva" }, 0, out errores, ref owner));
            object parametros = new object[] { "p1", 2 };
            // Count 2 takes the first two of the three stored records, and recsOut reports 2.
            Assert.Equal(new object[] { "ana", "luis" }, appServer.AS_GetRecords("Empleados", 2, out recsOut, 0, "select", ref parametros, ref owner));
            Assert.Equal(2, recsOut);

            Assert.Contains("Empleados", (object[])appServer.AS_GetProviderNames());
            // AS_GetRecords stored its params under the provider name, so AS_GetParams returns {
            // p1, 2 }.
            Assert.Equal(new object[] { "p1", 2 }, appServer.AS_GetParams("Empleados", ref owner));
            // Row 2 selects the third record by zero-based index.
            Assert.Equal("eva", appServer.AS_RowRequest("Empleados", 2, 0, ref owner));
            Assert.Equal(new object[] { "x", 1 }, appServer.AS_DataRequest("Empleados", new object[] { "x", 1 }));

            object execParams = "p";
            // The printed line joins the provider, the command text and the params with spaces.
            Assert.Contains("AS_Execute Empleados delete p", Impreso(() => appServer.AS_Execute("Empleados", "delete", ref execParams, ref owner)));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmPicex appServer = Conectar("pedro");
            appServer.Dispose();
            // After Dispose a call fails with COMException rather than with a WCF exception.
            Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
        }

        [Fact]
        public void AS_GetRecords_ConvierteLosArgumentos()
        {
            KNmPicex appServer = Conectar("pedro");
            int errores, recsOut;
            // A Delta that is not an array is stored as a single record.
            appServer.AS_ApplyUpdates("Cargos", "jefe", 0, out errores, ref owner);

            object parametros = DBNull.Value;
            // Count -1 returns every record. A null CommandText arrives as an empty string, shown
            // by the two spaces. DBNull params arrive as a one-element array holding an empty
            // string, which the server prints as [].
            string impreso = Impreso(() => appServer.AS_GetRecords("Cargos", -1, out recsOut, 0, null, ref parametros, ref owner));
            Assert.Contains("AS_GetRecords Cargos -1 0  []", impreso);
            Assert.Equal(new object[] { "" }, appServer.AS_GetParams("Cargos", ref owner));

            parametros = 5;
            // A non-array params value 5 is sent as { 5 }, and the server stores it in that form.
            Assert.Equal(new object[] { "jefe" }, appServer.AS_GetRecords("Cargos", -1, out recsOut, 0, "", ref parametros, ref owner));
            // On return the client sets the ref params to an empty string, not to the array the
            // server kept.
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { 5 }, appServer.AS_GetParams("Cargos", ref owner));
        }

        [Fact]
        public void GenericYAS_DataRequest_EnvianDBNullComoVacio()
        {
            KNmPicex appServer = Conectar("pedro");
            object dataOut;
            // DBNull input goes out as { "" }, so Generic counts 1 element and echoes that array
            // back.
            Assert.Equal(1, appServer.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("Cargos", DBNull.Value));
        }

        [Fact]
        public void Errores_LleganComoCOMException()
        {
            // The server's FaultException text becomes the COMException message unchanged.
            COMException sinLogin = Assert.Throws<COMException>(() => Conectar(null).GenerarRMT(new object[0]));
            Assert.Equal("Debe ingresar (ProgramLogin) antes de llamar GenerarRMT", sinLogin.Message);

            COMException desconocido = Assert.Throws<COMException>(() => Conectar("pedro").AS_RowRequest("NoExiste", 0, 0, ref owner));
            Assert.Equal("Proveedor desconocido: NoExiste", desconocido.Message);

            // A client on which Set_Appserver was never called also throws COMException.
            Assert.Throws<COMException>(() => new KNmPicex().BuscarFechaServidor());
        }

        [Fact]
        public void Reconexion_AS_GetRecordsRepiteElLogin()
        {
            KNmPicex appServer = Conectar("pedro");
            int errores, recsOut;
            appServer.AS_ApplyUpdates("Turnos", "noche", 0, out errores, ref owner);
            // The restart drops the session that held the login, while the record stored under
            // Turnos stays in the server's static data.
            servidor.Reiniciar();

            object parametros = DBNull.Value;
            // The test expects AS_GetRecords to log in again as pedro and still return the stored
            // record.
            Assert.Equal(new object[] { "noche" }, appServer.AS_GetRecords("Turnos", -1, out recsOut, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void Reconexion_EjecutarSQLRepiteElLogin()
        {
            KNmPicex appServer = Conectar("pedro");
            // The private field com is read by reflection to keep hold of the channel the client
            // used before the restart.
            IClientChannel anterior = (IClientChannel)typeof(KNmPicex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(appServer);
            servidor.Reiniciar();

            object dataOut;
            string error;
            Assert.Equal(0, appServer.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 2" }, dataOut);
            // The channel that the reconnect replaced is closed.
            Assert.Equal(CommunicationState.Closed, anterior.State);
        }

        [Fact]
        public void Reconexion_GenericNoReintenta()
        {
            KNmPicex appServer = Conectar("pedro");
            servidor.Reiniciar();

            object dataOut;
            COMException ex = Assert.Throws<COMException>(() => appServer.Generic(new object[] { 1 }, out dataOut));
            // Generic gets no retry after the restart: the exception message must end with this
            // inactivity text.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Reconexion_ConLoginFallidoLanzaElTextoDelServidor()
        {
            // The login with an empty name failed, so the repeated login after the restart fails
            // as well, and the server's error text is what gets thrown.
            KNmPicex appServer = Conectar("");
            servidor.Reiniciar();

            object dataOut;
            string error;
            COMException ex = Assert.Throws<COMException>(() => appServer.EjecutarSQL(new object[] { "select 3" }, out dataOut, out error));
            Assert.Equal("Usuario no informado", ex.Message);
        }
    }
}
