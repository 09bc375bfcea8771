/*
 * A command-line client that makes each KNmIcimp call in turn on one instance and prints every
 * result. Arguments 0 and 1 go to Set_Appserver to choose the server. Arguments 2 and 3 are the
 * user and password for ProgramLogin. If login fails, the error is printed and the process returns
 * 1 before any other call runs. The instance is disposed at the end.
 */
using System;
using KNmIcimpBD;

namespace Cliente
{
    class Program
    {
        /// <summary>
        /// Turns a result into text. An object[] prints as its elements in braces, so { "admin" }
        /// prints as {admin}. Anything else goes through Convert.ToString, which gives an empty
        /// string for null and for DBNull.Value.
        /// </summary>
        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", arreglo) + "}" : Convert.ToString(valor);
        }

        static int Main(string[] args)
        {
            KNmIcimp servidor = new KNmIcimp();
            servidor.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Texto(salida));

            servidor.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("AsignaEmpresa: 01");
            // "if not exists" lets the example run again against a server that already has the
            // table. The salida and error from this call are overwritten by the count query before
            // they are printed.
            servidor.EjecutarSQL(new object[] { "create table if not exists Empleados (codigo text, nombre text)" }, out salida, out error);
            servidor.EjecutarSQL(new object[] { "select count(*) from Empleados" }, out salida, out error);
            Console.WriteLine("EjecutarSQL: " + Texto(salida) + " " + error);

            // errores first receives ErrorCount from AS_ApplyUpdates, then RecsOut from
            // AS_GetRecords, so the second print labels it registros.
            int errores;
            object owner = null;
            object parametros = DBNull.Value;
            // The delta holds one record per line with tab-separated fields, so this string
            // carries two rows: (1, Ana) and (2, Luis).
            Console.WriteLine("AS_ApplyUpdates: " + Texto(servidor.AS_ApplyUpdates("Empleados", "1\tAna\n2\tLuis", -1, out errores, ref owner)) + " errores " + errores);
            // Count -1 with an empty CommandText reads the whole provider. The newlines between
            // rows become " | " so the output stays on one line.
            Console.WriteLine("AS_GetRecords: " + Texto(servidor.AS_GetRecords("Empleados", -1, out errores, 0, "", ref parametros, ref owner)).Replace("\n", " | ") + " registros " + errores);
            servidor.AS_Execute("Empleados", "update Empleados set nombre = 'Ana María' where codigo = '1'", ref parametros, ref owner);
            // Row "1" is read back after the update to show whether AS_Execute changed the name.
            Console.WriteLine("AS_Execute, AS_RowRequest: " + Texto(servidor.AS_RowRequest("Empleados", "1", 0, ref owner)));
            Console.WriteLine("AS_GetProviderNames: " + Texto(servidor.AS_GetProviderNames()).Replace("\n", " | "));
            Console.WriteLine("AS_GetParams: " + Texto(servidor.AS_GetParams("Empleados", ref owner)));
            Console.WriteLine("AS_DataRequest: " + Texto(servidor.AS_DataRequest("Empleados", new object[] { "a", 1 })));

            Console.WriteLine("Generic: " + servidor.Generic(new object[] { "x", 2 }, out salida) + " " + Texto(salida));
            Console.WriteLine("GenerarRMT: " + servidor.GenerarRMT(new object[] { "a", "b", "c" }));
            servidor.BuscarPathProgramaArreglo(new object[] { "KNM001", "KNM002" }, "p", "A", "u1", out salida);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(salida));
            servidor.ActualizarSalidas("KNM001");
            Console.WriteLine("ActualizarSalidas: KNM001");
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            // After Dispose the instance is not used again; the tests expect any later call to
            // throw COMException.
            servidor.Dispose();
            return 0;
        }
    }
}
