using System;
using System.IO;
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
        public const int Puerto = 18733;
        public ServiceHost Host = AppServer.Program.Abrir(Puerto, "AppServer");

        public void Reiniciar()
        {
            Host.Close();
            Host = AppServer.Program.Abrir(Puerto, "AppServer");
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KNmPicexTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;

        public KNmPicexTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        private static KNmPicex Conectar(string usuario)
        {
            KNmPicex appServer = new KNmPicex();
            appServer.Set_Appserver("127.0.0.1:" + ServidorFixture.Puerto, "AppServer");
            object dataOut;
            string txtError;
            appServer.ProgramLogin(new object[] { usuario }, out dataOut, out txtError);
            return appServer;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElTextoDelServidor()
        {
            KNmPicex appServer = new KNmPicex();
            appServer.Set_Appserver("127.0.0.1:" + ServidorFixture.Puerto, "AppServer");
            object dataOut;
            string txtError;

            Assert.Equal(1, appServer.ProgramLogin(new object[] { "" }, out dataOut, out txtError));
            Assert.Equal("Usuario no informado", txtError);

            Assert.Equal(0, appServer.ProgramLogin(new object[] { "pedro" }, out dataOut, out txtError));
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
    }
}
