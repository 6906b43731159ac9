/*
 * Wraps a body as a command with a guard. CheckExecuteAsync runs the synchronous or the async body
 * only when the guard returns true, and CheckExecute is a fire-and-forget form of that call.
 * Command<T> does the same and passes one parameter to both the guard and the body.
 */
using System;
using UniRx.Async;

namespace Modules.Core.Infrastructure
{
    public class Command
    {
        private readonly Func<bool> _canExecute;
        private readonly Action _execute;
        private readonly Func<UniTask> _executeAsync;

        /// <summary>
        /// Constructors without a guard use one that always allows execution.
        /// </summary>
        public Command(Action execute) : this(() => true, execute) {}

        public Command(Func<UniTask> execute) : this(() => true, execute) {}

        public Command(Func<bool> canExecute, Action execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public Command(Func<bool> canExecute, Func<UniTask> execute)
        {
            _canExecute = canExecute;
            _executeAsync = execute;
        }

        /// <summary>
        /// This is async void, so it returns at the first await, and the caller can neither await
        /// it nor catch its exceptions.
        /// </summary>
        public async void CheckExecute() => await CheckExecuteAsync();

        public async UniTask CheckExecuteAsync()
        {
            if (!_canExecute()) return;
            // Each constructor sets only one of the two bodies, so the synchronous one is tested
            // first.
            if (_execute != null) _execute();
            else await _executeAsync();
        }
    }

    public class Command<T>
    {
        private readonly Func<T, bool> _canExecute;
        private readonly Action<T> _execute;
        private readonly Func<T, UniTask> _executeAsync;

        public Command(Action<T> execute) : this(_ => true, execute) {}

        public Command(Func<T, bool> canExecute, Action<T> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public Command(Func<T, bool> canExecute, Func<T, UniTask> execute)
        {
            _canExecute = canExecute;
            _executeAsync = execute;
        }

        /// <summary>
        /// Fire-and-forget like the non-generic CheckExecute; use CheckExecuteAsync to await
        /// completion.
        /// </summary>
        public async void CheckExecute(T parameter) => await CheckExecuteAsync(parameter);

        public async UniTask CheckExecuteAsync(T parameter)
        {
            // The guard receives the parameter too, so it can refuse a single value.
            if (!_canExecute(parameter)) return;
            if (_execute != null) _execute(parameter);
            else await _executeAsync(parameter);
        }
    }
}
