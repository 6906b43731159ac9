/*
 * Keeps a list of observers and calls Update on each one, in attach order, when Notify runs.
 * SetParam only stores its argument, so subclasses override it to trigger Notify.
 */
using System.Collections.Generic;

/// <summary>
/// 事件的Subject
/// </summary>
public class IGameEventSubject
{
   //=== 資料欄位  ===========================
   private object _param;

  private readonly List<IGameEventObserver> _observers = new List<IGameEventObserver>();

  
  public void Attach(IGameEventObserver observer)
  {
    // Duplicates are kept, so an observer attached twice is updated twice.
    _observers.Add(observer);
  }
  
  public void Detach(IGameEventObserver observer)
  {
    _observers.Remove(observer);
  }
  
  public void Notify()
  {
    //通知有註冊事件的Observer的更新
    foreach (IGameEventObserver observer in _observers)
    {
      observer.Update();
    }
  }

  /// <summary>
  /// 讓Observer能取得GameEvent 資訊
  /// </summary>
  /// <param name="param">此Delegate Method的參數</param>
  public virtual void SetParam(object param) {
    _param = param;
  }
  

}
