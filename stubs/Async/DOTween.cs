// Stand-in for DOTween (DG.Tweening, Demigiant): tweens and sequences that really run over frames, driven by
// UnityEngine.FrameLoop.AddPerFrame with Time.deltaTime, and that can be awaited (Tween.GetAwaiter, so awaiting works
// whether or not the file imports the async plugin's namespace, whose awaiter is here too). The start value is read
// when a tween starts playing. DG.Tweening.Plugins.Options is imported by the game but nothing of it is used.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening.Core;
using DG.Tweening.CustomPlugins.Async;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutSine, OutQuad, InExpo, OutExpo, InOutExpo, InCirc, OutBack, InOutBack, OutBounce, OutFlash }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Tweener.To(() => getter(), v => setter(v), endValue, duration);
    }

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal Action onUpdate, onComplete, waiters;
        internal bool nested, started;
        bool killed;

        internal Tween(float duration)
        {
            this.duration = duration;
            FrameLoop.AddPerFrame(Step);
        }

        internal float FullDuration => delay + duration;

        bool Step()
        {
            if (nested || killed) return false;
            try
            {
                elapsed += Time.deltaTime;
                return !Goto(elapsed);
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target failed, the tween is killed: " + e.Message);
                Kill();
                return false;
            }
        }

        // Moves to `position` seconds after the tween (with its delay) began; answers true once it is complete.
        internal bool Goto(float position)
        {
            if (killed) return true;
            var time = position - delay;
            if (time < 0) return false;
            if (!started)
            {
                started = true;
                Begin();
            }
            Update(Math.Min(time, duration));
            onUpdate?.Invoke();
            if (killed) return true;
            if (time < duration) return false;
            onComplete?.Invoke();
            Kill();
            return true;
        }

        internal abstract void Begin();
        internal abstract void Update(float time);

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Goto(FullDuration);
            if (killed) return;
            killed = true;
            OnKilled();
            var resume = waiters;
            waiters = null;
            resume?.Invoke();
        }

        internal virtual void OnKilled() { }

        public bool IsActive() => !killed;

        public TweenAwaiter GetAwaiter() => new TweenAwaiter(this);
    }

    public class Tweener : Tween
    {
        readonly Action begin, from;
        readonly Action<float> apply;

        internal Tweener(float duration, Action begin, Action<float> apply, Action from) : base(duration)
        {
            this.begin = begin;
            this.apply = apply;
            this.from = from;
        }

        // A tween of a value read by get and written by set, from its value at start to end.
        internal static Tweener To<T>(Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            var start = default(T);
            return new Tweener(duration, () => start = get(), k => set(lerp(start, end, k)), () =>
            {
                var value = end;
                end = get();
                set(value);
            });
        }

        internal static Tweener To(Func<float> get, Action<float> set, float end, float duration) =>
            To(get, set, end, duration, (a, b, k) => a + (b - a) * k);

        internal void MakeFrom() => from();
        internal override void Begin() => begin();
        internal override void Update(float time) => apply(Easing.Evaluate(ease, duration <= 0 ? 1 : time / duration));
    }

    public class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        internal Sequence() : base(0) { }

        public Sequence Append(Tween tween) => Insert(duration, tween);

        public Sequence Join(Tween tween) => Insert(lastStart, tween);

        public Sequence Insert(float atPosition, Tween tween)
        {
            tween.nested = true;
            items.Add((atPosition, tween));
            lastStart = atPosition;
            duration = Math.Max(duration, atPosition + tween.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        internal override void Begin() { }

        // In insertion order, so that a tween starting where another ends reads the value that one left.
        internal override void Update(float time)
        {
            // The sequence's own ease is never applied: each nested tween gets the raw time. In
            // DOTween, SetEase on a Sequence eases its whole timeline; a Sequence without SetEase
            // stays linear there, which matches this stub.
            foreach (var (start, tween) in items.ToArray())
                if (tween.IsActive()) tween.Goto(time - start);
        }

        internal override void OnKilled()
        {
            foreach (var (_, tween) in items) tween.Kill();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        public static T OnUpdate<T>(this T tween, Action action) where T : Tween
        {
            tween.onUpdate = action;
            return tween;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        // The target jumps to the tween's end value and tweens back to the value it had.
        public static Tweener From(this Tweener tween)
        {
            tween.MakeFrom();
            return tween;
        }
    }

    static class Easing
    {
        const float Back = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InExpo: return t <= 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    return t < 0.5f ? MathF.Pow(2, 20 * t - 10) / 2 : (2 - MathF.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - MathF.Sqrt(1 - t * t);
                case Ease.OutBack: return 1 + (Back + 1) * MathF.Pow(t - 1, 3) + Back * MathF.Pow(t - 1, 2);
                case Ease.InOutBack:
                    const float s = Back * 1.525f;
                    return t < 0.5f
                        ? MathF.Pow(2 * t, 2) * ((s + 1) * 2 * t - s) / 2
                        : (MathF.Pow(2 * t - 2, 2) * ((s + 1) * (2 * t - 2) + s) + 2) / 2;
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
                // OutFlash with its default settings (no flash count) decelerates like OutQuad.
                default: return t * (2 - t);
            }
        }
    }
}

namespace DG.Tweening.CustomPlugins.Async
{
    // Resumes the awaiting code when the tween completes or is killed.
    public readonly struct TweenAwaiter : INotifyCompletion
    {
        readonly Tween tween;
        public TweenAwaiter(Tween tween) { this.tween = tween; }
        public TweenAwaiter GetAwaiter() => this;
        public bool IsCompleted => !tween.IsActive();
        public void GetResult() { }
        public void OnCompleted(Action continuation) => tween.waiters += continuation;
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
}
