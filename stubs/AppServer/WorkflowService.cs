// Stand-in for the application server's operations (see AppServer.cs): each answer is computed from
// what the call is given and kept in memory; it runs no SQL and has no database behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using KWfRcansBD.ServiceReference;

namespace AppServer
{
    /// <summary>The operations of one session; the providers are the server's, shared by all sessions.</summary>
    public class WorkflowService : IWorkflowServiceContract
    {
        internal class Provider
        {
            public readonly List<object> Records = new List<object>();
            public object Params;
        }

        readonly AppServer server;
        internal string User;
        object company;

        public WorkflowService(AppServer server)
        {
            this.server = server;
        }

        Provider Find(string name)
        {
            return server.Providers.TryGetValue(name, out var provider) ? provider : server.Providers[name] = new Provider();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no válido: el primer dato de ingreso debe ser el usuario";
                return 1;
            }
            User = user;
            pDataOUT = new object[] { user, ++server.Logins };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Find(ProviderName).Records.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetProviderNames()
        {
            return server.Providers.Keys.OrderBy(name => name, StringComparer.Ordinal).ToArray<object>();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            if (!server.Providers.TryGetValue(ProviderName, out var provider))
                throw new KeyNotFoundException("No existe el proveedor " + ProviderName);
            var records = Count >= 0 ? provider.Records.Take(Count).ToArray() : provider.Records.ToArray();
            RecsOut = records.Length;
            return records;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Find(ProviderName).Params = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return server.Providers.TryGetValue(ProviderName, out var provider) && provider.Params != null ? provider.Params : new object[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)(pStParams + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
