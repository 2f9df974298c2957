/*
 * Logs in to the application server named by the four command-line arguments (host, port, user,
 * key), sets a company, then creates and fills a table through SQL. It reads the table back
 * through the IAppServer side of the same KBiIncin object. It exits with 1 if login fails and 0
 * otherwise.
 */
using System;
using KBiIncinBD;
using Midas;

class Program
{
    static int Main(string[] args)
    {
        using (KBiIncin kbiincin = new KBiIncin())
        {
            // Both variables name the one KBiIncin object, which the using block disposes at the
            // end.
            IKBiIncin incin = kbiincin;
            IAppServer appServer = kbiincin;
            // The tests show that KBiIncin sends DBNull.Value as an array holding one empty
            // string.
            object datos, ownerData = null, parametros = DBNull.Value;
            string error;
            int registros;

            incin.Set_Appserver(args[0], args[1]);
            int estado = incin.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + estado + " " + Texto(datos) + " " + error);
            if (estado != 0)
                return 1;
            incin.AsignaEmpresa(new object[] { "EMPRESA01" });
            // AsignaEmpresa_llega_al_sql_de_la_sesion checks that @EMPRESA takes the company set
            // just above.
            estado = incin.EjecutarSQL(new object[] { "CREATE TABLE EMPLEADOS (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT, EMPRESA TEXT);" +
                "INSERT INTO EMPLEADOS VALUES (1, 'Ana', @EMPRESA), (2, 'Luis', @EMPRESA)" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + estado + " " + error);
            Console.WriteLine("AS_GetProviderNames: " + Texto(appServer.AS_GetProviderNames()));
            // Against KBiIncinServer, an empty CommandText reads the whole EMPLEADOS table and -1
            // sets no row limit.
            object filas = appServer.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + registros + " " + Texto(filas));
            Console.WriteLine("BuscarFechaServidor: " + incin.BuscarFechaServidor());
        }
        return 0;
    }

    static string Texto(object valor)
    {
        // Recursive: {1, {"a", null}} prints as "{1, {a, }}", because "" + null is "".
        if (valor is object[] arreglo)
            return "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}";
        return "" + valor;
    }
}
