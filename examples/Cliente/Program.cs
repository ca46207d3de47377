// Hace la parte del cliente Delphi: crea KBpVaria, apunta al servidor, ingresa y hace dos llamadas.
// Uso: dotnet run --project examples/Cliente -- HOST PUERTO EMPRESA USUARIO PROGRAMA
using KBpVariaBD;
using System;
using System.Runtime.InteropServices;

namespace Cliente
{
    class Program
    {
        static void Main(string[] args)
        {
            KBpVaria servidor = new KBpVaria();
            try
            {
                // Needs five arguments; with fewer, args[n] throws IndexOutOfRangeException, which
                // the catch below does not take.
                servidor.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int ret = servidor.ProgramLogin(new object[] { args[2], args[3], args[4] }, out datos, out error);
                // datos is printed joined with commas when it comes back as an object array,
                // otherwise as it is.
                Console.WriteLine("ProgramLogin: " + ret + " [" + (datos is object[] ? string.Join(", ", (object[])datos) : datos) + "] " + error);
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
                servidor.Dispose();
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
        }
    }
}
