// Stand-in for the application server, not the real one: it answers the IAppServerService
// contract from tables kept in memory (provider name -> rows, each row an object[] whose first
// value is its key), shared by all sessions and empty at start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using KactusDiscovery;
using KNmRniveBD.ServiceReference;

namespace AppServer
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
  public class AppServerService : IAppServerService
  {
    /// <summary>One line per call received: operation, session user, main argument.</summary>
    public static readonly List<string> Lineas = new List<string>();
    private static readonly Dictionary<string, List<object[]>> tablas = new Dictionary<string, List<object[]>>();
    private static string usuarioValido;
    private static string claveValida;
    private string usuario;
    private string empresa;

    public static ServiceHost Iniciar(int port, string service, string user, string password)
    {
      usuarioValido = user;
      claveValida = password;
      var host = new ServiceHost(typeof(AppServerService));
      var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/" + service);
      KnownTypesSerializerBehavior.Apply(endpoint);
      host.Open();
      return host;
    }

    public static void Main(string[] args)
    {
      Iniciar(int.Parse(args[0]), args[1], args[2], args[3]);
      Console.WriteLine("AppServer escuchando en net.tcp://127.0.0.1:" + args[0] + "/" + args[1]);
      Thread.Sleep(Timeout.Infinite);
    }

    private void Registrar(string operacion, object argumento)
    {
      var linea = operacion + " " + usuario + (empresa == null ? "" : "@" + empresa) + " " + Texto(argumento);
      Console.WriteLine(linea);
      lock (Lineas)
        Lineas.Add(linea);
    }

    private void Llamada(string operacion, object argumento)
    {
      Registrar(operacion, argumento);
      if (usuario == null)
        throw new FaultException("La sesión no ha ingresado: " + operacion + " requiere ProgramLogin");
    }

    private static string Texto(object valor)
    {
      var arreglo = valor as object[];
      return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(",", arreglo.Select(Texto)) + "}";
    }

    private static bool EsClave(object fila, object clave)
    {
      var valores = fila as object[];
      return valores != null && valores.Length > 0 && Convert.ToString(valores[0]) == Convert.ToString(clave);
    }

    private static object[] Filas(string ProviderName, Func<object[], bool> filtro)
    {
      lock (tablas)
      {
        List<object[]> filas;
        return tablas.TryGetValue(ProviderName, out filas) ? filas.Where(filtro).ToArray<object>() : new object[0];
      }
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Registrar("ProgramLogin", pDataIN.FirstOrDefault());
      if (pDataIN.Length >= 2 && Convert.ToString(pDataIN[0]) == usuarioValido && Convert.ToString(pDataIN[1]) == claveValida)
      {
        usuario = usuarioValido;
        pDataOUT = new object[] { usuario };
        pStError = "";
        return 0;
      }
      pDataOUT = new object[0];
      pStError = "Usuario o contraseña incorrectos";
      return 1;
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      Llamada("AS_ApplyUpdates", ProviderName);
      ErrorCount = 0;
      lock (tablas)
      {
        if (!tablas.ContainsKey(ProviderName))
          tablas[ProviderName] = new List<object[]>();
        foreach (var fila in (object[])Delta)
        {
          if (fila is object[])
            tablas[ProviderName].Add((object[])fila);
          else
            ErrorCount++;
        }
      }
      return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
      Llamada("AS_GetRecords", ProviderName);
      var clave = Params.FirstOrDefault();
      var filtrar = clave != null && !(clave is object[]) && Convert.ToString(clave) != "";
      var filas = Filas(ProviderName, fila => !filtrar || EsClave(fila, clave));
      if (Count >= 0)
        filas = filas.Take(Count).ToArray();
      RecsOut = filas.Length;
      return filas;
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
      Llamada("AS_DataRequest", ProviderName);
      return Filas(ProviderName, fila => Data.Any(clave => EsClave(fila, clave)));
    }

    public object AS_GetProviderNames()
    {
      Llamada("AS_GetProviderNames", null);
      lock (tablas)
        return string.Join(",", tablas.Keys);
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      Llamada("AS_GetParams", ProviderName);
      return Filas(ProviderName, fila => true).Length;
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      Llamada("AS_RowRequest", ProviderName);
      return Filas(ProviderName, fila => EsClave(fila, Row)).FirstOrDefault();
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      Llamada("AS_Execute", CommandText);
      if (CommandText != "DELETE")
        throw new FaultException("Comando no soportado: " + CommandText);
      var clave = Params;
      lock (tablas)
      {
        if (tablas.ContainsKey(ProviderName))
          tablas[ProviderName].RemoveAll(fila => EsClave(fila, clave));
      }
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
      Llamada("Generic", pDataIN);
      pDataOUT = pDataIN.Reverse().ToArray();
      return pDataOUT.Length;
    }

    public DateTime BuscarFechaServidor()
    {
      Llamada("BuscarFechaServidor", null);
      return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      Llamada("ActualizarSalidas", pStCodProg);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
      Llamada("BuscarPathProgramaArreglo", pArrPrograma);
      pDataOUT = pArrPrograma.Select(programa => (object)(pStParams + "\\" + programa + ".exe")).ToArray();
    }

    public int GenerarRMT(object[] pDataIN)
    {
      Llamada("GenerarRMT", pDataIN);
      return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
      Llamada("AsignaEmpresa", pDataIN);
      empresa = Convert.ToString(pDataIN[0]);
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Llamada("EjecutarSQL", pDataIN.FirstOrDefault());
      var sentencia = Regex.Match(Convert.ToString(pDataIN.FirstOrDefault()), @"^SELECT \* FROM (\w+)$", RegexOptions.IgnoreCase);
      if (!sentencia.Success)
      {
        pDataOUT = new object[0];
        pStError = "Sentencia no soportada: " + pDataIN.FirstOrDefault();
        return 1;
      }
      pDataOUT = Filas(sentencia.Groups[1].Value, fila => true);
      pStError = "";
      return 0;
    }
  }
}
