// Stand-in for the remote app server: one instance a session, answering each operation from what
// it was sent (no database). Object-typed values carry strings or byte arrays, never object[],
// which Mono's WCF can't serialize there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KactusComBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        private string user;
        private string company;
        // Each provider that the session has named, with the Params last sent to it.
        private readonly Dictionary<string, string> providers = new Dictionary<string, string>();

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "No user was given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            providers[ProviderName] = string.Join(",", Params);
            string packet = ProviderName + "|" + CommandText + "|" + providers[ProviderName];
            Params = new object[] { packet };
            return Encoding.UTF8.GetBytes(packet);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            byte[] delta = Delta as byte[];
            if (delta == null || delta.Length == 0)
                throw new FaultException("The delta for " + ProviderName + " is empty");
            ErrorCount = 0;
            OwnerData = delta.Length;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ProviderName + "[" + Data.Length + "]:" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            string values;
            return providers.TryGetValue(ProviderName, out values) ? values : "";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return ProviderName + ":" + RequestType + ":" + Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("No command was given for " + ProviderName);
            Params = ProviderName + " executed " + CommandText + " with " + Params;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas: outputs of " + pStCodProg + " updated for " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(statement))
                throw new FaultException("The SQL statement is empty");
            pDataOUT = new object[] { user, company, statement };
            pStError = "";
            return 0;
        }
    }
}
