/*
 * xUnit builds a new instance for each test, so each one starts AppServerService on its own port,
 * points a fresh KNmRnive at it, and checks both what the client returns and the lines the server
 * records. The server's tables and Lineas are static and outlive each host, so each test uses its
 * own provider name and reads only the Lineas entries added after inicio. Reiniciar closes and
 * reopens the host on the same port to cut the client's session, which lets the reconnect tests
 * check that rows survive and that ProgramLogin is repeated.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmRniveBD;
using Xunit;

namespace KNmRniveBD.Tests
{
  /// <summary>
  /// Each test drives KNmRnive as a COM client does, against the stand-in application server
  /// hosted here on a free port of 127.0.0.1.
  /// </summary>
  public class KNmRniveTests : IDisposable
  {
    /// <summary>
    /// Set once in the constructor and reused by Reiniciar, so a restarted host listens where the
    /// client already points.
    /// </summary>
    private readonly int puerto;
    private ServiceHost servidor;
    private readonly KNmRnive cliente = new KNmRnive();
    /// <summary>
    /// Lineas is static and keeps lines from earlier tests, so this count marks where this test's
    /// lines begin.
    /// </summary>
    private readonly int inicio = AppServerService.Lineas.Count;
    /// <summary>
    /// Passed by ref to the AS_* calls and never inspected.
    /// </summary>
    private object owner;

    public KNmRniveTests()
    {
      // Port 0 makes the OS pick a free port, and the listener is stopped before the host binds
      // it.
      var libre = new TcpListener(IPAddress.Loopback, 0);
      libre.Start();
      puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
      libre.Stop();
      servidor = AppServerService.Iniciar(puerto, "AppServer", "admin", "clave");
    }

    public void Dispose()
    {
      // A test may already have disposed the client, so this second Dispose must not throw.
      cliente.Dispose();
      servidor.Abort();
    }

    /// <summary>
    /// Returns the login's pDataOUT, which the server fills with the user name.
    /// </summary>
    private object Conectar(string clave = "clave")
    {
      object datos;
      string error;
      cliente.Set_Appserver("127.0.0.1:" + puerto, "AppServer");
      // Asserting here makes any test that connects stop at once if login fails.
      Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", clave }, out datos, out error));
      return datos;
    }

    /// <summary>
    /// The client's session is lost, and the next call must log in again with the new password,
    /// while rows stay in the static tables.
    /// </summary>
    private void Reiniciar(string clave)
    {
      servidor.Close();
      servidor = AppServerService.Iniciar(puerto, "AppServer", "admin", clave);
    }

    private void Guardar(string proveedor, params object[][] filas)
    {
      int errores;
      // ToArray<object> gives a plain object[] whose elements are rows, the shape the server casts
      // Delta to.
      cliente.AS_ApplyUpdates(proveedor, filas.ToArray<object>(), 0, out errores, ref owner);
    }

    private object[] Leer(string proveedor, object parametros)
    {
      int registros;
      return (object[])cliente.AS_GetRecords(proveedor, -1, out registros, 0, null, ref parametros, ref owner);
    }

    private string[] Lineas(string operacion)
    {
      lock (AppServerService.Lineas)
        return AppServerService.Lineas.Skip(inicio).Where(linea => linea.StartsWith(operacion + " ")).ToArray();
    }

    [Fact]
    public void ProgramLogin_DevuelveLosDatosDelServidor()
    {
      Assert.Equal(new object[] { "admin" }, Conectar());
    }

    [Fact]
    public void ProgramLogin_ClaveErrada_DevuelveUnoConElTextoDelServidor()
    {
      object datos;
      string error;
      cliente.Set_Appserver("127.0.0.1:" + puerto, "AppServer");
      Assert.Equal(1, cliente.ProgramLogin(new object[] { "admin", "otra" }, out datos, out error));
      Assert.Equal("Usuario o contraseña incorrectos", error);
    }

    [Fact]
    public void AS_ApplyUpdates_GuardaFilasYCuentaErrores()
    {
      Conectar();
      int errores;
      // The server counts "mala" as one error because it is not an object[], and the test expects
      // the server's null result to reach the caller as DBNull.Value.
      var resultado = cliente.AS_ApplyUpdates("GUARDAR", new object[] { new object[] { "1", "Ana" }, "mala", new object[] { "2", "Luis" } }, 0, out errores, ref owner);
      Assert.Equal(DBNull.Value, resultado);
      Assert.Equal(1, errores);
      Assert.Equal(new object[] { new object[] { "1", "Ana" }, new object[] { "2", "Luis" } }, Leer("GUARDAR", DBNull.Value));
    }

    [Fact]
    public void AS_GetRecords_EnvuelveElParametroEscalarYLoLimpia()
    {
      Conectar();
      Guardar("LEER", new object[] { "1", "Ana" }, new object[] { "2", "Luis" }, new object[] { "2", "Eva" });
      int registros;
      // 2 reaches the server as the first element of Params and selects key "2" (Luis, Eva). Count
      // 1 keeps only Luis, and the ref parameter is expected back as "".
      object parametros = 2;
      var filas = cliente.AS_GetRecords("LEER", 1, out registros, 0, null, ref parametros, ref owner);
      Assert.Equal(new object[] { new object[] { "2", "Luis" } }, filas);
      Assert.Equal(1, registros);
      Assert.Equal("", parametros);
    }

    [Fact]
    public void AS_GetProviderNames_Y_AS_GetParams()
    {
      Conectar();
      Guardar("NOMBRES", new object[] { "1" }, new object[] { "2" });
      // Other tests' tables share the comma-joined list, hence Contains.
      Assert.Contains("NOMBRES", ((string)cliente.AS_GetProviderNames()).Split(','));
      // The server answers AS_GetParams with the table's row count.
      Assert.Equal(2, cliente.AS_GetParams("NOMBRES", ref owner));
    }

    [Fact]
    public void AS_RowRequest_Y_AS_DataRequest()
    {
      Conectar();
      Guardar("PEDIR", new object[] { "1", "Ana" }, new object[] { "2", "Luis" }, new object[] { "", "Nadie" });
      Assert.Equal(new object[] { "2", "Luis" }, cliente.AS_RowRequest("PEDIR", "2", 0, ref owner));
      Assert.Equal(new object[] { new object[] { "1", "Ana" } }, cliente.AS_DataRequest("PEDIR", new object[] { "1", "9" }));
      // Keys are compared through Convert.ToString, and the DBNull.Value sent here converts to "",
      // so only the "Nadie" row matches.
      Assert.Equal(new object[] { new object[] { "", "Nadie" } }, cliente.AS_DataRequest("PEDIR", DBNull.Value));
    }

    [Fact]
    public void AS_Execute_BorraLaFila()
    {
      Conectar();
      Guardar("BORRAR", new object[] { "1", "Ana" }, new object[] { "2", "Luis" });
      object parametros = "1";
      // The server removes every row whose key equals "1".
      cliente.AS_Execute("BORRAR", "DELETE", ref parametros, ref owner);
      Assert.Equal(new object[] { new object[] { "2", "Luis" } }, Leer("BORRAR", DBNull.Value));
    }

    [Fact]
    public void AS_Execute_FallaDelServidor_EsCOMExceptionSinReconectar()
    {
      Conectar();
      object parametros = "1";
      // The server raises a FaultException for any command other than DELETE. The test expects a
      // COMException carrying that text, with no new login, so a fault doesn't trigger a
      // reconnect.
      var ex = Assert.Throws<COMException>(() => cliente.AS_Execute("BORRAR", "TRUNCATE", ref parametros, ref owner));
      Assert.Contains("Comando no soportado: TRUNCATE", ex.Message);
      Assert.Single(Lineas("ProgramLogin"));
    }

    [Fact]
    public void Generic_GenerarRMT_Y_BuscarPathProgramaArreglo()
    {
      Conectar();
      object salida;
      // The server returns the input reversed and its length. GenerarRMT returns the length, and
      // the path is pStParams + "\" + name + ".exe".
      Assert.Equal(3, cliente.Generic(new object[] { 1, "b", 3 }, out salida));
      Assert.Equal(new object[] { 3, "b", 1 }, salida);
      Assert.Equal(2, cliente.GenerarRMT(new object[] { "x", "y" }));
      cliente.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, @"C:\programas", "U", "7", out salida);
      Assert.Equal(new object[] { @"C:\programas\NOM.exe", @"C:\programas\CON.exe" }, salida);
    }

    [Fact]
    public void ActualizarSalidas_Y_AsignaEmpresa_LleganAlServidor()
    {
      Conectar();
      cliente.ActualizarSalidas("P01");
      cliente.AsignaEmpresa(new object[] { "E1" });
      // ActualizarSalidas runs before AsignaEmpresa, so its line has no "@E1". The array argument
      // is printed as {E1}.
      Assert.Equal(new[] { "ActualizarSalidas admin P01" }, Lineas("ActualizarSalidas"));
      Assert.Equal(new[] { "AsignaEmpresa admin {E1}" }, Lineas("AsignaEmpresa"));
    }

    [Fact]
    public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
    {
      Conectar();
      // The one-minute margin absorbs the time between the server reading its clock and the
      // assertion.
      Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void EjecutarSQL_SelectDevuelveFilas_OtraSentenciaDevuelveError()
    {
      Conectar();
      Guardar("CONSULTA", new object[] { "1", "Ana" });
      object salida;
      string error;
      Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM CONSULTA" }, out salida, out error));
      Assert.Equal(new object[] { new object[] { "1", "Ana" } }, salida);
      // Only text matching SELECT * FROM followed by one word is accepted, so any other statement
      // returns 1 with the statement in the error.
      Assert.Equal(1, cliente.EjecutarSQL(new object[] { "DROP TABLE CONSULTA" }, out salida, out error));
      Assert.Contains("DROP TABLE CONSULTA", error);
    }

    [Fact]
    public void Dispose_CierraElCanal()
    {
      Conectar();
      cliente.Dispose();
      // After Dispose, any call is expected to fail as a COMException.
      Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
    }

    [Fact]
    public void LlamadaAntesDeSet_Appserver_EsCOMException()
    {
      object datos;
      string error;
      Assert.Throws<COMException>(() => cliente.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
      Assert.Throws<COMException>(() => Leer("LEER", DBNull.Value));
    }

    [Fact]
    public void ConexionPerdida_ReconectaYRepiteElLogin()
    {
      Conectar();
      Guardar("RECONECTAR", new object[] { "1", "Ana" });
      // The first restart forces Leer to reconnect, and the second forces the same for
      // EjecutarSQL. That gives three logins: Conectar's and one per restart.
      Reiniciar("clave");
      Assert.Equal(new object[] { new object[] { "1", "Ana" } }, Leer("RECONECTAR", DBNull.Value));
      Reiniciar("clave");
      object salida;
      string error;
      Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM RECONECTAR" }, out salida, out error));
      Assert.Equal(3, Lineas("ProgramLogin").Length);
    }

    [Fact]
    public void ConexionPerdida_LoginRechazado_EsCOMExceptionConElTextoDelServidor()
    {
      Conectar();
      Guardar("RECHAZO", new object[] { "1" });
      // The new password rejects the automatic login, and its server text must become the
      // COMException message.
      Reiniciar("otra");
      var ex = Assert.Throws<COMException>(() => Leer("RECHAZO", DBNull.Value));
      Assert.Equal("Usuario o contraseña incorrectos", ex.Message);
    }

    [Fact]
    public void ServidorDetenido_GenericEsCOMException_YDisposeNoFalla()
    {
      Conectar();
      Guardar("DETENIDO", new object[] { "1" });
      // With the host closed, Generic must fail as a COMException, and Dispose, here and in the
      // class's Dispose, must still not throw.
      servidor.Close();
      object salida;
      Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out salida));
      cliente.Dispose();
    }
  }
}
