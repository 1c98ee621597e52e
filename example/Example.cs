// Hace la parte del cliente Delphi: mono Example.exe HOST PORT USER
using System;
using System.Text;
using KNmBasrbBD;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Logs in as args[2], prints the server date, creates EMPLEADOS, sends two records and
        /// reads them back; returns 1 only if login reports failure.
        /// </summary>
        static int Main(string[] args)
        {
            KNmBasrb server = new KNmBasrb();
            server.Set_Appserver(args[0], args[1]);
            object pDataOUT;
            string pStError;
            int resultado = server.ProgramLogin(new object[] { args[2], "" }, out pDataOUT, out pStError);
            Console.WriteLine("ProgramLogin: " + resultado + " " + string.Join(", ", (object[])pDataOUT));
            if (resultado == 1)
            {
                Console.WriteLine(pStError);
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EMPLEADOS (CODIGO, NOMBRE)" }, out pDataOUT, out pStError);
            object ownerData = null;
            int errorCount;
            // The delta is UTF-8 text, one record a line with tab-split fields: here two records
            // matching the table's two columns.
            server.AS_ApplyUpdates("EMPLEADOS", Encoding.UTF8.GetBytes("1\tAna\n2\tLuis"), -1, out errorCount, ref ownerData);

            object parametros = DBNull.Value;
            int recsOut;
            // Count -1 asks for every record, and with an empty CommandText the stub server reads
            // the whole table named by the provider.
            object datos = server.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " registros");
            Console.WriteLine(Encoding.UTF8.GetString((byte[])datos));
            server.Dispose();
            return 0;
        }
    }
}
