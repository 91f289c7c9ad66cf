// Stand-in for the Unity engine's player loop: the host calls RunFrame once a frame, on its main thread, and the engine runs that frame there.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class FrameRunner
    {
        private static readonly UnitySynchronizationContext context = new UnitySynchronizationContext();

        private static readonly Stopwatch clock = new Stopwatch();

        private static bool installed;

        private static double lastFrameSeconds;

        private static float lastRealtime;

        private static float fixedBacklog;

        // Seconds that Time moves on each frame (realtimeSinceStartup at least as much); 0, the default, moves it by the real time since the last frame.
        public static float FixedStep { get; set; }

        // The main thread's context: current while a frame runs, so that awaits and TaskScheduler.FromCurrentSynchronizationContext()
        // come back to it; a host runs its own calls on the main thread by posting them here (or by Send from the thread that runs the frames).
        public static SynchronizationContext Context => context;

        // Where Caliburn's UI-thread calls go: the main thread's context from the first frame until Stop; before that, none (they run at once).
        internal static SynchronizationContext MainThread => installed ? context : null;

        // Runs one frame on the calling thread: Time moves on, the posted work runs, then Start, FixedUpdate, Update, Invoke calls,
        // coroutines, LateUpdate, coroutines waiting for the end of the frame, what Destroy was given is destroyed, and the keys pressed or released in the frame go back to plain held or not.
        public static void RunFrame()
        {
            SynchronizationContext outer = SynchronizationContext.Current;
            context.MainThreadId = Environment.CurrentManagedThreadId;
            installed = true;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                AdvanceTime();
                context.RunPosted();
                ForEachLive(b => b.RunStart());
                // FixedUpdate as many times as whole fixed steps fit in the time gone by.
                fixedBacklog += Time.deltaTime;
                while (Time.fixedDeltaTime > 0f && fixedBacklog >= Time.fixedDeltaTime)
                {
                    fixedBacklog -= Time.fixedDeltaTime;
                    ForEachLive(b => b.RunMessage("FixedUpdate"));
                }
                ForEachLive(b => b.RunMessage("Update"));
                ForEachLive(b => b.RunInvokes());
                ForEachLive(b => b.RunCoroutines(false));
                ForEachLive(b => b.RunMessage("LateUpdate"));
                ForEachLive(b => b.RunCoroutines(true));
                Object.ProcessDestroyQueue();
                Input.EndFrame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        // Runs Start for the scripts that have not had it yet, as a frame does before it handles its input (the host's clicks).
        public static void RunPendingStarts()
        {
            ForEachLive(b => b.RunStart());
        }

        // The host's frame loop has ended: the work still posted runs now on the calling thread, and from here on
        // Caliburn's UI-thread calls run at once again, as before the first frame (a later RunFrame starts the loop anew).
        public static void Stop()
        {
            installed = false;
            clock.Reset();
            context.MainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                context.RunPosted();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
            }
        }

        // Sends a message to every live script that is active and enabled (OnApplicationQuit, OnApplicationPause).
        internal static void SendToAll(string message, params object[] args)
        {
            ForEachLive(b => b.SendApplicationMessage(message, args));
        }

        private static void AdvanceTime()
        {
            double now = clock.Elapsed.TotalSeconds;
            float delta = FixedStep > 0f ? FixedStep : clock.IsRunning ? (float)(now - lastFrameSeconds) : Time.fixedDeltaTime;
            clock.Start();
            lastFrameSeconds = clock.Elapsed.TotalSeconds;
            if (FixedStep > 0f && Time.realtimeSinceStartup < lastRealtime + FixedStep)
            {
                Time.realtimeSinceStartup = lastRealtime + FixedStep;
            }
            lastRealtime = Time.realtimeSinceStartup;
            Time.Advance(delta);
        }

        // Over the scripts live when the phase begins, in the order added; one destroyed by an earlier one is passed over.
        private static void ForEachLive(Action<MonoBehaviour> run)
        {
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
            {
                if (!behaviour.isDestroyed)
                {
                    run(behaviour);
                }
            }
        }
    }
}
