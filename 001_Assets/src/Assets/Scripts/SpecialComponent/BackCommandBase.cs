using System;
using UniRx.Async;

/// <summary>
/// What the back button does for one opened screen or panel.
/// </summary>
public class BackCommandBase : ICommand {
    private readonly Func<UniTask> _action;

    public BackCommandBase(Func<UniTask> action) {
        _action = action;
    }

    public BackCommandBase(Action action) : this(async () => action()) {
    }

    public UniTask Execute() {
        return _action();
    }
}
