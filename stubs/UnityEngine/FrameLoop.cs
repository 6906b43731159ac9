// Stand-in only (the Unity player's main loop): one main thread with a single-threaded SynchronizationContext; each frame
// advances Time by 1/60 s, pumps posted continuations, loads pending scenes, calls Start/Update, Invoke timers, coroutines,
// the per-frame callbacks, LateUpdate, end-of-frame coroutines and destroys, then pumps again. Also Time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class FrameLoop
    {
        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => FrameLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == mainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    FrameLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);
        static readonly List<Func<bool>> perFrame = new List<Func<bool>>();
        static int mainThread = -1, posts;

        public static SynchronizationContext Context { get; } = new MainContext();

        public static void Install()
        {
            mainThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static void Post(Action a)
        {
            queue.Enqueue(a);
            Interlocked.Increment(ref posts);
            posted.Set();
        }

        public static void AddPerFrame(Func<bool> step) { lock (perFrame) perFrame.Add(step); }

        static void Pump()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var a); n--)
                try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void RunPerFrame()
        {
            Func<bool>[] steps;
            lock (perFrame) steps = perFrame.ToArray();
            foreach (var s in steps)
            {
                bool keep;
                try { keep = s(); } catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) lock (perFrame) perFrame.Remove(s);
            }
        }

        public static void RunFrame()
        {
            Install();
            Time.Advance();
            Input.BeginFrame();
            Pump();
            SceneManager.Step();
            Engine.RunStarts();
            // FixedUpdate runs exactly once per frame here, whatever fixedDeltaTime is. Unity runs
            // it zero or more times per frame to keep pace with fixedDeltaTime of game time.
            Engine.RunMessage("FixedUpdate");
            Engine.RunMessage("Update");
            Engine.RunInvokes();
            Engine.RunCoroutines(false);
            RunPerFrame();
            Engine.RunMessage("LateUpdate");
            Engine.RunCoroutines(true);
            Engine.RunDestroys();
            Pump();
        }

        /// Stand-in only: a fresh player (for tests): every object, also the DontDestroyOnLoad ones, is destroyed at once;
        /// posted work, per-frame steps, pending scene loads and scene-load listeners are dropped.
        public static void Reset()
        {
            foreach (var g in Engine.AllLiveObjects(true)) if (g.transform.parent == null) Object.DestroyImmediate(g);
            lock (perFrame) perFrame.Clear();
            while (queue.TryDequeue(out _)) { }
            SceneManager.Reset();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        public static bool RunUntil(Func<bool> done, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                int before = Volatile.Read(ref posts);
                RunFrame();
                if (Volatile.Read(ref posts) == before && queue.IsEmpty) posted.WaitOne(1);
            }
            return done();
        }
    }

    public static class Time
    {
        internal const float Step = 1f / 60f;
        internal static double now, unscaledNow, levelLoaded;
        public static float time => (float)now;
        public static double timeAsDouble => now;
        public static float unscaledTime => (float)unscaledNow;
        /// <summary>
        /// This advances a fixed 1/60 s per frame with the frame loop, unlike Unity's, which
        /// follows real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledNow;
        public static float timeSinceLevelLoad => (float)(now - levelLoaded);
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// No smoothing is done, unlike Unity: this always equals deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Setting this does not change how often FixedUpdate runs in this stub. RunFrame sends it
        /// once per frame.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This equals time here, whereas in Unity it is the time at which the latest fixed step
        /// began.
        /// </summary>
        public static float fixedTime => (float)now;
        /// <summary>
        /// Nothing here caps deltaTime. Advance always uses 1/60 s times timeScale, so this value
        /// has no effect in this stub, unlike Unity.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Step;
            deltaTime = Step * timeScale;
            now += deltaTime;
            unscaledNow += Step;
        }
    }
}
