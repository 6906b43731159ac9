/*
 * An awaitable action; CommandInvoke runs these in turn, last added first.
 */
using UniRx.Async;

public interface ICommand {
    UniTask Execute();
}
