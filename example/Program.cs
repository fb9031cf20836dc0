// Example: the Delphi client's part. Example.exe <host:port> <service> <user>
using System;
using KNmPicexBD;

/// <summary>
/// Usage: Example.exe host:port service user. Logs in, then calls BuscarFechaServidor and Generic
/// only if the login returned 0.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        KNmPicex appServer = new KNmPicex();
        appServer.Set_Appserver(args[0], args[1]);

        object dataOut;
        string txtError;
        int login = appServer.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError);
        Console.WriteLine("ProgramLogin: " + login + " " + Texto(dataOut) + " " + txtError);

        // A nonzero login result skips the other calls and leaves txtError holding the server's
        // text.
        if (login == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + appServer.BuscarFechaServidor());

            int count = appServer.Generic(new object[] { "uno", 2 }, out dataOut);
            Console.WriteLine("Generic: " + count + " " + Texto(dataOut));
        }

        appServer.Dispose();
    }

    private static string Texto(object valor)
    {
        // Array results are joined with commas, so Generic's echo of { "uno", 2 } prints as uno,2;
        // any other value goes through Convert.ToString.
        object[] arreglo = valor as object[];
        return arreglo == null ? Convert.ToString(valor) : string.Join(",", arreglo);
    }
}
