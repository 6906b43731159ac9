// Stand-in for UniTask v1's async method builders (UniRx.Async.CompilerServices), which let `async UniTask`,
// `async UniTask<T>` and `async UniTaskVoid` methods compile and run. On the first await that suspends, the state
// machine is boxed once (SetStateMachine gives the box its own MoveNext) and the promise is created before the box.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UniRx.Async.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskCompletionSource promise;
        Action moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => promise == null ? default : promise.Task;
        public void SetResult() => promise?.TrySetResult();
        public void SetException(Exception exception) => (promise ??= new UniTaskCompletionSource()).TrySetException(exception);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => moveNext = stateMachine.MoveNext;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new UniTaskCompletionSource();
            awaiter.OnCompleted(Builders.Box(ref stateMachine, ref moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new UniTaskCompletionSource();
            awaiter.UnsafeOnCompleted(Builders.Box(ref stateMachine, ref moveNext));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskCompletionSource<T> promise;
        Action moveNext;
        T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => promise == null ? new UniTask<T>(result) : promise.Task;
        public void SetResult(T value)
        {
            if (promise == null) result = value;
            else promise.TrySetResult(value);
        }
        public void SetException(Exception exception) => (promise ??= new UniTaskCompletionSource<T>()).TrySetException(exception);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => moveNext = stateMachine.MoveNext;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new UniTaskCompletionSource<T>();
            awaiter.OnCompleted(Builders.Box(ref stateMachine, ref moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new UniTaskCompletionSource<T>();
            awaiter.UnsafeOnCompleted(Builders.Box(ref stateMachine, ref moveNext));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void SetResult() { }
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
        }
        public void SetStateMachine(IAsyncStateMachine stateMachine) => moveNext = stateMachine.MoveNext;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(Builders.Box(ref stateMachine, ref moveNext));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.UnsafeOnCompleted(Builders.Box(ref stateMachine, ref moveNext));
    }

    static class Builders
    {
        internal static Action Box<TStateMachine>(ref TStateMachine stateMachine, ref Action moveNext) where TStateMachine : IAsyncStateMachine
        {
            if (moveNext == null)
            {
                IAsyncStateMachine box = stateMachine;
                box.SetStateMachine(box);
                moveNext = box.MoveNext;
            }
            return moveNext;
        }
    }
}
