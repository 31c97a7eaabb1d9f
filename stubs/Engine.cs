// Stand-in for the engine's player loop, with the host's side of it (Engine), and for Time, Debug,
// Application, coroutines and the attributes the game puts on its classes and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each frame advances by exactly this step, where the engine measures the real time
        /// between frames.
        /// </summary>
        public const float FrameStep = 1f / 60f;
        internal static List<GameObject> gameObjects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Behaviour> tickers = new List<Behaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static HashSet<Object> pendingDestroy = new HashSet<Object>();
        static float fixedAccumulator;

        public static bool QuitRequested { get; internal set; }

        static Collider mouseOver, mousePressed;

        // Wipes the world: every object, time, input and the quit flag, so a new scene starts clean.
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            gameObjects.Clear();
            behaviours.Clear();
            tickers.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            fixedAccumulator = 0;
            QuitRequested = false;
            mouseOver = mousePressed = null;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            UnityEngine.SceneManagement.SceneManager.Reset();
            AudioSource.Played.Clear();
            Random.InitState(0);
        }

        // Activates scene roots built inactive: every object exists before the first Awake.
        public static void Activate(params GameObject[] roots)
        {
            var all = new List<GameObject>();
            foreach (var root in roots)
            {
                root._activeSelf = true;
                CollectActive(root, all);
            }
            foreach (var go in all) AwakenObject(go);
        }

        public static void Frame()
        {
            Time.BeginFrame(FrameStep);
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                // Time.time keeps the frame's value during these FixedUpdate calls, while in the
                // engine it reads fixedTime inside FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                RunStarts();
                Each("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            RunStarts();
            MouseEvents();
            Each("Update");
            ResumeCoroutines(false);
            foreach (var t in tickers.ToArray())
                if (t.isActiveAndEnabled) ((ITicking)t).Tick();
            Each("LateUpdate");
            ResumeCoroutines(true);
            FlushDestroyed();
            Input.EndFrame();
        }

        // OnMouseEnter, OnMouseExit, OnMouseDown and OnMouseUp go to the collider under the pointer.
        static void MouseEvents()
        {
            // OnMouseOver, OnMouseDrag and OnMouseUpAsButton are never sent here, unlike the
            // engine.
            Collider hit = null;
            var cam = Camera.main;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var info)) hit = info.collider;
            if (hit != mouseOver)
            {
                if (mouseOver != null) mouseOver.SendMessage("OnMouseExit");
                mouseOver = hit;
                if (hit != null) hit.SendMessage("OnMouseEnter");
            }
            if (hit != null && Input.GetMouseButtonDown(0))
            {
                mousePressed = hit;
                hit.SendMessage("OnMouseDown");
            }
            if (mousePressed != null && !Input.GetMouseButton(0))
            {
                mousePressed.SendMessage("OnMouseUp");
                mousePressed = null;
            }
        }

        static void Each(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled) Messages.Call(b, message);
        }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                Messages.Send(b, "Start");
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.Ready(endOfFrame)) co.Step();
            coroutines.RemoveAll(c => c.done);
        }

        internal static void FlushDestroyed()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                go.transform.Detach();
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c._go); return; }
                if (c is Behaviour b && b.enableCalled && c._go.activeInHierarchy) { b.enableCalled = false; Messages.Send(b, "OnDisable"); }
                // OnDestroy is sent here even to a MonoBehaviour whose Awake never ran, while the
                // engine sends it only to scripts on objects that have been active.
                if (c is MonoBehaviour mb) Messages.Send(mb, "OnDestroy");
                c.destroyed = true;
                c._go.components.Remove(c);
                if (c is MonoBehaviour m) behaviours.Remove(m);
                if (c is Behaviour t) tickers.Remove(t);
                if (c is Collider col) Physics.Unregister(col);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                // As with a single component, OnDestroy reaches every MonoBehaviour here, awoken
                // or not.
                if (c is MonoBehaviour mb) { Messages.Send(mb, "OnDestroy"); behaviours.Remove(mb); }
                if (c is Behaviour t) tickers.Remove(t);
                if (c is Collider col) Physics.Unregister(col);
                c.destroyed = true;
            }
            go.destroyed = true;
            gameObjects.Remove(go);
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child._go);
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is ITicking) tickers.Add((Behaviour)c);
            if (c is Collider col) Physics.Register(col);
        }

        // Called after an object's own active flag or its parent changed.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now)
            {
                var all = new List<GameObject>();
                CollectActive(go, all);
                foreach (var o in all) AwakenObject(o);
            }
            else if (wasActive && !now)
            {
                Deactivate(go);
            }
        }

        // The object and its descendants that are active themselves; the root is taken as it is.
        static void CollectActive(GameObject go, List<GameObject> into, bool root = false)
        {
            if (!go._activeSelf && !root || go.destroyed) return;
            into.Add(go);
            foreach (var child in go.transform.children) CollectActive(child._go, into);
        }

        static void AwakenObject(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Awaken(c);
            }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour) Messages.Send(b, "Awake");
            }
            if (b.enabled && !b.enableCalled && b._go.activeInHierarchy)
            {
                b.enableCalled = true;
                Messages.Send(b, "OnEnable");
                b.Enabled();
            }
        }

        static void Deactivate(GameObject go)
        {
            var all = new List<GameObject>();
            CollectActive(go, all, true);
            foreach (var o in all)
                foreach (var c in o.components.ToArray())
                    if (c is Behaviour b && b.enableCalled)
                    {
                        b.enableCalled = false;
                        Messages.Send(b, "OnDisable");
                    }
            foreach (var co in coroutines)
                if (all.Contains(co.owner._go)) co.done = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // Advances by the fixed step, not by the wall clock as in the engine.
            realtimeSinceStartup += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = realtimeSinceStartup = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here, while the engine gives false in player builds made without the
        /// development option.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, while the engine gives false in edit mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only sets a flag for the host to read, while the engine shuts the player down.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
        // No engine scene exists here: every sector comes from a save or the default prefab.
        public static bool CanStreamedLevelBeLoaded(string levelName) { return false; }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        IEnumerator routine;
        object waitingFor;
        float resumeAt;
        int steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (owner.destroyed) { done = true; return false; }
            if (waitingFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || steppedFrame == Time.frameCount) return false;
            if (waitingFor is WaitForSeconds) return Time.time >= resumeAt;
            if (waitingFor is Coroutine co) return co.done;
            return true;
        }

        internal void Step()
        {
            steppedFrame = Time.frameCount;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { done = true; return; }
            waitingFor = routine.Current;
            if (waitingFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
            if (waitingFor is IEnumerator nested) waitingFor = owner.StartCoroutine(nested);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// Tooltip, Range and TextArea drop their arguments here, while the engine's attributes keep
    /// them in public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type form exists here, while the engine also takes two or three types, in
        /// m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
