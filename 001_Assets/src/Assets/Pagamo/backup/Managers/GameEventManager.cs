/*
 * Routes game events to observers through one subject per event, kept by a lazily created shared
 * instance. RegisterObserver finds or creates the event's subject, attaches the observer and gives
 * the observer that subject so it can read event data later. NotifySubject only passes a parameter
 * to a subject that already exists, and that subject's SetParam decides whether observers run, so
 * an event sent before any registration is dropped.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 管理所有遊戲事件及其對應的觀察者
/// </summary>
public class GameEventManager
  {
    /// <summary>
    ///   瀏覽MapManager Script ----> Singleton<GameEventManager>.Instance.RegisterObserver
    ///   --> MapRefreshObserverMapManager --->_mapManager.SetMapSettingAttrAndWork 
    /// </summary>
    /// <value>The instance.</value>
    private static GameEventManager _gameEventManager;

  public static GameEventManager Instance
  {
      get
      {
        if (_gameEventManager != null)
        {
          return _gameEventManager;
        }

        _gameEventManager = new GameEventManager();
        return _gameEventManager;
      }
  }

  /// <summary>
  /// Clearing the subjects leaves registered observers attached to subjects that are no longer
  /// reachable, so they get no further notifications unless they register again.
  /// </summary>
  public void Release()
  {
    _gameEvents.Clear();
  }
  
  private readonly Dictionary<GameEvent, IGameEventSubject> _gameEvents = new Dictionary<GameEvent, IGameEventSubject>();

  /// <summary>
  /// 註冊觀察者
  /// </summary>
  /// <param name="gameEvnet">註冊事件</param>
  /// <param name="observer">註冊觀察者</param>
  public void RegisterObserver(GameEvent gameEvnet, IGameEventObserver observer)
  {
    IGameEventSubject gameEventSubject = GetGameEventSubject(gameEvnet);

    if (gameEventSubject != null)
    {
      gameEventSubject.Attach(observer);
      observer.SetSubject(gameEventSubject);
    }
  }

  private IGameEventSubject GetGameEventSubject(GameEvent gameEvent)
  {
    if (_gameEvents.ContainsKey(gameEvent))
    {
      return _gameEvents[gameEvent];
    }

    IGameEventSubject iGameEventSubject = null;
    
    // Only MapRefresh has a subject type, so any other event throws here, during registration.
    if (gameEvent == GameEvent.MapRefresh)
    {
        iGameEventSubject = new MapRefreshSubject();
    }
    else
    {
        throw new ArgumentException("還沒有針對[" + gameEvent + "]指定要產生的Subject類別");
    }

    _gameEvents.Add(gameEvent, iGameEventSubject);
    return iGameEventSubject;
  }

  public void NotifySubject(GameEvent gameEvent,  object param) 
  {
    if (!_gameEvents.ContainsKey(gameEvent)) return;
    
    _gameEvents[gameEvent].SetParam(param);
  }

}
