// Example client: what a MIDAS client does with KNmSurel. Arguments: host:port, service name,
// user, password.
namespace Example
{
    using System;
    using KNmSurelBD;

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KNmSurel servidor = new KNmSurel())
            {
                servidor.Set_Appserver(args[0], args[1]);
                object datosLogin;
                string error;
                // The code and error text are printed whatever the outcome, so a failed login does
                // not stop the calls that follow.
                int codigo = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datosLogin, out error);
                Console.WriteLine("ProgramLogin: " + codigo + " " + error);

                int errores, registros;
                // Both are passed by ref below, so they must hold a value before the calls, which
                // may replace it.
                object ownerData = "";
                object parametros = "";
                servidor.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis", "Marta" }, 0, out errores, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
                // A Count of -1 asks for all records, as in MIDAS.
                object filas = servidor.AS_GetRecords("Empleados", -1, out registros, 0, "", ref parametros, ref ownerData);
                // The cast expects the records as an object array; a value of any other type
                // throws InvalidCastException here.
                Console.WriteLine("AS_GetRecords: " + registros + " registros: " + string.Join(", ", (object[])filas));
                Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            }
        }
    }
}
