// Stand-in for UnityEngine (Unity engine): the player loop, coroutines and yield instructions.
// `Engine` itself is not a Unity API: it is the host's handle on the stand-in (run a frame, quit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int stepFrame;
        internal bool stepInEndOfFrame, done, stopped;
    }

    /// <summary>Host API (not part of Unity): drives frames.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static List<GameObject> gameObjects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        static bool inEndOfFrame;

        /// <summary>Called around each frame's OnGUI pass (the IMGUI stand-in hooks in here).</summary>
        public static Action BeforeOnGUI, AfterOnGUI;
        public static bool QuitRequested { get; private set; }
        public static IEnumerable<GameObject> AllObjects => gameObjects.Where(g => !g.destroyed).ToList();

        /// <summary>
        /// Runs the host's loop as the engine's main thread: a continuation that game code hands
        /// to ContinueWith (which takes TaskScheduler.Current) runs on this thread at the start of
        /// the next frame, so its results arrive in frame order rather than on a pool thread.
        /// </summary>
        public static void RunMainThread(Action body)
        {
            MainThread.thread = Thread.CurrentThread;
            Task loop = new Task(body);
            loop.RunSynchronously(MainThread);
            loop.GetAwaiter().GetResult();
        }

        static readonly MainThreadScheduler MainThread = new MainThreadScheduler();

        sealed class MainThreadScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            public Thread thread;

            protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool queued) => Thread.CurrentThread == thread && TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }

            public void RunPending()
            {
                while (true)
                {
                    Task task;
                    lock (queue) { if (queue.Count == 0) return; task = queue.Dequeue(); }
                    TryExecuteTask(task);
                }
            }
        }

        internal static void Register(GameObject g) => gameObjects.Add(g);
        internal static void Register(Component c) => components.Add(c);

        public static void Frame()
        {
            Time.Advance();
            MainThread.RunPending();
            gameObjects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
            var mbs = components.OfType<MonoBehaviour>().ToArray();
            foreach (var mb in mbs)
                if (mb.live && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    if (Message(mb, "Start") is IEnumerator e && mb.live) mb.StartCoroutine(e);
                }
            // Unity's loop also calls FixedUpdate before Update on a fixed timestep; this stub has
            // no FixedUpdate pass at all.
            foreach (var mb in mbs) if (mb.live && mb.started && !mb.destroyed) Message(mb, "Update");
            RunCoroutines(false);
            foreach (var mb in mbs) if (mb.live && mb.started && !mb.destroyed) Message(mb, "LateUpdate");
            BeforeOnGUI?.Invoke();
            // Each live behaviour gets OnGUI once per frame here, while Unity calls it several
            // times per frame, once for each GUI event such as layout and repaint.
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray()) if (mb.live && !mb.destroyed) Message(mb, "OnGUI");
            AfterOnGUI?.Invoke();
            inEndOfFrame = true;
            RunCoroutines(true);
            inEndOfFrame = false;
            ProcessDestroys();
            Input.EndFrame();
        }

        public static void Quit()
        {
            if (QuitRequested) return;
            // Only records the request and sends OnApplicationQuit; frames keep running until the
            // host checks QuitRequested, whereas Unity's player shuts down.
            QuitRequested = true;
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Message(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, bool), MethodInfo> methodCache = new Dictionary<(Type, string, bool), MethodInfo>();

        // The most derived instance method of that name: no parameters, or (withArg) one parameter, else none.
        internal static MethodInfo FindMessage(Type type, string name, bool withArg)
        {
            if (methodCache.TryGetValue((type, name, withArg), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= (withArg ? 1 : 0) && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length == (withArg ? 1 : 0) ? 0 : 1).ToList();
                m = found.FirstOrDefault();
            }
            return methodCache[(type, name, withArg)] = m;
        }

        internal static object Message(object target, string name)
        {
            MethodInfo m = FindMessage(target.GetType(), name, false);
            return m == null ? null : Call(target, m, null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var c = new Coroutine { owner = owner, method = method };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines)
                if (c.owner == (object)owner && !c.done && match(c)) c.stopped = true;
        }

        static void Step(Coroutine c)
        {
            while (!c.stopped)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.stopped) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.stepFrame = Time.frameCount;
                c.stepInEndOfFrame = inEndOfFrame;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame && !(c.stepFrame == Time.frameCount && c.stepInEndOfFrame);
            if (endOfFrame) return false;
            if (c.wait is Coroutine other) return other.done;
            if (c.stepFrame >= Time.frameCount) return false;
            if (c.wait is WaitForSeconds) return Time.time >= c.resumeAt;
            if (c.wait is WWW www) return www.isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            bool progress = true;
            for (int pass = 0; progress && pass < 16; pass++)
            {
                progress = false;
                foreach (var c in coroutines.ToArray())
                {
                    if (c.done || c.stopped || pass > 0 && !(c.wait is Coroutine)) continue;
                    if (!Ready(c, endOfFrame)) continue;
                    Step(c);
                    progress = true;
                }
            }
            coroutines.RemoveAll(c => c.done || c.stopped);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float at) => pendingDestroys.Add((obj, at));

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 16; guard++)
            {
                var due = pendingDestroys.Where(p => p.at <= Time.time + 1e-5f).ToList();
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(p => p.at <= Time.time + 1e-5f);
                foreach (var p in due) if (p.obj) p.obj.DestroyNow();
            }
        }
    }

    public static class Time
    {
        static long frames;
        static double scaledTime;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)scaledTime;
        /// <summary>
        /// Counts frames at a fixed 1/60 s each rather than wall-clock time as in Unity; as in
        /// Unity, timeScale does not affect it.
        /// </summary>
        public static float realtimeSinceStartup => frames * Engine.FrameTime;
        /// <summary>
        /// Same as time, since no level is ever loaded here; Unity restarts it at each level load.
        /// </summary>
        public static float timeSinceLevelLoad => (float)scaledTime;
        public static int frameCount => (int)frames;

        internal static void Advance()
        {
            frames++;
            unscaledDeltaTime = Engine.FrameTime;
            // Every frame lasts exactly FrameTime, scaled by timeScale, whatever real time passed,
            // while Unity measures the real frame interval; for example, timeScale 0.5 gives a
            // deltaTime of 1/120 s.
            deltaTime = Engine.FrameTime * timeScale;
            scaledTime += deltaTime;
        }
    }
}
