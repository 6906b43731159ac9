using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// The back stack: the last command added runs first; none runs while a panel animates.
/// </summary>
public class CommandInvoke<T> where T : ICommand {
    public UnityEvent OnFinalCommandExecuted { get; } = new UnityEvent();

    public bool HasCommands => _commands.Count > 0;

    private readonly List<T> _commands = new List<T>();
    private bool _isAnimLocked;

    public void AddBackCommand(T command) {
        _commands.Add(command);
    }

    public void AnimLock() {
        _isAnimLocked = true;
    }

    public void AnimUnLock() {
        _isAnimLocked = false;
    }

    public void ExecuteNext() {
        ExecuteToIndex(_commands.Count - 1);
    }

    public async void ExecuteToIndex(int index) {
        if (_isAnimLocked) return;
        // the commands above index now, last first; one added while they run (a screen opened meanwhile) stays
        var start = System.Math.Max(index, 0);
        var due = _commands.GetRange(start, _commands.Count - start);
        for (var i = due.Count - 1; i >= 0; i--) {
            _commands.Remove(due[i]);
            await due[i].Execute();
        }
        if (!HasCommands) OnFinalCommandExecuted.Invoke();
    }
}
