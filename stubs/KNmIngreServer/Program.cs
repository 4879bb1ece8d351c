// Stand-in for the application server that implements IKNmIngreWCF; it is not that server.
// It keeps provider packets in memory, runs no SQL, and answers each call from its own arguments
// or from what an earlier call stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmIngreBD.ServiceReference;

namespace KNmIngreServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmIngreService : IKNmIngreWCF
    {
        // Provider name -> the Delta packets applied to it, shared by all sessions.
        static readonly Dictionary<string, List<byte[]>> Store = new Dictionary<string, List<byte[]>>();
        // How long AS_ApplyUpdates and EjecutarSQL wait after their work before they reply; the
        // tests raise it to make a client time out.
        public static TimeSpan ReplyDelay = TimeSpan.Zero;
        string user;
        string company;

        void RequireLogin()
        {
            if (user == null)
            {
                throw new FaultException("Debe ingresar con ProgramLogin antes de esta llamada");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            lock (Store)
            {
                if (!Store.ContainsKey(ProviderName))
                {
                    Store[ProviderName] = new List<byte[]>();
                }
                Store[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            Thread.Sleep(ReplyDelay);
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            lock (Store)
            {
                if (!Store.ContainsKey(ProviderName))
                {
                    throw new FaultException("No hay datos del proveedor " + ProviderName);
                }
                List<byte[]> packets = Count == -1 ? Store[ProviderName] : Store[ProviderName].Take(Count).ToList();
                RecsOut = packets.Count;
                return packets.SelectMany(p => p).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            lock (Store)
            {
                return string.Join(",", Store.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = new object[] { pArrPrograma.Length, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            string statement = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(statement))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { statement, company };
            pStError = "";
            Thread.Sleep(ReplyDelay);
            return 0;
        }

        public int DiviPol(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            RequireLogin();
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }

    public static class Program
    {
        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(KNmIngreService));
            host.AddServiceEndpoint(typeof(IKNmIngreWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string address = "net.tcp://127.0.0.1:" + (args.Length > 0 ? args[0] : "8731") + "/" + (args.Length > 1 ? args[1] : "KNmIngreWCF");
            Open(address);
            Console.WriteLine("Listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
