// Stand-in for the Unity engine (UnityEngine): the player loop, Time, coroutines and their yield instructions,
// Invoke, and delayed Destroy. Written from the callers in src/. EngineLoop.Step() runs one frame in Unity's
// order: Start, FixedUpdate (as many as the frame's time needs), Update, coroutines, Invoke, LateUpdate,
// end of frame, destroys. The host and the tests call it; nothing here runs by itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static float scaledDelta, unscaledDelta = 1f / 60f, timeNow, unscaledNow, fixedNow;
        internal static bool inFixedStep;
        static float timeScaleValue = 1f;

        public static float time { get { return inFixedStep ? fixedNow : timeNow; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : scaledDelta; } }
        /// <summary>
        /// Same value as deltaTime; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledTime { get { return unscaledNow; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float fixedTime { get { return fixedNow; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return timeScaleValue > 0f ? fixedDeltaTime / timeScaleValue : fixedDeltaTime; } }
        public static float timeScale { get { return timeScaleValue; } set { timeScaleValue = Mathf.Max(0f, value); } }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This is the sum of the unscaled steps given to EngineLoop.Step, not wall-clock time as
        /// in Unity, so WaitForSecondsRealtime here also counts stepped time.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledNow; } }
        public static float timeSinceLevelLoad { get { return timeNow - EngineLoop.levelLoadTime; } }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone { get { return done; } }
        /// <summary>
        /// Only 0 or 1 here; Unity reports the fraction done while the operation is still running.
        /// </summary>
        public virtual float progress { get { return done ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after SetDone has run is never called here, whereas Unity calls a
        /// handler added to an already finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        protected internal void SetDone()
        {
            if (done) return;
            done = true;
            completed?.Invoke(this);
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitUntil;
        internal bool finished, endOfFrame, fixedUpdate;
    }

    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Behaviour> enabledBehaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static float levelLoadTime;

        class Invocation { public MonoBehaviour target; public string method; public float at, repeat; }

        // Runs one frame of deltaTime seconds (unscaled); Time.timeScale scales game time as in Unity.
        public static void Step() { Step(1f / 60f); }
        public static void Step(float unscaledDeltaTime)
        {
            Time.frameCount++;
            Time.unscaledDelta = unscaledDeltaTime;
            Time.scaledDelta = unscaledDeltaTime * Time.timeScale;
            Time.unscaledNow += unscaledDeltaTime;
            Time.timeNow += Time.scaledDelta;

            AndroidDevice.DeliverMessages();
            RunStarts();
            // There is no cap on frame time here: one long step runs every fixed step it covers,
            // whereas Unity limits each frame to Time.maximumDeltaTime.
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.timeNow + 1e-5f)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    foreach (Behaviour b in enabledBehaviours.ToArray()) if (Alive(b)) Call(b, "FixedUpdate");
                    RunCoroutines(c => c.fixedUpdate);
                }
                finally { Time.inFixedStep = false; }
            }
            foreach (Behaviour b in enabledBehaviours.ToArray()) if (Alive(b)) Call(b, "Update");
            RunCoroutines(c => !c.endOfFrame && !c.fixedUpdate);
            RunInvokes();
            RunStarts();
            foreach (Behaviour b in enabledBehaviours.ToArray()) if (Alive(b)) Call(b, "LateUpdate");
            RunCoroutines(c => c.endOfFrame);
            RunDestroys();
            SceneManager.Update();
        }
        public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }

        static bool Alive(Behaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.started || !Alive(mb)) continue;
                    mb.started = true;
                    if (!enabledBehaviours.Contains(mb)) enabledBehaviours.Add(mb);
                    object result = Call(mb, "Start");
                    if (result is IEnumerator e) StartCoroutine(mb, e);
                }
            }
        }

        // Lifecycle: Awake on first activation, then OnEnable; Start is queued for the next start point.
        internal static void OnComponentActive(Component c, bool justAdded)
        {
            if (!(c is MonoBehaviour mb))
            {
                if (c is Behaviour b0 && b0.enabled && !enabledBehaviours.Contains(b0)) enabledBehaviours.Add(b0);
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled) OnBehaviourEnabled(mb);
        }
        internal static void OnComponentInactive(Component c, bool removing)
        {
            if (c is Behaviour b && b.enabled) OnBehaviourDisabled(b);
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
        }
        internal static void OnBehaviourEnabled(Behaviour b)
        {
            if (!enabledBehaviours.Contains(b)) enabledBehaviours.Add(b);
            if (b is MonoBehaviour mb)
            {
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                Call(mb, "OnEnable");
                if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
            }
        }
        internal static void OnBehaviourDisabled(Behaviour b)
        {
            enabledBehaviours.Remove(b);
            if (b is MonoBehaviour mb) Call(mb, "OnDisable");
        }
        internal static void OnComponentDestroyed(Component c)
        {
            enabledBehaviours.Remove(c as Behaviour);
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.awoken) Call(mb, "OnDestroy");
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methodCache[(type, name)] = m;
            return m;
        }
        static object Call(object target, string name) { return Invoke(target, name, null, out _); }
        static object Invoke(object target, string name, object arg, out bool found)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            found = m != null;
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in one script is logged and the loop goes on.
                Debug.LogException(e.InnerException);
                return null;
            }
        }
        // SendMessage and engine messages: calls the method by name; true if the target has it.
        public static bool CallMessage(object target, string methodName, object value)
        {
            Invoke(target, methodName, value, out bool found);
            return found;
        }

        // Raises an application event (OnApplicationPause, OnApplicationFocus, OnApplicationQuit) on every active script.
        public static void SendApplicationMessage(string methodName, object value)
        {
            foreach (GameObject go in GameObject.AllActive().ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled) CallMessage(mb, methodName, value);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.finished = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine, string name)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == owner && (c == co || (routine != null && c.routine == routine) || (name != null && c.routine.GetType().Name.Contains("<" + name + ">"))))
                    Finish(c);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray()) if (c.owner == owner) Finish(c);
        }
        static void Finish(Coroutine c) { c.finished = true; coroutines.Remove(c); }

        static void RunCoroutines(Func<Coroutine, bool> phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished || !phase(c)) continue;
                if (c.owner.destroyed) { Finish(c); continue; }
                if (IsWaiting(c)) continue;
                Advance(c);
            }
        }
        static bool IsWaiting(Coroutine c)
        {
            object w = c.waitingOn;
            if (w is WaitForSeconds) return Time.time < c.waitUntil;
            if (w is Coroutine inner) return !inner.finished;
            if (w is AsyncOperation op) return !op.isDone;
            if (w is CustomYieldInstruction cy) return cy.keepWaiting;
            return false;
        }
        static void Advance(Coroutine c)
        {
            c.waitingOn = null; c.endOfFrame = false; c.fixedUpdate = false;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.finished) return;
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                if (y is WaitForSeconds ws) c.waitUntil = Time.time + ws.seconds;
                else if (y is WaitForEndOfFrame) c.endOfFrame = true;
                else if (y is WaitForFixedUpdate) c.fixedUpdate = true;
                else if (y is CustomYieldInstruction cy && !cy.keepWaiting) { c.waitingOn = null; }
                return;
            }
            Finish(c);
        }

        // Invoke
        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { target = target, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Any(i => i.target == (object)target && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (Invocation i in invokes.OrderBy(x => x.at).ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at) continue;
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                Call(i.target, i.method);
            }
        }

        // Destroy happens at the end of the frame (or after its delay), as in Unity.
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }
        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
            {
                if (Time.time < d.Value) continue;
                destroys.Remove(d);
                Object.DestroyNow(d.Key);
            }
        }

        // Quits as Unity's player does: OnApplicationQuit to every active script, then every object is destroyed.
        public static void Quit()
        {
            SendApplicationMessage("OnApplicationQuit", null);
            foreach (GameObject go in GameObject.Roots.ToArray()) go.DestroyTree();
        }

        // Drops every object, coroutine and timer and sets the clock back: a fresh player, for the tests and the host.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.Roots.ToArray()) go.DestroyTree();
            pendingStart.Clear(); enabledBehaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            Time.timeNow = Time.unscaledNow = Time.fixedNow = 0f; Time.frameCount = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
            levelLoadTime = 0f;
            Social.ResetReports(); Screen.width = 1280; Screen.height = 720;
            Input.Touches.Clear(); Input.KeysHeld.Clear(); Input.KeysDown.Clear(); Input.KeysUp.Clear();
            Input.MouseDown.Clear(); Input.MouseUp.Clear(); Input.Axes.Clear();
            SceneManager.ResetScenes();
            Application.systemLanguage = Application.CultureLanguage();
        }
    }
}
