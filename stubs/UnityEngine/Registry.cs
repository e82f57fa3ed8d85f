// Stand-in for the Unity engine: the scene registry, messages, Instantiate's cloning, and the
// members the host uses to load scenes and run frames (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>What the host does that Unity does itself: scene loading, prefabs, frames, input.</summary>
    public static class EngineHost
    {
        /// <summary>Counts fresh program runs (Reset calls), for stand-ins that keep process memory.</summary>
        public static int run { get; private set; }
        public static bool quitRequested => Application.quitting;

        /// <summary>A fresh program run: no objects, time 0, no input, 1280x720, empty PlayerPrefs.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Registry.objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            Registry.objects.Clear();
            Registry.components.Clear();
            Registry.loading = false;
            Time.time = Time.deltaTime = 0;
            Input.Reset();
            Screen.width = 1280;
            Screen.height = 720;
            PlayerPrefs.values.Clear();
            Application.Reset();
            RenderSettings.Reset();
            Random.Reset();
            run++;
        }

        /// <summary>Between Begin and End, new components wait; End runs Awake on all, then OnEnable.</summary>
        public static void BeginSceneLoad() => Registry.loading = true;
        public static void EndSceneLoad()
        {
            Registry.loading = false;
            Registry.Sync(new List<Component>(Registry.components));
        }

        /// <summary>Marks a tree as a prefab asset: kept out of the scene until instantiated.</summary>
        public static void MakePrefab(GameObject go) => go.asset = true;

        /// <summary>Destroys every object, as loading a level does.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in Registry.objects.ToArray())
            {
                if (go.transform.parent == null) Object.Destroy(go);
            }
            RenderSettings.Reset();
        }

        /// <summary>True once when the game has asked for a level load this frame.</summary>
        public static bool TakeLevelLoad()
        {
            bool pending = Application.levelToLoad >= 0;
            Application.levelToLoad = -1;
            return pending;
        }

        public static string persistentDataPath { set { Application.persistentDataPath = value; } }
        public static void SetKey(KeyCode key, bool down) { if (down) Input.held.Add(key); else Input.held.Remove(key); }
        public static void SetMouse(Vector3 position, bool down) { Input.mousePosition = position; Input.mouse[0] = down; }
        public static void SetAxis(string name, float value) => Input.axes[name] = value;

        public static void BeginFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
        }
        /// <summary>Start on each enabled behaviour of an active object that has not started yet.</summary>
        public static void RunStart()
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enableSent && !b.started)
                {
                    b.started = true;
                    Registry.Send(b, "Start");
                }
            }
        }
        /// <summary>Sends a message (Update, LateUpdate) to every started, enabled, active behaviour.</summary>
        public static void Run(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enableSent && b.started) Registry.Send(b, message);
            }
        }
        /// <summary>Sends OnApplicationPause(paused) to every awoken behaviour of an active object, as Unity does.</summary>
        public static void Pause(bool paused)
        {
            foreach (Component c in Registry.components.ToArray())
            {
                if (c.awoken && Registry.IsLive(c.gameObject)) Registry.Send(c, "OnApplicationPause", paused);
            }
        }
        /// <summary>Ends the frame: this frame's input becomes the previous frame's.</summary>
        public static void EndFrame() => Input.EndFrame();

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in Registry.components) { if (c is MonoBehaviour b && b.enableSent) list.Add(b); }
            return list;
        }
    }

    internal static class Registry
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static bool loading;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static Component Attach(GameObject go, Component c)
        {
            c.owner = go;
            go.components.Add(c);
            components.Add(c);
            return c;
        }

        /// <summary>In the scene (not a prefab asset), not destroyed, active in hierarchy.</summary>
        internal static bool IsLive(GameObject go)
        {
            if (go.destroyed) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (!t.gameObject.active || t.gameObject.asset) return false;
            }
            return true;
        }

        internal static List<GameObject> SubtreeObjects(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            }
            return list;
        }
        internal static List<Component> Subtree(GameObject root)
        {
            var list = new List<Component>();
            foreach (GameObject go in SubtreeObjects(root)) list.AddRange(go.components);
            return list;
        }

        /// <summary>
        /// Brings messages up to date with each component's state: OnDisable for those no longer
        /// enabled and active; Awake for those newly active; then OnEnable.
        /// </summary>
        internal static void Sync(List<Component> list)
        {
            if (loading) return;
            foreach (Component c in list)
            {
                if (c.enableSent && !(c.IsEnabled && IsLive(c.gameObject)))
                {
                    c.enableSent = false;
                    c.OnDisabled();
                }
            }
            // All Awake calls for the list run before any OnEnable call, whereas Unity calls
            // OnEnable on each behaviour right after that behaviour's own Awake.
            foreach (Component c in list)
            {
                if (!c.awoken && !c.destroyed && IsLive(c.gameObject))
                {
                    c.awoken = true;
                    Send(c, "Awake");
                }
            }
            foreach (Component c in list)
            {
                if (c.awoken && !c.enableSent && !c.destroyed && c.IsEnabled && IsLive(c.gameObject))
                {
                    c.enableSent = true;
                    c.OnEnabled();
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            // Destroying a Transform is silently ignored here, whereas Unity refuses it and
            // reports an error.
            if ((object)obj == null || obj.destroyed || obj.dying || obj is Transform) return;
            obj.dying = true;
            if (obj is GameObject go)
            {
                List<GameObject> gos = SubtreeObjects(go);
                List<Component> list = Subtree(go);
                foreach (GameObject g in gos) g.dying = true;
                Remove(list);
                go.transform.SetParent(null);
                foreach (GameObject g in gos) g.destroyed = true;
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                Remove(new List<Component> { c });
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }
        static void Remove(List<Component> list)
        {
            foreach (Component c in list)
            {
                c.dying = true;
                if (c.enableSent)
                {
                    c.enableSent = false;
                    c.OnDisabled();
                }
            }
            foreach (Component c in list) { if (c.awoken) Send(c, "OnDestroy"); }
            foreach (Component c in list) c.destroyed = true;
            components.RemoveAll(c => c.destroyed);
        }

        /// <summary>Calls a message method by name, any access level, declared on the type or a base.</summary>
        internal static void Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                methods[(type, message)] = method = FindMethod(type, message, args.Length);
            }
            if (method == null) return;
            try
            {
                // The return value is dropped. A Start or other message written as an IEnumerator
                // iterator therefore never runs its body here, while Unity would run it as a
                // coroutine.
                method.Invoke(c, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("Exception: " + e.InnerException);
            }
        }
        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition) return m;
                }
            }
            return null;
        }
    }

    /// <summary>Instantiate: clones a tree with Unity's serialization rules, remapping references inside it.</summary>
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static Object Instantiate(Object original)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(src.transform, null, map, pairs);
            root.transform.localPosition = src.transform.position;
            root.transform.localRotation = src.transform.rotation;
            root.name = src.name + "(Clone)";
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, from.GetType(), map, 0);
            Registry.Sync(Registry.Subtree(root));
            return map[original];
        }

        static GameObject CloneTree(Transform t, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject src = t.gameObject, go = new GameObject(src.name);
            go.active = src.active;
            map[src] = go;
            map[t] = go.transform;
            go.transform.SetParent(parent);
            go.transform.localPosition = t.localPosition;
            go.transform.localRotation = t.localRotation;
            go.transform.localScale = t.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = Registry.Attach(go, (Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in t.children.ToArray()) CloneTree(child, go.transform, map, pairs);
            return go;
        }

        /// <summary>Public fields not [NonSerialized] and [SerializeField] ones, of serializable types.</summary>
        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!CanSerialize(f.FieldType)) continue;
                    f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
                }
            }
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a custom [Serializable] class stays null in the clone. Unity's
            // serializer does not keep null for such classes and would give the clone a new
            // instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                Array from = (Array)value, to = Array.CreateInstance(e, from.Length);
                for (int i = 0; i < from.Length; i++) to.SetValue(Copy(from.GetValue(i), e, map, depth), i);
                return to;
            }
            if (IsList(type))
            {
                Type e = type.GetGenericArguments()[0];
                IList to = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) to.Add(Copy(item, e, map, depth));
                return to;
            }
            if (IsCustom(type))
            {
                // Unity stops serializing nested classes past a small depth.
                if (depth >= 7) return null;
                object copy = type.IsValueType || type.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, type, map, depth + 1);
                return copy;
            }
            return value;
        }

        static bool CanSerialize(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == typeof(Object).Assembly) || IsCustom(t);
        }
        static bool IsElement(Type t) => !t.IsArray && !IsList(t) && CanSerialize(t);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsCustom(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
            && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t);
    }
}
