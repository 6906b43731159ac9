/// <summary>
/// 地圖刷新事件的Subject
/// </summary>
public class MapRefreshSubject : IGameEventSubject
{
    private ServerResponse response;
    public override void SetParam(object param)
    {
      base.SetParam(param);
      // The response is stored before Notify, so each observer's Update reads this call's
      // response. A parameter that is not a ServerResponse leaves it null.
      response = param as ServerResponse;
      Notify();
    }

    public ServerResponse GetResponse()
    {
      return response;
    }


}
