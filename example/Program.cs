// Does a COM client's part with the real KNmRnive class: log in, store two rows, read them back.
using System;
using KNmRniveBD;

namespace Example
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      // The using block disposes the client on both exits, including the early return after a
      // refused login.
      using (var servidor = new KNmRnive())
      {
        // args[0] is host:port and args[1] the service name, while args[2] and args[3] are the
        // user and password sent to ProgramLogin.
        servidor.Set_Appserver(args[0], args[1]);
        object datos;
        string error;
        var login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        // Any non-zero login result ends the program with exit code 1.
        if (login != 0)
          return 1;
        int errores, registros;
        object owner = null, parametros = DBNull.Value;
        var delta = new object[] { new object[] { "1", "Ana" }, new object[] { "2", "Luis" } };
        servidor.AS_ApplyUpdates("EMPLEADOS", delta, 0, out errores, ref owner);
        // Count -1 and a DBNull.Value parameter ask for every row, so both stored rows come back.
        var filas = (object[])servidor.AS_GetRecords("EMPLEADOS", -1, out registros, 0, null, ref parametros, ref owner);
        foreach (object[] fila in filas)
          Console.WriteLine(string.Join(" ", fila));
        Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
      }
      return 0;
    }
  }
}
