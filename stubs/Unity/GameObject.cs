// Stand-in for UnityEngine (Unity engine): GameObject: components, activation, tags, find, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws a UnityException when a tag not
        /// defined in the Tag Manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity reports an error and keeps the old layer for a value
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            Engine.Register(this);
            Engine.Register(transform);
        }

        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfField || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) HierarchyActivated(); else HierarchyDeactivated();
        }

        // Awake / OnEnable on everything in this subtree that is now active.
        internal void HierarchyActivated()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (!c.destroyed && activeInHierarchy) c.OnHierarchyActive();
            foreach (var t in transform.children.ToArray())
                if (t.gameObject.activeSelfField) t.gameObject.HierarchyActivated();
        }
        internal void HierarchyDeactivated()
        {
            foreach (var c in components.ToArray()) c.OnHierarchyInactive();
            foreach (var t in transform.children.ToArray()) t.gameObject.HierarchyDeactivated();
        }

        public bool CompareTag(string t) => tag == t;

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Engine.Register(c);
            if (activeInHierarchy) c.OnHierarchyActive();
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var t in transform.children.ToArray())
                foreach (var g in t.gameObject.Subtree(includeInactive)) yield return g;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Subtree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Subtree(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(type) is Component c) return c;
            return null;
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in Subtree(false).ToList()) any |= g.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        bool Deliver(string methodName, object value)
        {
            bool any = false;
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour mb)) continue;
                MethodInfo m = Engine.FindMessage(c.GetType(), methodName, value != null);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                Engine.Call(mb, m, ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            return any;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var g in Engine.gameObjects.ToArray())
            {
                if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy || rootOnly && g.transform.parent != null) continue;
                if (parts.Length == 1) return g;
                Transform t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from
        /// FindGameObjectWithTag; Unity throws a UnityException for an undefined tag in both.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.gameObjects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) HierarchyDeactivated();
            DestroyTree();
            transform.parent?.children.Remove(transform);
        }
        void DestroyTree()
        {
            foreach (var t in transform.children.ToArray()) t.gameObject.DestroyTree();
            foreach (var c in components.ToArray()) c.DestroyComponent();
            destroyed = true;
        }
    }
}
