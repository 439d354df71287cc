using System;
using KSoProgiBD;

namespace KSoProgiCliente
{
    // Hace la parte del cliente Kactus (el host COM): crea KSoProgi, ingresa y ejecuta la SQL dada.
    // Argumentos: host puerto usuario clave sql
    public class Program
    {
        public static void Main(string[] args)
        {
            // Disposing closes the WCF channel, or aborts it if it has faulted.
            using (KSoProgi kactus = new KSoProgi())
            {
                // Arguments are read by position (host, port, user, password, SQL); fewer than
                // five throws IndexOutOfRangeException.
                kactus.Set_Appserver(args[0], args[1]);
                object datosSalida;
                string error;
                if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error) == 1)
                {
                    Console.WriteLine(error);
                    return;
                }
                Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
                int resultado = kactus.EjecutarSQL(new object[] { args[4] }, out datosSalida, out error);
                // The cast assumes datosSalida is an array whose elements are object arrays. Rows
                // print before resultado is checked.
                foreach (object[] fila in (object[])datosSalida)
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
                if (resultado == 1)
                {
                    Console.WriteLine(error);
                }
            }
        }
    }
}
