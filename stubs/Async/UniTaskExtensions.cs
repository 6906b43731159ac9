// Stand-in for UniTask v1's extension methods (UniRx.Async): Forget, ToUniTask on System.Threading.Tasks.Task, and the
// Select overloads that give IEnumerable<UniTask> (callers use them without importing System.Linq).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx.Async
{
    public static class UniTaskExtensions
    {
        // Runs the task without awaiting it; a fault is logged.
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted) Log(() => awaiter.GetResult());
            else awaiter.OnCompleted(() => Log(() => awaiter.GetResult()));
        }

        public static void Forget<T>(this UniTask<T> task) => Forget((UniTask)task);

        static void Log(Action getResult)
        {
            try { getResult(); }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogException(e); }
        }

        // The task's continuation may run on a pool thread; the promise posts the awaiting code back to the frame loop.
        public static UniTask ToUniTask(this Task task)
        {
            var source = new UniTaskCompletionSource();
            task.ContinueWith(t =>
            {
                if (t.IsFaulted) source.TrySetException(t.Exception.InnerException);
                else if (t.IsCanceled) source.TrySetCanceled();
                else source.TrySetResult();
            }, TaskScheduler.Default);
            return source.Task;
        }

        public static UniTask<T> ToUniTask<T>(this Task<T> task)
        {
            var source = new UniTaskCompletionSource<T>();
            task.ContinueWith(t =>
            {
                if (t.IsFaulted) source.TrySetException(t.Exception.InnerException);
                else if (t.IsCanceled) source.TrySetCanceled();
                else source.TrySetResult(t.Result);
            }, TaskScheduler.Default);
            return source.Task;
        }
    }

    public static class EnumerableAsyncExtensions
    {
        public static IEnumerable<UniTask> Select<T>(this IEnumerable<T> source, Func<T, UniTask> selector) =>
            Enumerable.Select(source, selector);

        public static IEnumerable<UniTask> Select<T>(this IEnumerable<T> source, Func<T, int, UniTask> selector) =>
            Enumerable.Select(source, selector);
    }
}
