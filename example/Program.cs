// Hace la parte del programa Delphi que carga KNmAsnivBD.KNmAsniv por COM:
// dotnet run --project example -- host puerto usuario [sql ...]
namespace KNmAsnivBD.Example
{
    using System;
    using System.Linq;

    /// <summary>
    /// Set_Appserver takes the host and port from the first two arguments, and args[2] is the user
    /// sent to ProgramLogin; with fewer than three arguments the indexing throws before any call.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmAsniv appServer = new KNmAsniv();
            appServer.Set_Appserver(args[0], args[1]);

            object dataOut;
            string txtError;
            if (appServer.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError) != 0)
            {
                Console.WriteLine("Login rechazado: " + txtError);
                return;
            }
            Console.WriteLine("Fecha del servidor: " + appServer.BuscarFechaServidor());

            // Every argument after the user runs as its own statement; a failing one prints its
            // error and the loop goes on with the next.
            foreach (string sql in args.Skip(3))
            {
                string stError;
                Console.WriteLine("> " + sql);
                if (appServer.EjecutarSQL(new object[] { sql }, out dataOut, out stError) != 0)
                {
                    Console.WriteLine(stError);
                    continue;
                }
                // On success dataOut must be an array of rows, each an object array, whose values
                // are joined with " | " for printing.
                foreach (object[] fila in (object[])dataOut)
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
            }
            appServer.Dispose();
        }
    }
}
