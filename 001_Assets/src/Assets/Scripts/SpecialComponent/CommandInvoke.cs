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
        while (_commands.Count > index && HasCommands) {
            var command = _commands[_commands.Count - 1];
            _commands.RemoveAt(_commands.Count - 1);
            await command.Execute();
        }
        if (!HasCommands) OnFinalCommandExecuted.Invoke();
    }
}
