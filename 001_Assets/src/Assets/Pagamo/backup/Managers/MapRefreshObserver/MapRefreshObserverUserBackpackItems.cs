/*
 * Turns the backpackitems list of each map refresh into a BackpackItemAttr and passes it to
 * UserManager, which applies it to the current game character.
 */
using System.Collections.Generic;
using Models;

public class MapRefreshObserverUserBackpackItems : IGameEventObserver
{

  private MapRefreshSubject _mapRefreshSubject;

  private readonly UserManager _userManager;

  public MapRefreshObserverUserBackpackItems(UserManager userManager)
  {
    _userManager = userManager;
  }

  public override void SetSubject(IGameEventSubject subject) {
   _mapRefreshSubject = subject as MapRefreshSubject;
  }
  
  public override void Update()
  {
    var jsonData = (List<object>) _mapRefreshSubject.GetResponse().GetJsonData()["backpackitems"];
    // Requires a signed-in user with a game character; otherwise CurrentGc returns null inside
    // UserManager.
    _userManager.SetMapRefreshBackpackItemsAndWork(MapRefreshFactory.Instance.DecodeBackpackItem(jsonData));
  }

  
}
