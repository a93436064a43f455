// Stand-in for Unity's player loop, time and coroutines, written for this project; not Unity's
// code. The host (the start, or a test) steps frames with PlayerLoop.Step and builds the scenes
// that Application.LoadLevel asks for through PlayerLoop.SceneBuilder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static string pendingLevel;

        /// <summary>Builds the root objects of a scene (the host's part of loading it).</summary>
        public static Action<string> SceneBuilder;
        /// <summary>When set, an exception in a script message is thrown instead of logged (tests).</summary>
        public static bool RethrowExceptions;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static void ReportException(Exception e)
        {
            if (RethrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            Debug.LogException(e);
        }

        /// <summary>Destroys every object and clears the loop's state (a new run of the program).</summary>
        public static void Reset()
        {
            // What an OnDestroy makes (a singleton found again, say) goes in the next pass.
            for (int pass = 0; pass < 10 && Scene.roots.Count > 0; pass++)
                foreach (var r in Scene.roots.ToArray()) DestroyNow(r);
            Scene.roots.Clear();
            behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            pendingLevel = null;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Application.loadedLevelName = "";
            Resources.ClearCache();
        }

        /// <summary>Loads a scene at once, as the first scene of the program is loaded.</summary>
        public static void LoadScene(string name)
        {
            pendingLevel = name;
            FinishLevelLoad();
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            RunStarts();
            foreach (var mb in Live()) if (mb.started) LifeCycle.Call(mb, "Update");
            Physics.SendTriggerMessages();
            RunCoroutines(false);
            RunStarts();
            foreach (var mb in Live()) if (mb.started) LifeCycle.Call(mb, "LateUpdate");
            foreach (var mb in Live())
            {
                if (!LifeCycle.Has(mb, "OnPostRender")) continue;
                var cam = mb.GetComponent<Camera>();
                if (cam != null && cam.enabled) LifeCycle.Call(mb, "OnPostRender");
            }
            RunCoroutines(true);
            EndOfFrame();
        }

        /// <summary>Runs frames of dt until seconds of game time (scaled) have passed, or a frame limit.</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end - 1e-4f && !QuitRequested) Step(dt);
        }

        public static void SendToAll(string message, object arg)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) LifeCycle.Call(mb, message, arg);
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) yield return mb;
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var pending = Live().Where(mb => !mb.started).ToArray();
                if (pending.Length == 0) return;
                foreach (var mb in pending)
                {
                    if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                    mb.started = true;
                    // A Start that is a coroutine runs as one, as in Unity.
                    var start = LifeCycle.FindMethod(mb.GetType(), "Start");
                    var routine = start == null ? null : LifeCycle.Invoke(mb, start, null) as IEnumerator;
                    if (routine != null) mb.StartCoroutine(routine);
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (c.Ready(endOfFrame)) c.Advance();
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void EndOfFrame()
        {
            foreach (var p in pendingDestroy.ToArray())
            {
                if (p.Value > Time.time) continue;
                pendingDestroy.Remove(p);
                if (p.Key) DestroyNow(p.Key);
            }
            if (pendingLevel != null) FinishLevelLoad();
        }

        internal static void RequestLevel(string name) { pendingLevel = name; }

        static void FinishLevelLoad()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (var r in Scene.roots.ToArray())
                if (!r.keepOnLoad) DestroyNow(r);
            Application.loadedLevelName = name;
            if (SceneBuilder != null) SceneBuilder(name);
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) LifeCycle.Call(mb, "OnLevelWasLoaded", Application.loadedLevel);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) LifeCycle.Deactivate(go);
                foreach (var g in go.Tree().Reverse().ToArray())
                {
                    foreach (var c in g.components.ToArray()) DestroyComponent(c);
                    g.destroyed = true;
                }
                go.transform.DetachForDestroy();
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                var mb = comp as MonoBehaviour;
                if (mb != null) { Coroutine.Stop(mb, x => true); LifeCycle.Disable(mb); }
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.awoken) LifeCycle.Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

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
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitFor;
        float resumeAt;
        int yieldFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            var c = new Coroutine { owner = owner, methodName = methodName };
            c.stack.Push(routine);
            PlayerLoop.coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in PlayerLoop.coroutines.ToArray())
                if (c.owner == (object)owner && which(c)) { c.done = true; PlayerLoop.coroutines.Remove(c); }
        }

        internal bool Ready(bool endOfFrame)
        {
            if (owner.destroyed || !owner.gameObject.activeInHierarchy) { done = true; return false; }
            if (waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= yieldFrame) return false;
            var ws = waitFor as WaitForSeconds;
            if (ws != null) return Time.time >= resumeAt;
            var co = waitFor as Coroutine;
            if (co != null) return co.done;
            var www = waitFor as WWW;
            if (www != null) return www.isDone;
            return true;
        }

        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    done = true;
                    PlayerLoop.ReportException(e);
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                var y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null) { stack.Push(nested); continue; }
                waitFor = y;
                yieldFrame = Time.frameCount;
                var ws = y as WaitForSeconds;
                if (ws != null) resumeAt = Time.time + ws.seconds;
                return;
            }
        }
    }
}
