// Stand-in for the application server that KSoTipse talks to, which can't be had here: it hosts
// the library's contract ServiceReference.IKSoTipseWCF over NetTcp, keeps the providers in memory
// for its life, runs no SQL, and computes each answer from what it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KSoTipseBD.ServiceReference;

namespace KSoTipseBD.AppServer
{
    public class AppServerHost : ServiceHost
    {
        public readonly Dictionary<string, Provider> Providers = new Dictionary<string, Provider>();
        /// <summary>
        /// One line for each call served, as printed.
        /// </summary>
        public readonly List<string> Served = new List<string>();

        public AppServerHost(string host, string port) : base(typeof(AppServerService))
        {
            ServiceEndpoint lvEndpoint = AddServiceEndpoint(typeof(IKSoTipseWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/" + typeof(IKSoTipseWCF).Name);
            KnownTypesSerializerBehavior.Apply(lvEndpoint.Contract);
        }

        public void Print(string line)
        {
            lock (Served)
                Served.Add(line);
            Console.WriteLine(line);
        }

        public static void Main(string[] args)
        {
            AppServerHost lvHost = new AppServerHost(args[0], args[1]);
            lvHost.Open();
            Console.WriteLine("Servidor de aplicaciones en net.tcp://" + args[0] + ":" + args[1] + "/" + typeof(IKSoTipseWCF).Name);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Provider
    {
        public readonly List<object> Rows = new List<object>();
        public object Params;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKSoTipseWCF
    {
        private string user;

        private AppServerHost Host
        {
            get { return (AppServerHost)OperationContext.Current.Host; }
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a logged-in session.
        /// </summary>
        private void Serve(string line)
        {
            if (user == null)
                throw new FaultException("Falta el login: ingrese antes de llamar a " + line.Split(' ')[0]);
            Host.Print(user + ": " + line);
        }

        private Provider GetProvider(string name)
        {
            Provider lvProvider;
            if (!Host.Providers.TryGetValue(name, out lvProvider))
                Host.Providers[name] = lvProvider = new Provider();
            return lvProvider;
        }

        private static string Show(object value)
        {
            object[] lvItems = value as object[];
            return lvItems == null ? Convert.ToString(value) : "[" + string.Join(", ", lvItems.Select(Show)) + "]";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string lvUser = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            if (string.IsNullOrWhiteSpace(lvUser))
            {
                Host.Print("ProgramLogin rechazado: falta el usuario");
                pStError = "Falta el usuario";
                return 0;
            }
            user = lvUser;
            Host.Print("ProgramLogin " + user);
            pDataOUT = new object[] { user };
            pStError = "";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic " + Show(pDataIN));
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas programa " + pStCodProg + " salió, usuario " + user);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa empresa " + pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo " + Show(pArrPrograma));
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT " + Show(pDataIN));
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL " + Show(pDataIN));
            pDataOUT = pDataIN;
            if (pDataIN.Length == 0 || string.IsNullOrWhiteSpace(Convert.ToString(pDataIN[0])))
            {
                pStError = "La sentencia SQL está vacía";
                return 0;
            }
            pStError = "";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates " + ProviderName + " " + Show(Delta));
            lock (Host.Providers)
                GetProvider(ProviderName).Rows.AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords " + ProviderName + " " + Count + " " + Show(Params));
            lock (Host.Providers)
            {
                Provider lvProvider = GetProvider(ProviderName);
                lvProvider.Params = Params;
                object[] lvRows = (Count > 0 ? lvProvider.Rows.Take(Count) : lvProvider.Rows).ToArray();
                RecsOut = lvRows.Length;
                return lvRows;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest " + ProviderName + " " + Show(Data));
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            lock (Host.Providers)
                return string.Join(",", Host.Providers.Where(p => p.Value.Rows.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams " + ProviderName);
            lock (Host.Providers)
                return GetProvider(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest " + ProviderName + " " + Show(Row));
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute " + ProviderName + " " + CommandText + " " + Show(Params));
            lock (Host.Providers)
                GetProvider(ProviderName).Params = Params;
        }
    }
}
