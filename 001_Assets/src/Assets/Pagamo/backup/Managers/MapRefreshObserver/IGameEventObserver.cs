/// <summary>
/// 遊戲事件觀察者的抽像類別, 要針對 不同的GameEvent 實作一個派生類別
/// </summary>
public abstract class IGameEventObserver
{
  public abstract void Update();

  public abstract void SetSubject(IGameEventSubject subject);
}
