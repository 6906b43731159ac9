/*
 * Passes the map_setting object of each map refresh, decoded into MapSettingAttr, to the
 * MapManager given at construction.
 */
using System.Collections.Generic;
using Valderix.Models;

public class MapRefreshObserverMapManager : IGameEventObserver
{
  private MapRefreshSubject _mapRefreshSubject;
  private readonly MapManager _mapManager;

  public MapRefreshObserverMapManager(MapManager mapManager)
  {
    _mapManager = mapManager;
  }

  public override void SetSubject(IGameEventSubject Subject) {
    _mapRefreshSubject = Subject as MapRefreshSubject;

  }

  public override void Update()
  {
    // The cast requires map_setting to be a JSON object, and the subject given to SetSubject must
    // be a MapRefreshSubject.
    var jsonData = (Dictionary<string,object>) _mapRefreshSubject.GetResponse().GetJsonData()["map_setting"];

    _mapManager.SetMapSettingAttrAndWork(MapRefreshFactory.Instance.DecodeMapSetting(jsonData));

  }

}
