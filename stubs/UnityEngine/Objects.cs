// Stand-in for the Unity engine: objects, game objects, components, behaviours and transforms.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed, dying;
        string objectName = "";

        /// <summary>
        /// Reading or setting the name of a destroyed object works here, unlike Unity, which throws
        /// a MissingReferenceException for a destroyed object.
        /// </summary>
        public string name
        {
            get { return this is Component c ? c.gameObject.objectName : objectName; }
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Destruction takes effect at once in this stub, unlike Unity's Destroy, which waits until
        /// the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => Registry.Destroy(obj);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original);
        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }
        /// <summary>Active scene objects only; the array's element type is the requested type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            if (type == typeof(GameObject))
                foreach (GameObject go in Registry.objects) { if (Registry.IsLive(go)) found.Add(go); }
            else
                foreach (Component c in Registry.components) { if (type.IsInstanceOfType(c) && Registry.IsLive(c.gameObject)) found.Add(c); }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, asset;

        public GameObject(string name)
        {
            this.name = name;
            Registry.objects.Add(this);
            Registry.Attach(this, new Transform());
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public Animation animation => GetComponent<Animation>();
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get { for (Transform t = transform; t != null; t = t.parent) { if (!t.gameObject.active) return false; } return true; }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Registry.Sync(Registry.Subtree(this));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Registry.Attach(this, (Component)Activator.CreateInstance(type, true));
            c.OnAdded();
            Registry.Sync(new List<Component> { c });
            return c;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }
        /// <summary>Depth first from this object; inactive objects are skipped.</summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            var found = new List<T>();
            if (activeInHierarchy) Collect(transform, found);
            return found.ToArray();
        }
        static void Collect<T>(Transform t, List<T> found) where T : Component
        {
            foreach (Component c in t.gameObject.components) { if (c is T tc) found.Add(tc); }
            foreach (Transform child in t.children) { if (child.gameObject.active) Collect(child, found); }
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, enableSent, started;
        internal virtual bool IsEnabled => true;
        internal virtual void OnAdded() { }
        internal virtual void OnEnabled() { }
        internal virtual void OnDisabled() { }

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public Animation animation => owner.animation;
        public T GetComponent<T>() where T : Component => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => owner.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal override bool IsEnabled => m_Enabled;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Registry.Sync(new List<Component> { this });
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void OnEnabled() => Registry.Send(this, "OnEnable");
        internal override void OnDisabled() => Registry.Send(this, "OnDisable");
    }

    public class Transform : Component
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform() { }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        /// <summary>Setting keeps the world position, rotation and scale, as Unity does.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParent(value);
                position = p;
                rotation = r;
                localScl = value == null ? s : Div(s, value.lossyScale);
                Registry.Sync(Registry.Subtree(gameObject));
            }
        }
        internal void SetParent(Transform p)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null) p.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        }
        internal Vector3 InverseTransformVector(Vector3 d)
        {
            if (parentTransform != null) d = parentTransform.InverseTransformVector(d);
            return Div(Quaternion.Inverse(localRot) * d, localScl);
        }
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }
}
