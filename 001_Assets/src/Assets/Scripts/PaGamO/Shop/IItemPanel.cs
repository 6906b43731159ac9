/*
 * A contract for shop panels whose show and hide animations can be awaited.
 */
using UniRx.Async;

public interface IItemPanel
{
    UniTask AnimationShowPanel(string kind);
    UniTask AnimationHidePanel();
}
