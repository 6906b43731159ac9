// Stand-in for UniTask v1's static factory members of UniTask (UniRx.Async). Delay, DelayFrame, Yield, NextFrame,
// WaitUntil and WaitWhile are driven by UnityEngine.FrameLoop.AddPerFrame, so they complete on the main thread in a frame.
// LazyAction is the game's own addition to the partial struct: like Lazy, the action runs when the task is first awaited.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace UniRx.Async
{
    public partial struct UniTask
    {
        public static UniTask CompletedTask => default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromException(Exception exception)
        {
            var source = new UniTaskCompletionSource();
            source.TrySetException(exception);
            return source.Task;
        }

        public static UniTask<T> FromException<T>(Exception exception)
        {
            var source = new UniTaskCompletionSource<T>();
            source.TrySetException(exception);
            return source.Task;
        }

        /// <summary>
        /// The token is ignored here. UniTask gives a canceled task that carries the token when one
        /// is passed.
        /// </summary>
        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var source = new UniTaskCompletionSource();
            source.TrySetCanceled();
            return source.Task;
        }

        public static UniTask Lazy(Func<UniTask> factory) => new UniTask(factory);

        public static UniTask LazyAction(Action action) => new UniTask(() => { action(); return CompletedTask; });

        /// <summary>
        /// Every timing argument (delayTiming and the others below) is ignored. All waits run in
        /// the single per-frame step, whereas UniTask resumes in the chosen player-loop phase.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var left = (float)delayTimeSpan.TotalSeconds;
            return EveryFrame(() => (left -= ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) <= 1e-5f, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var left = delayFrameCount;
            return EveryFrame(() => --left <= 0, cancellationToken);
        }

        /// <summary>
        /// Like NextFrame, this always waits for a later frame. UniTask's Yield resumes at the next
        /// run of the chosen phase, which can still be in the same frame.
        /// </summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            EveryFrame(() => true, cancellationToken);

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            EveryFrame(() => true, cancellationToken);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            EveryFrame(predicate, cancellationToken);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            EveryFrame(() => !predicate(), cancellationToken);

        // Checks `done` once a frame, from the next frame on, until it answers true (or throws, or the token is canceled).
        internal static UniTask EveryFrame(Func<bool> done, CancellationToken cancellationToken)
        {
            var source = new UniTaskCompletionSource();
            var firstFrame = Time.frameCount;
            FrameLoop.AddPerFrame(() =>
            {
                if (Time.frameCount == firstFrame) return true;
                if (cancellationToken.IsCancellationRequested)
                {
                    source.TrySetCanceled();
                    return false;
                }
                try
                {
                    if (!done()) return true;
                    source.TrySetResult();
                }
                catch (Exception e) { source.TrySetException(e); }
                return false;
            });
            return source.Task;
        }

        // All tasks are started (lazy ones too) and observed; it completes when all have, or fails with the first fault.
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            if (tasks.Length == 0) return CompletedTask;
            var promise = new UniTaskCompletionSource();
            var left = tasks.Length;
            foreach (var task in tasks)
            {
                var awaiter = task.GetAwaiter();
                void Done()
                {
                    try
                    {
                        awaiter.GetResult();
                        if (--left == 0) promise.TrySetResult();
                    }
                    catch (Exception e) { promise.TrySetException(e); }
                }
                if (awaiter.IsCompleted) Done();
                else awaiter.OnCompleted(Done);
            }
            return promise.Task;
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => WhenAll(tasks.ToArray());

        public static async UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks)
        {
            await WhenAll(tasks.Select(task => (UniTask)task).ToArray());
            return tasks.Select(task => task.Result).ToArray();
        }

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => WhenAll(tasks.ToArray());

        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2)
        {
            await WhenAll((UniTask)task1, task2);
            return (task1.Result, task2.Result);
        }

        // Runs the work on the thread pool; the awaiting method comes back to the main thread through the frame loop's context.
        public static async UniTask Run(Action action) => await System.Threading.Tasks.Task.Run(action);

        public static async UniTask<T> Run<T>(Func<T> func) => await System.Threading.Tasks.Task.Run(func);

        public static SwitchToMainThreadAwaitable SwitchToMainThread() => default;
    }

    public readonly struct SwitchToMainThreadAwaitable : INotifyCompletion
    {
        public SwitchToMainThreadAwaitable GetAwaiter() => this;
        public bool IsCompleted => SynchronizationContext.Current == FrameLoop.Context;
        public void GetResult() { }
        public void OnCompleted(Action continuation) => FrameLoop.Post(continuation);
    }
}
