/// <summary>
/// 遊戲事件 (key of GameEventManager's subjects)
/// </summary>
public enum GameEvent
{
  /// <summary>
  /// This is the only key, so each new event needs a new member here.
  /// </summary>
  MapRefresh
}
