/*
 * Exposes a remote application service to COM clients: each public method passes its arguments to
 * a WCF channel and returns the result, turning errors into COMException. Set_Appserver must run
 * first, because it builds the channel from two endpoint values and saves them; ProgramLogin saves
 * its input so the session can be replayed. On a CommunicationException, and for some methods also
 * on a TimeoutException, InicializaServer rebuilds the channel, logs in again with the saved
 * input, and the original call is retried once. Other methods report these errors as the exception
 * type name followed by the fixed Message text. Dispose closes the channel, or aborts it if it is
 * faulted.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmRniveBD
{
  /// <summary>
  /// The fixed Guid and ProgId identify the class in the COM registry, and AutoDual builds a dual
  /// interface from every public member, including the IAppServer methods.
  /// </summary>
  [Guid("BD6A1DE8-8389-46F0-B4F4-7CD64BFFA1E2")]
  [ProgId("KNmRniveBD.KNmRnive")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ComVisible(true)]
  public class KNmRnive : IKNmRnive, IAppServer, IDisposable
  {
    /// <summary>
    /// Stays null until Set_Appserver runs, so a call before that throws NullReferenceException,
    /// which the generic catch turns into a COMException.
    /// </summary>
    private ServiceReference.IAppServerService com;
    /// <summary>
    /// Holds the last login input so InicializaServer can repeat ProgramLogin after a reconnect.
    /// </summary>
    private object g_data_in;
    /// <summary>
    /// g_data_out and g_Txterror only take the outputs of that repeated login.
    /// </summary>
    private object g_data_out;
    private string g_Txterror;
    /// <summary>
    /// g_valueA and g_valueB are the endpoint values saved by Set_Appserver for rebuilding the
    /// channel.
    /// </summary>
    private string g_valueA;
    private string g_valueB;
    const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      object result;
      try
      {
        // A null service result is returned as DBNull.Value, so the COM caller gets a DBNull
        // variant instead of an empty reference.
        result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
          return DBNull.Value;
        else
          return result;
      }
      catch (FaultException ex)
      {
        // FaultException derives from CommunicationException, so this clause must come first;
        // otherwise a fault from the server would cause a reconnect and a second call.
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        // The retry runs inside the catch block, so an exception thrown here is not handled by the
        // later clauses and reaches the caller unconverted.
        result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
          return DBNull.Value;
        else
          return result;
      }
      catch (TimeoutException)
      {
        InicializaServer();
        result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
          return DBNull.Value;
        else
          return result;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
      // A null CommandText is sent as an empty string.
      if (CommandText == null)
        CommandText = "";
      if (Params is DBNull)
        Params = "";
      // The service expects an array: an array is passed as it is, and any other value is wrapped,
      // e.g. 5 becomes {5} and DBNull becomes {""}.
      object[] p2 = Params as object[] ?? new object[] { Params };
      object result;
      try
      {
        result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p2, ref OwnerData);
        // The caller's Params is reset to "" and does not receive the array the service may have
        // changed in p2; OwnerData does flow back.
        Params = "";
        return result;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        InicializaServer();
        result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p2, ref OwnerData);
        Params = "";
        return result;
      }
      catch (TimeoutException)
      {
        InicializaServer();
        result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p2, ref OwnerData);
        Params = "";
        return result;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_DataRequest(string ProviderName, object Data)
    {
      // This cast happens before the try, so non-array Data throws InvalidCastException straight
      // to the caller. DBNull becomes {""}.
      var parms = Data is DBNull ? new object[] { "" } : (object[])Data;

      try
      {
        return com.AS_DataRequest(ProviderName, parms);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_DataRequest(ProviderName, parms);
      }
      catch (TimeoutException ex)
      {
        // Unlike CommunicationException, a timeout is not retried here.
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }



    public object AS_GetProviderNames()
    {
      try
      {
        return com.AS_GetProviderNames();
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_GetProviderNames();
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      try
      {
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      try
      {
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException)
      {
        InicializaServer();
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      try
      {
        com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        // AS_Execute never reconnects; both channel errors are reported without a retry.
        throw new COMException(ex.Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }
    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      try
      {
        // Saved before the call so that a later reconnect replays this same login, even if this
        // attempt fails.
        g_data_in = p_data_in;
        object[] pDataOUT;
        var result = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
        p_data_out = pDataOUT;
        return result;
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        // Channel errors are not thrown here; the caller gets 0, a boxed 0 as output and the error
        // text. InicializaServer counts only a return of 1 as a failed login, so a channel error
        // during the replayed login lets the retry go ahead.
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch (TimeoutException ex)
      {
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.Message);
      }
    }
    public int Generic(object pDataIN, out object pDataOUT)
    {

      // As in AS_DataRequest, DBNull is sent as {""} and any other non-array value fails the cast
      // before the try.
      var data = pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;
      try
      {
        object[] pDataOUT1;
        var result = com.Generic(data, out pDataOUT1);
        pDataOUT = pDataOUT1;
        return result;
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        // Generic never reconnects; channel errors and timeouts give the same message.
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public DateTime BuscarFechaServidor()
    {
      try
      {
        return com.BuscarFechaServidor();
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        // This method and the ones below put two spaces between the type name and the message
        // text.
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      try
      {
        com.ActualizarSalidas(pStCodProg);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {
      try
      {
        object[] pDataOUT1;
        // The cast to object[] is inside the try, so a non-array argument becomes a COMException
        // carrying the InvalidCastException type name.
        com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
        pDataOUT = pDataOUT1;
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public int GenerarRMT(object pDataIN)
    {
      try
      {
        return com.GenerarRMT((object[])pDataIN);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }

    }

    public void AsignaEmpresa(object pDataIN)
    {

      try
      {
        com.AsignaEmpresa((object[])pDataIN);
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }

    }

    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
      try
      {
        object[] pDataOUT1;
        var response = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
        pDataOUT = pDataOUT1;
        return response;
      }
      catch (FaultException ex) { throw new COMException(ex.Message); }
      catch (CommunicationException)
      {
        // Like AS_ApplyUpdates, EjecutarSQL reconnects and retries once on both channel errors and
        // timeouts.
        InicializaServer();
        object[] pDataOUT1;
        var response = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
        pDataOUT = pDataOUT1;
        return response;
      }
      catch (TimeoutException)
      {
        InicializaServer();
        object[] pDataOUT1;
        var response = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
        pDataOUT = pDataOUT1;
        return response;

      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    /// <summary>
    /// Order matters: the channel is rebuilt from the saved endpoint values first, and then the
    /// login is repeated on the new channel with g_data_in. A return of 1 from that login is raised
    /// as a COMException with the server's error text, which stops the caller's retry.
    /// </summary>
    private void InicializaServer()
    {
      Set_Appserver(g_valueA, g_valueB);
      if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
        throw new COMException(g_Txterror);
    }

    public void Set_Appserver(string valueA, string valueB)
    {
      // Saved on every call, including the one from InicializaServer, which passes the values
      // already stored.
      g_valueA = valueA;
      g_valueB = valueB;
      // Aborts the previous channel before replacing it, as a reconnect finds it broken; the
      // endpoint arguments are saved first so InicializaServer can rebuild the same connection.
      if (com != null)
        ((IClientChannel)com).Abort();
      com = new ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;
    }

    public void Dispose()
    {
      if (com != null)
      {
        var channel = (IClientChannel)com;
        // A faulted channel is aborted instead of closed, because Close on a faulted WCF channel
        // throws.
        if (channel.State == CommunicationState.Faulted)
        {
          channel.Abort();
          return;
        }
        channel.Close();
      }
    }

  }
  /// <summary>
  /// COM-visible contract for the setup, login and other business calls that are not part of
  /// IAppServer. KNmRnive implements each of them by forwarding to the service channel.
  /// </summary>
  [Guid("8461A3BB-1B7C-49AB-B0FD-5C40B0A28D9E")]
  [ComVisible(true)]
  public interface IKNmRnive
  {
    void Set_Appserver(string valueA, string valueB);
    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    int Generic(object pDataIN, out object pDataOUT);
    DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
    void AsignaEmpresa(object pDataIN);
    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
  }
}
