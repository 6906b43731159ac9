/*
 * Forwards the hexagon_change list of each map refresh to the HexagonManager given at
 * construction, after MapRefreshFactory decodes it into hexagon entries.
 */
using System.Collections.Generic;


public class MapRefreshObserverHexagonManager : IGameEventObserver
{


  /// <summary>
  /// RenderMap ---> MapRefreshSubject ---[gom]--- MapRefreshObserverHexagonManager 
  /// --->(回到) HexagonManager
  /// </summary>
  private MapRefreshSubject _mapRefreshSubject;

  private readonly HexagonManager _hexagonManager;

  public MapRefreshObserverHexagonManager(HexagonManager hexagonManager)
  {
    _hexagonManager = hexagonManager;
  }

  public override void SetSubject(IGameEventSubject subject) {
   _mapRefreshSubject = subject as MapRefreshSubject;
  }
  
  public override void Update()
  {
    // Reads the key without a presence check and requires its value to be a list. SetSubject must
    // have received a MapRefreshSubject.
    List<object> hexagons = (List<object>)_mapRefreshSubject.GetResponse().GetJsonData()["hexagon_change"];
    _hexagonManager.SetHexagonDataAttrAndWork(MapRefreshFactory.Instance.DecodeHexagonData(hexagons));
  }

}
