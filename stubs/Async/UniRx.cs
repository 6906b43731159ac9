// Stand-in for UniRx (UniRx): the few observables the game uses, on System.IObservable<T>. Timer, Interval and
// NextFrame are driven by UnityEngine.FrameLoop.AddPerFrame (scaled time), so values arrive on the main thread.
using System;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

namespace UniRx
{
    public readonly struct Unit
    {
        public static Unit Default => default;
    }

    sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;
        bool stopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) { if (!stopped) onNext(value); }
        public void OnError(Exception error) { if (stopped) return; stopped = true; onError(error); }
        public void OnCompleted() { if (stopped) return; stopped = true; onCompleted(); }
    }

    // A subscription whose inner subscription can be replaced (Retry, Repeat) and which runs an action on Dispose.
    sealed class Subscription : IDisposable
    {
        IDisposable inner;
        Action onDispose;
        public bool IsDisposed { get; private set; }

        public Subscription(Action onDispose = null) { this.onDispose = onDispose; }

        public void Set(IDisposable value)
        {
            if (IsDisposed) value?.Dispose();
            else inner = value;
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            onDispose?.Invoke();
            inner?.Dispose();
        }
    }

    public static class Observable
    {
        // Calls step once a frame until it answers false or the subscription is disposed.
        static IDisposable EveryFrame(Func<bool> step)
        {
            var subscription = new Subscription();
            FrameLoop.AddPerFrame(() => !subscription.IsDisposed && step());
            return subscription;
        }

        public static IObservable<long> Timer(TimeSpan dueTime) => new AnonymousObservable<long>(observer =>
        {
            var left = (float)dueTime.TotalSeconds;
            return EveryFrame(() =>
            {
                if ((left -= Time.deltaTime) > 1e-5f) return true;
                observer.OnNext(0);
                observer.OnCompleted();
                return false;
            });
        });

        public static IObservable<long> Interval(TimeSpan period) => new AnonymousObservable<long>(observer =>
        {
            var seconds = (float)period.TotalSeconds;
            var left = seconds;
            long count = 0;
            return EveryFrame(() =>
            {
                if ((left -= Time.deltaTime) > 1e-5f) return true;
                left += seconds;
                observer.OnNext(count++);
                return true;
            });
        });

        public static IObservable<Unit> NextFrame() => new AnonymousObservable<Unit>(observer => EveryFrame(() =>
        {
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
            return false;
        }));

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => new AnonymousObservable<T>(observer =>
        {
            var subscription = new Subscription();
            subscription.Set(source.Subscribe(new AnonymousObserver<T>(value =>
            {
                bool take;
                try { take = predicate(value); }
                catch (Exception e) { observer.OnError(e); subscription.Dispose(); return; }
                if (take) observer.OnNext(value);
                else { observer.OnCompleted(); subscription.Dispose(); }
            }, observer.OnError, observer.OnCompleted)));
            return subscription;
        });

        // Subscribes again each time the source completes, until the component is destroyed.
        public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, Component target) => new AnonymousObservable<T>(observer =>
        {
            var subscription = new Subscription();
            void Next()
            {
                if (subscription.IsDisposed) return;
                if (target == null) { observer.OnCompleted(); return; }
                subscription.Set(source.Subscribe(new AnonymousObserver<T>(observer.OnNext, observer.OnError, Next)));
            }
            Next();
            return subscription;
        });

        // Fails with a TimeoutException when no value or end comes within dueTime (wall-clock time: it guards I/O).
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => new AnonymousObservable<T>(observer =>
        {
            var deadline = DateTime.UtcNow + dueTime;
            var done = false;
            var subscription = new Subscription(() => done = true);
            subscription.Set(source.Subscribe(new AnonymousObserver<T>(
                value => { deadline = DateTime.UtcNow + dueTime; observer.OnNext(value); },
                error => { done = true; observer.OnError(error); },
                () => { done = true; observer.OnCompleted(); })));
            FrameLoop.AddPerFrame(() =>
            {
                if (done) return false;
                if (DateTime.UtcNow < deadline) return true;
                subscription.Dispose();
                observer.OnError(new TimeoutException());
                return false;
            });
            return subscription;
        });

        public static IObservable<T> Retry<T>(this IObservable<T> source) => source.Retry(int.MaxValue);

        // Subscribes up to retryCount times in all while the source fails.
        public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount) => new AnonymousObservable<T>(observer =>
        {
            var subscription = new Subscription();
            var left = retryCount;
            void Next()
            {
                if (subscription.IsDisposed) return;
                left--;
                subscription.Set(source.Subscribe(new AnonymousObserver<T>(observer.OnNext,
                    error => { if (left > 0) Next(); else observer.OnError(error); }, observer.OnCompleted)));
            }
            Next();
            return subscription;
        });

        /// <summary>
        /// Here an error is only logged. UniRx's one-argument Subscribe rethrows the error from
        /// OnError instead.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(onNext, Debug.LogException, () => { });

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            source.Subscribe(onNext, onError, () => { });

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));

        // Disposes the subscription when the component is destroyed.
        public static T AddTo<T>(this T disposable, Component target) where T : IDisposable
        {
            // The component's destruction is found by checking once a frame, so the disposal comes
            // in a later frame-loop step. UniRx disposes from the component's destroy trigger.
            FrameLoop.AddPerFrame(() =>
            {
                if (target != null) return true;
                disposable.Dispose();
                return false;
            });
            return disposable;
        }

        // Awaiting an observable gives its last value once it completes, as UniRx does.
        public static UniTask<T>.Awaiter GetAwaiter<T>(this IObservable<T> source)
        {
            var promise = new UniTaskCompletionSource<T>();
            var hasValue = false;
            var last = default(T);
            source.Subscribe(new AnonymousObserver<T>(value => { hasValue = true; last = value; },
                error => promise.TrySetException(error),
                () =>
                {
                    if (hasValue) promise.TrySetResult(last);
                    else promise.TrySetException(new InvalidOperationException("sequence is empty"));
                }));
            return promise.Task.GetAwaiter();
        }
    }

    // Reports progress to its subscribers (used as the IProgress<float> of a download).
    public class ScheduledNotifier<T> : IObservable<T>, IProgress<T>
    {
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public void Report(T value)
        {
            foreach (var observer in observers.ToArray()) observer.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            return new Subscription(() => observers.Remove(observer));
        }
    }
}
