// Plain stand-in for the application server, which can't be had here. It hosts the IKNmTipexWCF
// contract on loopback and computes each answer from the call's input; it runs no SQL and keeps
// the providers' rows in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmTipexBD.ServiceReference;

namespace KNmTipexServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmTipex : IKNmTipexWCF
    {
        /// <summary>
        /// Filas de cada proveedor, compartidas por todas las sesiones mientras viva el proceso.
        /// </summary>
        private static readonly Dictionary<string, List<object>> filas = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        private bool logueado;
        /// <summary>
        /// Espera antes de atender cada llamada salvo ProgramLogin, para simular un servidor lento.
        /// </summary>
        public static TimeSpan Demora = TimeSpan.Zero;

        private void Registrar(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", valores.Select(Texto)));
            Thread.Sleep(Demora);
            if (!logueado)
            {
                throw new FaultException("Debe iniciar sesión (ProgramLogin) antes de llamar a " + operacion);
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        private static List<object> Filas(string proveedor)
        {
            List<object> lista;
            if (!filas.TryGetValue(proveedor, out lista))
            {
                throw new FaultException("Proveedor desconocido: " + proveedor);
            }
            return lista;
        }

        private static string Elemento(object[] datos, int indice)
        {
            return datos != null && datos.Length > indice ? Convert.ToString(datos[indice]) : "";
        }

        private static object PrimerValor(object fila)
        {
            object[] arreglo = fila as object[];
            return arreglo == null || arreglo.Length == 0 ? fila : arreglo[0];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = Elemento(pDataIN, 0);
            string clave = Elemento(pDataIN, 1);
            Console.WriteLine("ProgramLogin " + usuario);
            if (usuario == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o contraseña incorrectos";
                return 1;
            }
            logueado = true;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta);
            lock (filas)
            {
                if (!filas.ContainsKey(ProviderName))
                {
                    filas[ProviderName] = new List<object>();
                }
                filas[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, CommandText, Params);
            lock (filas)
            {
                List<object> lista = Filas(ProviderName);
                object[] resultado = (Count == -1 ? lista : lista.Take(Count)).ToArray();
                RecsOut = resultado.Length;
                return resultado;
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
            lock (filas)
            {
                return string.Join(",", filas.Where(p => p.Value.Count > 0).Select(p => p.Key));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            lock (filas)
            {
                object valor;
                return parametros.TryGetValue(ProviderName, out valor) ? valor : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row);
            lock (filas)
            {
                return Filas(ProviderName).FirstOrDefault(f => Equals(PrimerValor(f), PrimerValor(Row)));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params);
            lock (filas)
            {
                parametros[ProviderName] = Params;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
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
            pDataOUT = pArrPrograma.Select(p => (object)(p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            string sentencia = Elemento(pDataIN, 0);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Abre el servicio en net.tcp://localhost:puerto/KNmTipexWCF y lo devuelve abierto.
        /// </summary>
        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKNmTipex));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmTipexWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmTipexWCF");
            KnownTypesBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Iniciar(puerto);
            Console.WriteLine("Servidor KNmTipex escuchando en net.tcp://localhost:" + puerto + "/KNmTipexWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
