// Stand-in for the Kactus application server: hosts IAppServerService over net.tcp on loopback, with its data in an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNmIcimpBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IAppServerService
    {
        static readonly SqliteConnection Base = new SqliteConnection("Data Source=:memory:");
        static string g_usuario;
        static string g_clave;
        string usuario;
        string empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto, string usuario, string clave)
        {
            g_usuario = usuario;
            g_clave = clave;
            ServiceHost host = new ServiceHost(typeof(AppServerStandIn));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/AppServer");
            host.Open();
            return host;
        }

        void Registrar(string operacion, object argumento)
        {
            object[] arreglo = argumento as object[];
            Console.WriteLine(operacion + " [" + usuario + "/" + empresa + "] " + (arreglo != null ? string.Join(", ", arreglo) : argumento));
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        static List<object[]> Consultar(string sql, params object[] valores)
        {
            lock (Base)
            {
                if (Base.State != ConnectionState.Open)
                    Base.Open();
                using (SqliteCommand cmd = new SqliteCommand(sql, Base))
                {
                    for (int i = 0; i < valores.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                    List<object[]> filas = new List<object[]>();
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            filas.Add(fila);
                        }
                    }
                    return filas;
                }
            }
        }

        static string Paquete(IEnumerable<object[]> filas)
        {
            return string.Join("\n", filas.Select(f => string.Join("\t", f)));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName);
            List<string> errores = new List<string>();
            foreach (string registro in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] campos = registro.Split('\t');
                try
                {
                    Consultar("insert into " + ProviderName + " values (" + string.Join(", ", campos.Select((c, i) => "@p" + i)) + ")", campos);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", CommandText == "" ? ProviderName : CommandText);
            List<object[]> filas = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText);
            if (Count != -1)
                filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", Data);
            return string.Join("\t", Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames", null);
            return Paquete(Consultar("select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            return string.Join("\t", Consultar("select name from pragma_table_info(@p0)", ProviderName).Select(f => f[0]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", Row);
            return Paquete(Consultar("select * from " + ProviderName).Where(f => Convert.ToString(f[0]) == Convert.ToString(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", CommandText);
            Consultar(CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN[0]);
            pDataOUT = null;
            pStError = "Usuario o clave no válidos";
            if ((string)pDataIN[0] != g_usuario || (string)pDataIN[1] != g_clave)
                return 1;
            usuario = g_usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma.Select(p => (object)string.Join("\t", p, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN[0]);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN[0]);
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Consultar((string)pDataIN[0]).SelectMany(f => f).ToArray();
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
