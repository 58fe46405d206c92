// Stand-in for ActiveSync's connection notices (IDccMan.Advise with an IDccManSink). ActiveSync can't be
// had here: the "device" is this machine and is always docked, so the sink reports it active as soon as
// it is enabled. Never throws, as it runs inside the driver's constructor.
namespace BraroLin.Sertify1CWin.Driver1C
{
  internal class RapiConnectDetect : IDccManSink
  {
    readonly ActiveSyncDetectCallbackDelegate _callback;
    bool _enabled;

    public RapiConnectDetect(ActiveSyncDetectCallbackDelegate callback)
    {
      _callback = callback;
    }

    /// <summary>There is no DccMan to advise here.</summary>
    public void Init()
    {
    }

    public void Enable(bool enable)
    {
      _enabled = enable;
      if (enable)
        OnLogActive();
    }

    void Notify(INVOKE_CONNECT reason)
    {
      if (_enabled && _callback != null)
        _callback(reason);
    }

    public int OnLogIpAddr(int dwIpAddr) { return 0; }
    public int OnLogTerminated() { return 0; }
    public int OnLogActive() { Notify(INVOKE_CONNECT.CONNECTED); return 0; }
    public int OnLogInactive() { return 0; }
    public int OnLogAnswered() { return 0; }
    public int OnLogListen() { return 0; }
    public int OnLogDisconnection() { Notify(INVOKE_CONNECT.STOP); return 0; }
    public int OnLogError() { return 0; }
  }
}
