// Stand-in for the app server, which can't be had: a plain console host of the service contract
// IAppServerService over net.tcp, so the library's code can run. Every answer is worked out from
// what the call brings; the MIDAS providers live in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPicexBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            string name = args.Length > 1 ? args[1] : "AppServer";
            ServiceHost host = Abrir(port, name);
            Console.WriteLine("Servidor escuchando en " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Abre el servicio en net.tcp://127.0.0.1:{port}/{name}.
        /// </summary>
        public static ServiceHost Abrir(int port, string name)
        {
            Uri address = new Uri("net.tcp://127.0.0.1:" + port + "/" + name);
            ServiceHost host = new ServiceHost(typeof(AppServerService), address);
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "").Contract);
            host.Open();
            return host;
        }
    }

    // Sin IncludeExceptionDetailInFaults, Mono cambia el texto de cada FaultException por uno generico.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        // Proveedores MIDAS: registros y parametros por nombre. Son estaticos para sobrevivir a
        // una reconexion.
        private static readonly Dictionary<string, List<object>> registros = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object[]> parametros = new Dictionary<string, object[]>();

        private string usuario;

        /// <summary>
        /// Imprime la operacion con sus argumentos y exige que la sesion haya ingresado.
        /// </summary>
        private void Registrar(string operacion, params object[] args)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", args.Select(Texto)));
            if (usuario == null)
                throw new FaultException("Debe ingresar (ProgramLogin) antes de llamar " + operacion);
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
                return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            return valor == null ? "null" : Convert.ToString(valor);
        }

        private static List<object> Proveedor(string ProviderName)
        {
            List<object> lista;
            if (!registros.TryGetValue(ProviderName, out lista))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return lista;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Texto(pDataIN));
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no informado";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName))
                    registros[ProviderName] = new List<object>();
                object[] items = Delta as object[];
                registros[ProviderName].AddRange(items ?? new[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (registros)
            {
                List<object> lista = Proveedor(ProviderName);
                object[] datos = (Count < 0 ? lista : lista.Take(Count)).ToArray();
                RecsOut = datos.Length;
                parametros[ProviderName] = Params;
                return datos;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (registros)
                return registros.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            lock (registros)
            {
                object[] valores;
                return parametros.TryGetValue(ProviderName, out valores) ? valores : new object[0];
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            lock (registros)
                return Proveedor(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params);
        }
    }
}
