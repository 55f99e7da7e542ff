// Stand-in for the game engine (UnityEngine), which is not on these machines: objects and their
// hierarchy, the scripts' messages, the frame loop and the engine's small services, each in its
// plainest working form and only as far as the game's scripts call them. Engine is the host's side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.Live().SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>Copies the object with its children and components; references inside the copy
        /// point at the copies. The copy is active and wakes at once.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var copy = Copy(original, null, map);
            foreach (Component c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(c, Remap(f.GetValue(c), map));
            Engine.roots.Add(copy);
            copy.activeSelf = true;
            Engine.Switch(copy, true);
            return copy;
        }

        static GameObject Copy(GameObject g, Transform parent, Dictionary<object, object> map)
        {
            var n = (GameObject)g.MemberwiseClone();
            map[g] = n;
            n.components = g.components.Select(c =>
            {
                var k = (Component)c.MemberwiseClone();
                k.gameObject = n;
                if (k is MonoBehaviour m)
                    m.awoken = m.started = false;
                map[c] = k;
                return k;
            }).ToList();
            n.transform.p = parent;
            n.transform.children = new List<Transform>();
            parent?.children.Add(n.transform);
            foreach (var child in g.transform.children)
                Copy(child.gameObject, n.transform, map);
            return n;
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value != null && map.TryGetValue(value, out var copy))
                return copy;
            if (!(value is IList list) || value is Array)
                return value;
            var remapped = (IList)Activator.CreateInstance(value.GetType());
            foreach (var item in list)
                remapped.Add(Remap(item, map));
            return remapped;
        }

        /// <summary>Destroys the object and its children at the end of the frame.</summary>
        public static void Destroy(GameObject obj) => Engine.doomed.Add(obj);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        internal bool switching;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (!transform.p || transform.p.gameObject.activeInHierarchy);

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>Adds a component; a RectTransform takes the place of the Transform.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            if (c is Transform && components.Count > 0)
                components[0] = c;
            else
                components.Add(c);
            return c;
        }

        /// <summary>Ignored, as in the engine, while the object's activation is changing.</summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value || switching)
                return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
                Engine.Switch(this, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    /// <summary>Position, turn about the vertical axis and scale, relative to the parent.</summary>
    public class Transform : Component
    {
        internal Transform p;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localEulerAngles, localScale = Vector3.one;

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent { get => p; set => SetParent(value); }

        public void SetParent(Transform value)
        {
            var world = position;
            if (p) p.children.Remove(this); else Engine.roots.Remove(gameObject);
            p = value;
            if (p) p.children.Add(this); else Engine.roots.Add(gameObject);
            position = world;
        }

        public Vector3 position
        {
            get => p ? p.TransformPoint(localPosition) : localPosition;
            set => localPosition = p ? p.InverseTransformPoint(value) : value;
        }

        /// <summary>
        /// Only the y euler angle counts here, summed up through the parents; Unity also applies x
        /// and z turns.
        /// </summary>
        internal float angle => localEulerAngles.y + (p ? p.angle : 0);
        internal Vector3 lossyScale => p ? Scale(p.lossyScale, localScale) : localScale;

        internal Vector3 TransformPoint(Vector3 v) => position + Turn(Scale(lossyScale, v), angle);

        Vector3 InverseTransformPoint(Vector3 v)
        {
            Vector3 d = Turn(v - position, -angle), s = lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        internal static Vector3 Turn(Vector3 v, float degrees)
        {
            float r = degrees * MathF.PI / 180, c = MathF.Cos(r), s = MathF.Sin(r);
            return new Vector3(v.x * c + v.z * s, v.y, v.z * c - v.x * s);
        }

        public Transform GetChild(int index) => children[index];
        public int childCount => children.Count;
        public void Rotate(Vector3 eulers) => localEulerAngles += eulers;
    }

    public class RectTransform : Transform { }

    /// <summary>A script: its messages are found by name, private ones too.</summary>
    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.script == this);
    }

    /// <summary>The host's side: loads the scene, feeds the mouse and runs frames.</summary>
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<GameObject> doomed = new List<GameObject>();
        internal static List<(MonoBehaviour script, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static float time;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        public static bool quit { get; internal set; }

        /// <summary>Empties the scene and opens a prefs file; the host then builds the scene.</summary>
        public static void Clear(string prefsFile)
        {
            roots.Clear();
            doomed.Clear();
            invokes.Clear();
            DG.Tweening.DOTween.Clear();
            time = 0;
            quit = false;
            Input.Feed(Vector3.zero, false, false);
            Advertisements.Advertisement.ready = true;
            PlayerPrefs.Open(prefsFile);
        }

        /// <summary>Awake and OnEnable for the active objects, then Start.</summary>
        public static void Load()
        {
            foreach (var g in roots.ToArray())
                if (g.activeSelf)
                    Switch(g, true);
            Starts();
        }

        public static void Mouse(Vector3 position, bool pressed, bool released) => Input.Feed(position, pressed, released);

        /// <summary>
        /// Runs exactly one FixedUpdate per frame with the same fixed step, whereas Unity may run
        /// none or several per frame.
        /// </summary>
        public static void Frame()
        {
            Starts();
            Send("FixedUpdate");
            Physics.Step(Live());
            Send("Update");
            time += Time.deltaTime;
            foreach (var i in invokes.ToArray())
                if (i.at <= time && invokes.Remove(i) && i.script)
                    Call(i.script, i.method);
            DG.Tweening.DOTween.Tick(Time.deltaTime);
            Send("LateUpdate");
            foreach (var g in doomed.ToArray())
                Kill(g, true);
            doomed.Clear();
            Input.Feed(Input.mousePosition, false, false);
        }

        /// <summary>The objects active in the hierarchy.</summary>
        internal static List<GameObject> Live()
        {
            var live = new List<GameObject>();
            void Walk(GameObject g)
            {
                if (!g.activeSelf) return;
                live.Add(g);
                foreach (var c in g.transform.children) Walk(c.gameObject);
            }
            roots.ForEach(Walk);
            return live;
        }

        internal static void Switch(GameObject g, bool on)
        {
            g.switching = true;
            foreach (var m in g.components.OfType<MonoBehaviour>().ToArray())
            {
                if (on && !m.awoken)
                {
                    m.awoken = true;
                    Call(m, "Awake");
                }
                Call(m, on ? "OnEnable" : "OnDisable");
            }
            foreach (var c in g.transform.children.ToArray())
                if (c.gameObject.activeSelf)
                    Switch(c.gameObject, on);
            g.switching = false;
        }

        static void Starts()
        {
            foreach (var m in Scripts().Where(m => !m.started))
            {
                m.started = true;
                Call(m, "Start");
            }
        }

        static IEnumerable<MonoBehaviour> Scripts() => Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static void Send(string message)
        {
            foreach (var m in Scripts())
                if (m && m.gameObject.activeInHierarchy)
                    Call(m, message);
        }

        internal static void Call(MonoBehaviour m, string message, params object[] args)
        {
            var key = (m.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = m.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(m, args);
        }

        static void Kill(GameObject g, bool top)
        {
            if (top)
            {
                if (g.transform.p) g.transform.p.children.Remove(g.transform);
                else roots.Remove(g);
            }
            g.destroyed = true;
            g.components.ForEach(c => c.destroyed = true);
            g.transform.children.ForEach(c => Kill(c.gameObject, false));
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed 0.02 every frame, whereas in Unity deltaTime follows the real frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Input
    {
        static bool down, up;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// The button argument is ignored, unlike Unity, where each mouse button has its own state.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButtonUp(int button) => up;

        internal static void Feed(Vector3 position, bool pressed, bool released)
        {
            mousePosition = position;
            down = pressed;
            up = released;
        }
    }

    public class Camera : Component
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
    }

    /// <summary>Kept in a file, so values last from one run to the next.</summary>
    public static class PlayerPrefs
    {
        static string file;
        static Dictionary<string, int> values;

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            values[key] = value;
            // Each SetInt rewrites the file at once, whereas Unity writes PlayerPrefs to disk on
            // Save or when the application quits.
            File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
        }

        internal static void Open(string path)
        {
            file = path;
            values = File.Exists(path)
                ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(a => a[0], a => int.Parse(a[1]))
                : new Dictionary<string, int>();
        }
    }

    public static class Application
    {
        /// <summary>This build has no identifier.</summary>
        public static string identifier => "";

        /// <summary>
        /// Prints and sets a flag that the host loop reads, instead of ending the process as a
        /// Unity player does.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("quit");
            Engine.quit = true;
        }

        /// <summary>
        /// Only prints the address, whereas Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }
}
