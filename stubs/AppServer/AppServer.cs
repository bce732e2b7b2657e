// Stand-in for the remote application server that KNmCapHE talks to. The real server is another
// program, not in this repository; this one answers each call of the contract from what it is
// sent and what it holds in memory, so that the bridge can be run and tested here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmCapHEBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IBridgeWcfService
    {
        /// <summary>
        /// The exported providers, each with the records and the params it was last sent.
        /// </summary>
        private static Dictionary<string, object[]> records;
        private static Dictionary<string, object[]> parameters;

        private string codProg;
        private object empresa;

        /// <summary>
        /// Hosts the service at net.tcp://localhost:port/, exporting the providers named.
        /// </summary>
        public static ServiceHost Host(int port, string[] providers)
        {
            records = providers.ToDictionary(p => p, p => new object[0]);
            parameters = providers.ToDictionary(p => p, p => (object[])null);
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IBridgeWcfService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            ServiceWrapper<IBridgeWcfService>.AddKnownTypes(endpoint.Contract);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Host(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Escuchando en net.tcp://localhost:" + args[0] + "/ con los proveedores: " + string.Join(", ", args.Skip(1)));
            while (Console.In.ReadLine() != null)
            {
            }
            host.Close();
        }

        private static void Log(string operation, params object[] arguments)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", arguments.Select(Show)) + ")");
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        private static void Provider(string ProviderName)
        {
            if (ProviderName == null || !records.ContainsKey(ProviderName))
            {
                throw new FaultException("El proveedor " + ProviderName + " no existe");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            Provider(ProviderName);
            records[ProviderName] = Delta as object[] ?? new object[] { Delta };
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            Provider(ProviderName);
            parameters[ProviderName] = Params;
            object[] kept = Count >= 0 ? records[ProviderName].Take(Count).ToArray() : records[ProviderName];
            RecsOut = kept.Length;
            return kept;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            Provider(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(";", records.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            Provider(ProviderName);
            return parameters[ProviderName];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            Provider(ProviderName);
            parameters[ProviderName] = new object[] { CommandText, Params };
            OwnerData = new object[] { CommandText, OwnerData };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            Log("ProgramLogin", user);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(user))
            {
                pStError = "Debe indicar el usuario";
                return 1;
            }
            pDataOUT = new object[] { "Sesion de " + user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            codProg = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStParams + "/" + p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            Log("EjecutarSQL", sql);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { empresa, sql };
            return 0;
        }
    }
}
