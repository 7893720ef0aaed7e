// Stand-in for the part of Unity that runs a scene: activation (Awake, OnEnable, OnDisable),
// the frame (Start, Update, coroutines, Invoke, Destroy), Instantiate and the printed screen.
// A host (example/) builds the scene and calls Frame with a fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float Step = 1f / 64f;

        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static int frameCount;

        /// <summary>When on, what changes on screen is printed, a line each.</summary>
        public static bool printScreen;
        /// <summary>Set by Application.Quit: the host stops.</summary>
        public static bool quit;

        public static void PressKey(KeyCode key) => keysPressed.Add(key);
        public static void Say(string phrase) => Windows.Speech.KeywordRecognizer.Hear(phrase);

        /// <summary>Runs the frames of that much game time; in real time, each frame waits for its moment.</summary>
        public static void Run(float seconds, bool realTime = false)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 1; frame <= Mathf.RoundToInt(seconds / Step) && !quit; frame++)
            {
                Frame(Step);
                if (realTime)
                    System.Threading.Thread.Sleep(Math.Max(0, (int)(frame * Step * 1000 - clock.ElapsedMilliseconds)));
            }
        }

        public static void Frame(float step)
        {
            frameCount++;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            keysDown = keysPressed;
            keysPressed = new HashSet<KeyCode>();

            foreach (var source in components.OfType<AudioSource>().ToList())
                if (source.isActiveAndEnabled)
                    source.Advance(step);

            foreach (var behaviour in components.OfType<Behaviour>().ToList())
            {
                if (behaviour.awake && !behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    if (Call(behaviour, "Start") is IEnumerator routine)
                        StartCoroutine((MonoBehaviour)behaviour, routine);
                }
            }

            foreach (var behaviour in components.OfType<Behaviour>().ToList())
                if (behaviour.started && behaviour.isActiveAndEnabled)
                    Call(behaviour, "Update");

            foreach (var invoke in invokes.ToList())
            {
                if (Time.time >= invoke.at)
                {
                    invokes.Remove(invoke);
                    if (invoke.owner)
                        Call(invoke.owner, invoke.method);
                }
            }

            ResumeCoroutines(false);
            ResumeCoroutines(true);

            foreach (var obj in toDestroy.ToList())
                DestroyNow(obj);
            toDestroy.Clear();
        }

        /// <summary>Destroys the whole scene and sets the engine's state back, for a new scene.</summary>
        public static void Reset()
        {
            foreach (var root in components.Select(c => Root(c.transform)).Distinct().ToList())
                DestroyNow(root.gameObject);
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            Time.timeScale = 1;
            Time.time = 0;
            AudioListener.volume = 1;
            quit = false;
        }

        /// <summary>The file that a loader's URL names: a file:// URL or a plain path.</summary>
        internal static string LocalPath(string url) => url.StartsWith("file://") ? url.Substring(7) : url;

        static Transform Root(Transform transform) => transform.parent == null ? transform : Root(transform.parent);

        internal static void Screen(string line)
        {
            if (printScreen)
                Console.WriteLine(line);
        }

        /// <summary>Sets a UI value, printing it when it changes.</summary>
        internal static void Show<T>(Object owner, ref T field, T value)
        {
            if (!Equals(field, value))
                Screen($"{owner.name}: {value}");
            field = value;
        }

        #region Messages
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The nearest method of that name with no parameters, looked up once per type.</summary>
        static MethodInfo Message(Type type, string method)
        {
            if (messages.TryGetValue((type, method), out var info))
                return info;
            for (var declaring = type; declaring != null && info == null; declaring = declaring.BaseType)
                info = declaring.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, method)] = info;
        }

        internal static object Call(Component target, string method)
        {
            var info = Message(target.GetType(), method);
            if (info == null)
                return null;
            try
            {
                return info.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Wake(Component component)
        {
            if (!(component is Behaviour behaviour))
                return;
            if (!behaviour.awake)
            {
                behaviour.awake = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.destroyed)
                Call(behaviour, "OnEnable");
        }

        internal static void Disable(Behaviour behaviour, bool stopCoroutines)
        {
            if (stopCoroutines)
                foreach (var coroutine in coroutines.Where(c => c.owner == behaviour))
                    coroutine.done = true;
            if (behaviour.awake && behaviour.enabled)
                Call(behaviour, "OnDisable");
        }

        internal static void ActivationChanged(GameObject gameObject, bool wasActive)
        {
            if (gameObject.activeInHierarchy != wasActive)
                Apply(gameObject, !wasActive);
        }

        static void Apply(GameObject gameObject, bool active)
        {
            foreach (var component in gameObject.components.ToList())
            {
                if (active)
                    Wake(component);
                else if (component is Behaviour behaviour)
                    Disable(behaviour, true);
            }
            foreach (var child in gameObject.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    Apply(child.gameObject, active);
        }
        #endregion

        #region Objects
        internal static void Destroy(Object obj)
        {
            if (obj != null && !toDestroy.Contains(obj))
                toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj == null || obj.destroyed)
                return;
            var gameObject = obj as GameObject;
            var targets = gameObject != null ? gameObject.components.ToList() : new List<Component> { (Component)obj };
            foreach (var component in targets)
            {
                if (component is Behaviour behaviour && component.gameObject.activeInHierarchy)
                    Disable(behaviour, true);
                if (component.awake)
                    Call(component, "OnDestroy");
                component.destroyed = true;
                components.Remove(component);
            }
            if (gameObject == null)
                return;
            foreach (var child in gameObject.transform.children.ToList())
                DestroyNow(child.gameObject);
            gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
            gameObject.destroyed = true;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);

            foreach (var component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        // Only fields that hold a single Object or an Object array are pointed at
                        // the clone's counterparts; references kept in a List stay pointing into
                        // the original tree, whereas Unity remaps them too.
                        if (value is Object reference && map.TryGetValue(reference, out var inClone))
                            field.SetValue(component, inClone);
                        else if (value is Object[] array && array.Any(e => e != null && map.ContainsKey(e)))
                        {
                            var copy = (Object[])array.Clone();
                            for (int i = 0; i < copy.Length; i++)
                                if (copy[i] != null && map.TryGetValue(copy[i], out var element))
                                    copy[i] = element;
                            field.SetValue(component, copy);
                        }
                    }
                }
            }

            components.AddRange(map.Values.OfType<Component>());
            clone.transform.parentTransform = parent;
            parent?.children.Add(clone.transform);
            if (clone.activeInHierarchy)
                Apply(clone, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            // Every copy keeps its source's name, whereas Unity appends (Clone) to the name of the
            // instantiated root.
            var clone = new GameObject(source.name) { active = source.active };
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                // MemberwiseClone copies every field, serialized or not, and leaves the clone
                // sharing the original's lists, arrays and plain class instances, whereas Unity
                // copies only serialized fields and gives the clone its own collections.
                var copy = (Component)memberwiseClone.Invoke(component, null);
                copy.gameObject = clone;
                copy.awake = copy.started = false;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            MoveNext(coroutine);
            return coroutine;
        }

        static void MoveNext(Coroutine coroutine)
        {
            try
            {
                coroutine.steppedFrame = frameCount;
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
                coroutine.waitingOn = coroutine.routine.Current;
                if (coroutine.waitingOn is WaitForSeconds wait)
                    coroutine.resumeAt = Time.time + wait.seconds;
            }
            catch (Exception e)
            {
                coroutine.done = true;
                Debug.LogException(e);
            }
        }

        static bool Ready(Coroutine coroutine, bool endOfFrame)
        {
            switch (coroutine.waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= coroutine.resumeAt;
                case CustomYieldInstruction custom: return !endOfFrame && !custom.keepWaiting;
                case Coroutine other: return !endOfFrame && other.done;
                case AsyncOperation operation: return !endOfFrame && operation.isDone;
                default: return !endOfFrame && coroutine.steppedFrame < frameCount;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in coroutines.ToList())
                if (!coroutine.done && Ready(coroutine, endOfFrame))
                    MoveNext(coroutine);
            coroutines.RemoveAll(c => c.done);
        }
        #endregion
    }
}
