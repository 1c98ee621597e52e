// Stand-in for the Kactus application server, which can't be had here: it serves IKNmBasrbWCF over
// NetTcpBinding so that KNmBasrb, the example and the tests have something to talk to. Its answers come
// from what each call sends and from one in-memory SQLite database; a provider is a table, and a data
// packet is a byte[] of UTF-8 text, one record a line, fields split by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmBasrbBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmBasrbWCF
{
    // IncludeExceptionDetailInFaults: sin él, Mono no envía el mensaje de una FaultException sino un error interno genérico.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmBasrbWCF : IKNmBasrbWCF
    {
        static readonly SqliteConnection Base = CrearBase();

        string usuario;
        string empresa = "";

        static SqliteConnection CrearBase()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            new SqliteCommand("CREATE TABLE PROGRAMAS (CODIGO, RUTA); CREATE TABLE SALIDAS (PROGRAMA, USUARIO, EMPRESA); CREATE TABLE RMT (DATO)", conexion).ExecuteNonQuery();
            return conexion;
        }

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmBasrbWCF));
            host.AddServiceEndpoint(typeof(IKNmBasrbWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmBasrbWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Iniciar(puerto);
            Console.WriteLine("KNmBasrbWCF escucha en net.tcp://localhost:" + puerto + "/KNmBasrbWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        #region Base de datos

        // Ejecuta sql con @p0, @p1... = valores; devuelve una cadena separada por tabs por fila, o null si no es una consulta.
        static List<string> Leer(string sql, out int afectados, params object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, Base);
            for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("@p" + i, valores[i]);
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                List<string> filas = lector.FieldCount == 0 ? null : new List<string>();
                while (filas != null && lector.Read())
                {
                    filas.Add(string.Join("\t", Enumerable.Range(0, lector.FieldCount).Select(i => Convert.ToString(lector.GetValue(i)))));
                }
                afectados = lector.RecordsAffected;
                return filas;
            }
        }

        static List<string> Leer(string sql, params object[] valores)
        {
            int afectados;
            return Leer(sql, out afectados, valores);
        }

        static string[] Campos(string tabla)
        {
            using (SqliteDataReader lector = new SqliteCommand("SELECT * FROM " + tabla + " LIMIT 0", Base).ExecuteReader())
            {
                return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
            }
        }

        static byte[] Paquete(IEnumerable<string> lineas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", lineas));
        }

        static string[][] Registros(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToArray();
        }

        // Toda llamada salvo ProgramLogin pide sesión; las sesiones se turnan en la base y un error de SQLite llega como FaultException.
        T Sesion<T>(Func<T> llamada)
        {
            if (usuario == null) { throw new FaultException("No hay sesión: llame primero a ProgramLogin"); }
            lock (Base)
            {
                try
                {
                    return llamada();
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        #endregion

        #region Metodos incorporados para el DataModule

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> errores = Sesion(() =>
            {
                Campos(ProviderName); // una tabla desconocida es una FaultException, no un error por registro
                List<string> fallidos = new List<string>();
                foreach (string[] registro in Registros(Delta))
                {
                    try
                    {
                        Leer("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", registro.Select((c, i) => "@p" + i)) + ")", registro);
                    }
                    catch (SqliteException ex)
                    {
                        fallidos.Add(ex.Message);
                    }
                }
                return fallidos;
            });
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : Paquete(errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<string> filas = Sesion(() => Leer(CommandText != "" ? CommandText : "SELECT * FROM " + ProviderName));
            if (Count >= 0) { filas = filas.Take(Count).ToList(); }
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Sesion(() => Paquete(Data.Select(Convert.ToString)));
        }

        public object AS_GetProviderNames()
        {
            return Sesion(() => Paquete(Leer("SELECT name FROM sqlite_master WHERE type = 'table'")));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Sesion(() => Paquete(Campos(ProviderName)));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Sesion(() => Paquete(Leer("SELECT * FROM " + ProviderName + " WHERE " + Campos(ProviderName)[0] + " = @p0", Registros(Row)[0][0])));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion(() => Leer(CommandText));
        }

        #endregion

        #region Metodos Kactus

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuarioIN };
            pStError = "";
            if (usuarioIN == "") { pStError = "Usuario vacío: no se puede iniciar sesión"; return 1; }
            usuario = usuarioIN;
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Sesion(() => pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return Sesion(() => DateTime.Now);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion(() => Leer("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2)", pStCodProg, usuario, empresa));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Sesion(() => pArrPrograma.Select(p => (object)(Leer("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", p).FirstOrDefault() ?? "")).ToArray());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Sesion(() => pDataIN.Sum(d => { int afectados; Leer("INSERT INTO RMT VALUES (@p0)", out afectados, d); return afectados; }));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Sesion(() => Convert.ToString(pDataIN[0]));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] salida = null;
            string error = "";
            int resultado = Sesion(() =>
            {
                try
                {
                    int afectados;
                    List<string> filas = Leer(Convert.ToString(pDataIN[0]), out afectados);
                    salida = filas != null ? filas.ToArray<object>() : new object[] { afectados };
                    return 0;
                }
                catch (SqliteException ex)
                {
                    error = ex.Message;
                    return 1;
                }
            });
            pDataOUT = salida;
            pStError = error;
            return resultado;
        }

        #endregion
    }
}
