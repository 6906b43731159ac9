// Stand-in for UniTask v1 (UniRx.Async, Cysharp): the awaitable structs UniTask, UniTask<T> and UniTaskVoid.
// A UniTask is backed by a UniTaskCompletionSource (null: already completed), so it can be awaited more than once.
using System;
using System.Runtime.CompilerServices;
using UniRx.Async.CompilerServices;

namespace UniRx.Async
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public partial struct UniTask
    {
        readonly UniTaskCompletionSource source;

        internal UniTask(UniTaskCompletionSource source) { this.source = source; }

        // A lazy task: the factory runs when the task is first awaited.
        public UniTask(Func<UniTask> factory) { source = new UniTaskCompletionSource(factory); }

        public bool IsCompleted => source == null || source.IsCompleted;

        public Awaiter GetAwaiter()
        {
            source?.Start();
            return new Awaiter(source);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskCompletionSource source;
            internal Awaiter(UniTaskCompletionSource source) { this.source = source; }
            public bool IsCompleted => source == null || source.IsCompleted;
            public void GetResult() => source?.GetResult();
            public void OnCompleted(Action continuation) => source.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => source.OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly UniTaskCompletionSource<T> source;
        readonly T result;

        public UniTask(T result) { this.result = result; source = null; }
        internal UniTask(UniTaskCompletionSource<T> source) { this.source = source; result = default; }

        public bool IsCompleted => source == null || source.IsCompleted;
        public T Result => source == null ? result : source.GetResult();

        public Awaiter GetAwaiter() => new Awaiter(this);

        public static implicit operator UniTask(UniTask<T> task) => task.source == null ? default : new UniTask(task.source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.IsCompleted;
            public T GetResult() => task.Result;
            public void OnCompleted(Action continuation) => task.source.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => task.source.OnCompleted(continuation);
        }
    }

    // The return type of fire-and-forget async methods: exceptions are logged by its builder.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }
}
