/*
 * Drives KNmBasrb against a server hosted in this process, checking packets, out values and how
 * faults and lost connections reach the caller. xUnit builds a new instance per test, so each test
 * opens its own host on Puerto and Dispose aborts it. The server's SQLite database is static and
 * outlives hosts, so each test uses its own table names.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmBasrbBD;
using Xunit;

namespace KNmBasrbBD.Tests
{
    // Llama solo a KNmBasrb, como el cliente Delphi, contra el servidor sustituto abierto en este proceso.
    public class KNmBasrbTests : IDisposable
    {
        const int Puerto = 8531;
        ServiceHost host = KNmBasrbWCF.KNmBasrbWCF.Iniciar(Puerto);
        object ownerData = null;
        object pDataOUT;
        string pStError;

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// Leaves pDataOUT holding the login echo, which the first test reads.
        /// </summary>
        KNmBasrb Conectar(string usuario)
        {
            KNmBasrb server = new KNmBasrb();
            server.Set_Appserver("localhost", Puerto.ToString());
            Assert.Equal(0, server.ProgramLogin(new object[] { usuario, "" }, out pDataOUT, out pStError));
            return server;
        }

        static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        /// <summary>
        /// For a query, pDataOUT gets one tab-joined string per row; for other statements it holds
        /// the affected count, e.g. { 1 } after one INSERT.
        /// </summary>
        void Sql(KNmBasrb server, string sql)
        {
            Assert.Equal(0, server.EjecutarSQL(new object[] { sql }, out pDataOUT, out pStError));
        }

        [Fact]
        public void ProgramLogin_UsuarioEntraYUsuarioVacioDevuelveError()
        {
            KNmBasrb server = Conectar("ana");
            Assert.Equal(new object[] { "ana" }, (object[])pDataOUT);

            Assert.Equal(1, server.ProgramLogin(new object[] { "", "" }, out pDataOUT, out pStError));
            Assert.Contains("vacío", pStError);

            // With the host aborted and not restarted, ProgramLogin is expected to return 1 rather
            // than throw.
            host.Abort();
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out pDataOUT, out pStError));
        }

        [Fact]
        public void AS_GetRecords_ConCountYConCommandText()
        {
            KNmBasrb server = Conectar("ana");
            Sql(server, "CREATE TABLE T_LEER (CODIGO, NOMBRE); INSERT INTO T_LEER VALUES ('1', 'Ana'), ('2', 'Luis'), ('3', 'Eva')");
            object parametros = DBNull.Value;
            int recsOut;

            // Count 2 keeps the first two of three rows. A null CommandText is expected to read
            // the whole table, as an empty one does, and the DBNull Params to come back as an
            // empty string.
            Assert.Equal("1\tAna\n2\tLuis", Texto(server.AS_GetRecords("T_LEER", 2, out recsOut, 0, null, ref parametros, ref ownerData)));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);

            Assert.Equal("Eva", Texto(server.AS_GetRecords("T_LEER", -1, out recsOut, 0, "SELECT NOMBRE FROM T_LEER WHERE CODIGO = '3'", ref parametros, ref ownerData)));
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void AS_ApplyUpdates_DBNullSinErroresYPaqueteConErrores()
        {
            KNmBasrb server = Conectar("ana");
            Sql(server, "CREATE TABLE T_APLICAR (CODIGO, NOMBRE)");
            int errorCount;

            // The server sends null when no record failed, and the caller is expected to get
            // DBNull.Value instead.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("T_APLICAR", Encoding.UTF8.GetBytes("1\tAna\n2\tLuis"), -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            // The record "4" has one field for two columns, so only it fails. Rows go in one by
            // one, so "3" stays, as the SELECT below checks.
            object errores = server.AS_ApplyUpdates("T_APLICAR", Encoding.UTF8.GetBytes("3\tEva\n4"), -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("values", Texto(errores));
            Sql(server, "SELECT CODIGO FROM T_APLICAR");
            Assert.Equal(new object[] { "1", "2", "3" }, (object[])pDataOUT);
        }

        [Fact]
        public void LlamadasDelProveedor()
        {
            KNmBasrb server = Conectar("ana");
            Sql(server, "CREATE TABLE T_PROV (CODIGO, NOMBRE); INSERT INTO T_PROV VALUES ('1', 'Ana'), ('2', 'Luis')");
            object parametros = null;

            Assert.Contains("T_PROV", Texto(server.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("CODIGO\nNOMBRE", Texto(server.AS_GetParams("T_PROV", ref ownerData)));
            // The row packet's first field is matched against the table's first column, CODIGO, so
            // "2" selects Luis.
            Assert.Equal("2\tLuis", Texto(server.AS_RowRequest("T_PROV", Encoding.UTF8.GetBytes("2"), 0, ref ownerData)));

            server.AS_Execute("T_PROV", "DELETE FROM T_PROV WHERE CODIGO = '1'", ref parametros, ref ownerData);
            Sql(server, "SELECT NOMBRE FROM T_PROV");
            Assert.Equal(new object[] { "Luis" }, (object[])pDataOUT);

            // DBNull.Value is expected to reach the server as an empty array, giving an empty
            // packet; elements come back as strings, one per line.
            Assert.Equal("", Texto(server.AS_DataRequest("T_PROV", DBNull.Value)));
            Assert.Equal("a\n7", Texto(server.AS_DataRequest("T_PROV", new object[] { "a", 7 })));
        }

        [Fact]
        public void MetodosKactus()
        {
            KNmBasrb server = Conectar("beto");

            Assert.Equal(2, server.Generic(new object[] { "a", 7 }, out pDataOUT));
            Assert.Equal(new object[] { "a", 7 }, (object[])pDataOUT);
            // DBNull.Value is expected to arrive as one empty string, so the length is 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out pDataOUT));
            Assert.Equal(new object[] { "" }, (object[])pDataOUT);

            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            server.AsignaEmpresa(new object[] { "EMP1" });
            // The company set above belongs to this session, so the SALIDAS row joins program,
            // login user and company.
            server.ActualizarSalidas("NM001");
            Sql(server, "SELECT * FROM SALIDAS WHERE PROGRAMA = 'NM001'");
            Assert.Equal(new object[] { "NM001\tbeto\tEMP1" }, (object[])pDataOUT);

            Sql(server, "INSERT INTO PROGRAMAS VALUES ('NMX', '/kactus/nmx')");
            Assert.Equal(new object[] { 1 }, (object[])pDataOUT);
            server.BuscarPathProgramaArreglo(new object[] { "NMX", "OTRO" }, "", "", "beto", out pDataOUT);
            Assert.Equal(new object[] { "/kactus/nmx", "" }, (object[])pDataOUT);

            Assert.Equal(2, server.GenerarRMT(new object[] { "r1", "r2" }));

            // SQLite errors in EjecutarSQL come back as result 1 and a message, not as an
            // exception.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC mal" }, out pDataOUT, out pStError));
            Assert.Contains("syntax error", pStError);
        }

        [Fact]
        public void FaultDelServidorLlegaComoCOMException()
        {
            KNmBasrb server = Conectar("ana");
            int errorCount;
            // The unknown table makes the server raise a fault, which is expected to surface as a
            // COMException keeping its message.
            COMException ex = Assert.Throws<COMException>(() => server.AS_ApplyUpdates("NO_EXISTE", Encoding.UTF8.GetBytes("1"), -1, out errorCount, ref ownerData));
            Assert.Contains("no such table", ex.Message);

            // A client that never logged in has no user on its session, so every call except
            // ProgramLogin faults.
            KNmBasrb sinLogin = new KNmBasrb();
            sinLogin.Set_Appserver("localhost", Puerto.ToString());
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => sinLogin.BuscarFechaServidor()).Message);
        }

        void Reiniciar()
        {
            host.Abort();
            host = KNmBasrbWCF.KNmBasrbWCF.Iniciar(Puerto);
        }

        [Fact]
        public void TrasReiniciarElServidorAbreOtroCanalYEntraDeNuevo()
        {
            KNmBasrb server = Conectar("ana");
            object parametros = DBNull.Value;
            int recsOut;

            // Each restart drops the old session; the client is expected to open a new channel and
            // log in again, first on an AS_ call, then on a Kactus method.
            Reiniciar();
            Assert.Equal("ok", Texto(server.AS_GetRecords("", -1, out recsOut, 0, "SELECT 'ok'", ref parametros, ref ownerData)));

            Reiniciar();
            Sql(server, "SELECT 'ok'");
            Assert.Equal(new object[] { "ok" }, (object[])pDataOUT);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KNmBasrb server = Conectar("ana");
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
