// Stand-in for the Unity engine's player loop (Time, Input, Debug, Application, coroutines, invokes,
// Instantiate/Destroy) and, in EngineHost, the few calls by which the start plays the host's part:
// register scenes, start, step a frame, feed keys, click a button. Every frame is a fixed 0.02 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only these keys exist, and their numeric values differ from Unity's KeyCode, where A is 97,
    /// so code that casts keys to numbers sees other values here.
    /// </summary>
    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Space, Return, Escape, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float time => (float)EngineHost.time;
        public static float deltaTime => EngineHost.deltaTime;
        /// <summary>
        /// This value is fixed at 0.02 and read-only, whereas Unity lets fixedDeltaTime be set.
        /// Here deltaTime is always 0.02 times the time scale, instead of varying from frame to
        /// frame.
        /// </summary>
        public static float fixedDeltaTime => EngineHost.FrameTime;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldLastFrame = new HashSet<KeyCode>();

        public static bool anyKey => held.Count > 0;
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);

        /// <summary>
        /// Any axis name other than Horizontal reads the vertical keys here, while Unity reads the
        /// axes set up in its Input Manager. The result is only ever -1, 0 or 1.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            bool horizontal = axisName == "Horizontal";
            float plus = Held(horizontal ? KeyCode.RightArrow : KeyCode.UpArrow, horizontal ? KeyCode.D : KeyCode.W);
            float minus = Held(horizontal ? KeyCode.LeftArrow : KeyCode.DownArrow, horizontal ? KeyCode.A : KeyCode.S);
            return plus - minus;
        }

        private static float Held(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1 : 0;
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Print(message?.ToString() ?? "Null");
    }

    public static class Application
    {
        /// <summary>
        /// Unity's player closes the application on Quit. This stub only sets a flag, so the
        /// current frame and scripts keep running until the key script checks the flag between
        /// frames.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : YieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double until;
        public WaitForSecondsRealtime(float seconds) { until = EngineHost.unscaledTime + seconds; }
        public override bool keepWaiting => EngineHost.unscaledTime + 1e-6 < until;
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        internal double resumeAt;
        internal long yieldedFrame;
    }

    public static class EngineHost
    {
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, double next, float rate)> invokes = new List<(MonoBehaviour, string, double, float)>();
        private static readonly List<(Object target, double at)> destroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static double time, unscaledTime;
        internal static float deltaTime;
        private static double fixedTime;
        private static long frame;
        private static int activeScene, pendingScene = -1, holdAwake;

        /// <summary>Where Debug.Log lines go.</summary>
        public static Action<string> Output = Console.WriteLine;
        public static bool QuitRequested;
        public static double UnscaledTime => unscaledTime;
        public static int ActiveScene => activeScene;
        public static string SceneName(int index) => scenes[index].name;

        /// <summary>Live objects of the scene: not destroyed, not prefabs, active in the hierarchy.</summary>
        public static IEnumerable<GameObject> Live => objects.Where(g => !g.destroyed && !g.isPrefab && g.activeInHierarchy);

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Resets the engine, seeds Random with 0 and loads the scene at this build index.</summary>
        public static void Start(int sceneIndex)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            time = unscaledTime = fixedTime = frame = 0;
            Time.timeScale = 1;
            QuitRequested = false;
            Input.held.Clear();
            Input.heldLastFrame.Clear();
            // Unity does not start Random from a fixed seed, whereas seeding 0 here makes every
            // run repeat the same numbers.
            Random.source = new System.Random(0);
            Load(sceneIndex);
        }

        /// <summary>Marks a hierarchy as a prefab: it never runs and is only copied by Instantiate.</summary>
        public static void MakePrefab(GameObject root)
        {
            root.isPrefab = true;
            foreach (Transform child in root.transform.children)
                MakePrefab(child.gameObject);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.held.Add(key); else Input.held.Remove(key);
        }

        /// <summary>Clicks the button of the active object with that name; false where there is none.</summary>
        public static bool Click(string name)
        {
            UI.Button button = Live.Where(g => g.name == name).Select(g => g.GetComponent<UI.Button>()).FirstOrDefault(b => b != null && b.enabled);
            button?.onClick.Invoke();
            return button != null;
        }

        /// <summary>
        /// Unlike Unity, a frame is always 0.02 s of unscaled time. Fixed steps therefore match
        /// frames one to one at time scale 1. At time scale 0.5, fixedTime gains 0.01 a frame, so
        /// FixedUpdate runs every other frame; at time scale 2 it runs twice a frame.
        /// </summary>
        public static void Step()
        {
            frame++;
            deltaTime = FrameTime * Time.timeScale;
            time += 0.02 * Time.timeScale;
            unscaledTime += 0.02;
            RunStarts();
            fixedTime += 0.02 * Time.timeScale;
            while (fixedTime >= 0.02 - 1e-9)
            {
                fixedTime -= 0.02;
                Broadcast("FixedUpdate");
                Physics2D.Step(FrameTime);
                RunStarts();
            }
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            foreach (Animator animator in Live.SelectMany(g => g.components).OfType<Animator>().Where(a => a.enabled).ToArray())
                animator.Advance(deltaTime);
            DG.Tweening.Tween.UpdateAll(deltaTime, FrameTime);
            Broadcast("LateUpdate");
            EndOfFrame();
            Input.heldLastFrame.Clear();
            Input.heldLastFrame.UnionWith(Input.held);
        }

        private static IEnumerable<MonoBehaviour> Scripts() =>
            Live.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(s => s.enabled).ToArray();

        private static void RunStarts()
        {
            foreach (MonoBehaviour script in Scripts().Where(s => !s.started))
            {
                if (!Runs(script))
                    continue;
                script.started = true;
                Send(script, "Start");
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour script in Scripts().Where(s => s.started))
                if (Runs(script))
                    Send(script, message);
        }

        /// <summary>Whether the script may still run in this pass: an earlier script may have turned it off.</summary>
        private static bool Runs(MonoBehaviour script) => !script.destroyed && script.enabled && script.gameObject.activeInHierarchy;

        /// <summary>Calls the script's method of that name, if it has one, printing what it throws.</summary>
        internal static void Send(MonoBehaviour script, string method, params object[] args)
        {
            var key = (script.GetType(), method, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo info))
                methods[key] = info = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
            if (info != null)
                Guard(() => info.Invoke(script, args));
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                MethodBase at = new System.Diagnostics.StackTrace(e).GetFrames().Select(f => f.GetMethod()).FirstOrDefault(m => m?.DeclaringType?.Namespace == null);
                Print($"{e.GetType().Name}: {e.Message}{(at == null ? "" : " (at " + at.DeclaringType.Name + "." + at.Name + ")")}");
            }
        }

        internal static void Print(string line) => Output($"[{unscaledTime:0.00}] {line}");

        internal static void AwakeTree(GameObject root)
        {
            if (holdAwake > 0 || root.isPrefab || !root.activeInHierarchy)
                return;
            // Only Awake is sent when a tree wakes. Unity also sends OnEnable right after Awake to
            // each enabled script.
            foreach (MonoBehaviour script in root.components.OfType<MonoBehaviour>().Where(s => !s.awoken).ToArray())
            {
                script.awoken = true;
                Send(script, "Awake");
            }
            foreach (Transform child in root.transform.children.ToArray())
                AwakeTree(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Print($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner, routine = routine };
            Resume(coroutine);
            coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner))
                c.stopped = true;
        }

        private static void Resume(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                c.stopped = true;
                return;
            }
            c.yieldedFrame = frame;
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? time + wait.seconds : 0;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.stopped || !c.owner || !c.owner.gameObject.activeInHierarchy)
                    c.stopped = true;
                else if (c.yieldedFrame < frame && time + 1e-6 >= c.resumeAt
                    && !(c.routine.Current is CustomYieldInstruction custom && custom.keepWaiting)
                    && !(c.routine.Current is Coroutine inner && !inner.stopped))
                    Resume(c);
            }
            coroutines.RemoveAll(c => c.stopped);
        }

        internal static void InvokeRepeating(MonoBehaviour owner, string method, float delay, float rate) =>
            invokes.Add((owner, method, time + delay, rate));

        private static void RunInvokes()
        {
            for (int i = 0; i < invokes.Count; i++)
            {
                var (owner, method, next, rate) = invokes[i];
                if (!owner)
                    invokes.RemoveAt(i--);
                else if (time + 1e-6 >= next)
                {
                    invokes[i] = (owner, method, next + rate, rate);
                    Send(owner, method);
                }
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target)
                destroys.Add((target, time + delay));
        }

        private static void EndOfFrame()
        {
            var due = destroys.Where(d => time + 1e-6 >= d.at).ToArray();
            destroys.RemoveAll(d => due.Contains(d));
            foreach (var (target, _) in due)
            {
                if (target is GameObject go)
                    DestroyTree(go);
                else if (target is Component component)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
            }
            if (due.Length > 0)
                Physics2D.Forget(false);
            objects.RemoveAll(g => g.destroyed);

            if (pendingScene >= 0)
                Load(pendingScene);
        }

        private static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            // No OnDisable or OnDestroy is sent to the destroyed scripts, unlike Unity.
            foreach (Component component in go.components)
                component.destroyed = true;
            foreach (Transform child in go.transform.children)
                DestroyTree(child.gameObject);
        }

        internal static void LoadScene(int index) => pendingScene = index;
        internal static void LoadScene(string name) => pendingScene = SceneIndex(name);
        public static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        private static void Load(int index)
        {
            foreach (GameObject go in objects)
                DestroyTree(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Physics2D.Forget(true);
            DG.Tweening.Tween.KillAll();
            pendingScene = -1;
            activeScene = index;
            holdAwake++;
            scenes[index].build();
            holdAwake--;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToArray())
                AwakeTree(go);
        }

        /// <summary>Copies the hierarchy of the original: public and [SerializeField] fields, with references
        /// into the hierarchy pointed at the copy; then wakes the copy.</summary>
        internal static T Instantiate<T>(T original, Vector3 position) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            holdAwake++;
            GameObject copy = Clone(source, null, map);
            foreach (var (from, to) in map.Select(p => (p.Key, p.Value)).ToArray())
                if (from is Component && !(from is Transform))
                    CopyFields(from, to, map);
            holdAwake--;
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            AwakeTree(copy);
            return (T)map[original];
        }

        private static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            Type[] types = source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            var copy = new GameObject(source.name, types) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.CopyFrom(source.transform);
            foreach (Component component in source.components.Where(c => !(c is Transform)))
                map[component] = copy.AddComponent(component.GetType());
            foreach (Transform child in source.transform.children)
                Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // Public fields of any type, Dictionary included, are copied here by reference.
            // Unity's Instantiate copies only fields whose types it can serialize.
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        field.SetValue(to, Remap(field.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        newList.Add(Remap(item, map));
                    return newList;
                // Values that are not Unity objects, arrays or generic lists come back unchanged.
                // A [Serializable] class instance therefore ends up shared by the original and the
                // copy, whereas Unity's Instantiate gives the copy its own instance.
                default:
                    return value;
            }
        }
    }
}
