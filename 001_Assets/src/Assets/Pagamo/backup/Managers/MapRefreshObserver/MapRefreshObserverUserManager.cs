/*
 * Copies the game-character fields of each map refresh into UserManager by combining the gc_data
 * object with the top-level left_gift_quota value.
 */
using System.Collections.Generic;


public class MapRefreshObserverUserManager : IGameEventObserver
{


  /// <summary>
  /// RenderMap ---> MapRefreshSubject ---[gom]--- MapRefreshObserverUserManager 
  /// --->(回到) UserManager
  /// </summary>
  private MapRefreshSubject _mapRefreshSubject;

  private readonly UserManager _userManager;

  public MapRefreshObserverUserManager(UserManager userManager)
  {
    _userManager = userManager;
  }

  public override void SetSubject(IGameEventSubject subject) {
   _mapRefreshSubject = subject as MapRefreshSubject;
  }
  
  public override void Update()
  {
    var jsonData = (Dictionary<string, object>) _mapRefreshSubject.GetResponse().GetJsonData()["gc_data"];

    // left_gift_quota sits beside gc_data in the response, not inside it, so it is passed to the
    // factory separately and set after decoding.
    _userManager.SetMapRefreshGcAndWork(
      MapRefreshFactory.Instance.DecodeGamecharacter(jsonData,
        _mapRefreshSubject.GetResponse().GetJsonData()["left_gift_quota"]));
  }

}
