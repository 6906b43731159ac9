// Stand-in for UniTask v1's UniTaskCompletionSource / UniTaskCompletionSource<T> (UniRx.Async): the promise behind every
// UniTask. Continuations run at once when it completes on the main thread, else they are posted to the frame loop.
// A fault nobody awaits is logged a frame later, as UniTask reports unobserved exceptions.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace UniRx.Async
{
    public class UniTaskCompletionSource
    {
        private protected const int Pending = 0, Succeeded = 1, Faulted = 2, Canceled = 3;
        volatile int state;
        bool observed;
        ExceptionDispatchInfo error;
        Action continuations;
        Func<UniTask> lazy;

        public UniTaskCompletionSource() { }
        internal UniTaskCompletionSource(Func<UniTask> factory) { lazy = factory; }

        public UniTask Task => new UniTask(this);
        internal bool IsCompleted => state != Pending;

        public bool TrySetResult() => Finish(Succeeded, null);
        public bool TrySetException(Exception exception) =>
            exception is OperationCanceledException ? TrySetCanceled() : Finish(Faulted, ExceptionDispatchInfo.Capture(exception));
        public bool TrySetCanceled() => Finish(Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException()));

        internal void Start()
        {
            var factory = lazy;
            if (factory == null) return;
            lazy = null;
            UniTask task;
            try { task = factory(); }
            catch (Exception e) { TrySetException(e); return; }
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted) CopyFrom(awaiter);
            else awaiter.OnCompleted(() => CopyFrom(awaiter));
        }

        void CopyFrom(UniTask.Awaiter awaiter)
        {
            try { awaiter.GetResult(); TrySetResult(); }
            catch (Exception e) { TrySetException(e); }
        }

        internal void GetResult()
        {
            observed = true;
            if (state == Faulted || state == Canceled) error.Throw();
        }

        internal void OnCompleted(Action continuation)
        {
            observed = true;
            lock (this)
            {
                if (state == Pending) { continuations += continuation; return; }
            }
            continuation();
        }

        private protected bool Finish(int result, ExceptionDispatchInfo exception, Action setValue = null)
        {
            Action run;
            lock (this)
            {
                if (state != Pending) return false;
                setValue?.Invoke();
                error = exception;
                state = result;
                run = continuations;
                continuations = null;
            }
            if (run == null)
            {
                if (result == Faulted) FrameLoop.Post(() => { if (!observed) Debug.LogException(error.SourceException); });
            }
            else if (SynchronizationContext.Current == FrameLoop.Context) run();
            else FrameLoop.Post(run);
            return true;
        }
    }

    public class UniTaskCompletionSource<T> : UniTaskCompletionSource
    {
        T result;

        public new UniTask<T> Task => new UniTask<T>(this);

        public bool TrySetResult(T value) => Finish(Succeeded, null, () => result = value);

        internal new T GetResult()
        {
            base.GetResult();
            return result;
        }
    }
}
