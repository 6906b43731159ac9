/*
 * Hands the static_messages list of each map refresh, decoded into display strings, to the
 * StaticMessageManager given at construction.
 */
using System.Collections.Generic;


public class MapRefreshObserverStaticMessage : IGameEventObserver
{

  private MapRefreshSubject _mapRefreshSubject;

  private readonly StaticMessageManager _staticMessageManager;

  public MapRefreshObserverStaticMessage(StaticMessageManager staticMessageManager)
  {
    _staticMessageManager = staticMessageManager;
  }

  public override void SetSubject(IGameEventSubject subject) {
   _mapRefreshSubject = subject as MapRefreshSubject;
  }
  
  public override void Update()
  {
    var jsonData = (List<object>) _mapRefreshSubject.GetResponse().GetJsonData()["static_messages"];
    // The decoder drops messages that render empty, so the manager can receive fewer strings than
    // there are entries.
    _staticMessageManager.SetStaticMessages(MapRefreshFactory.Instance.DecodeStaticMessages(jsonData));
  }

}
