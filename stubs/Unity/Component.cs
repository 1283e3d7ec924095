// Stand-in for UnityEngine (Unity engine): Component, Behaviour, MonoBehaviour (messages, coroutines), ScriptableObject.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }

        internal void Attach(GameObject g) { go = g; }
        internal virtual void ResetForClone(GameObject g) { go = g; destroyed = false; }
        internal virtual void OnHierarchyActive() { }
        internal virtual void OnHierarchyInactive() { }
        internal virtual void DestroyComponent() { destroyed = true; }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            OnHierarchyInactive();
            DestroyComponent();
            go.components.Remove(this);
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        /// <summary>
        /// Only this overload exists here; Unity also has BroadcastMessage overloads that pass a
        /// parameter value to the receivers.
        /// </summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; OnEnabledChanged(); }
        }
        internal virtual void OnEnabledChanged() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        internal override void ResetForClone(GameObject g) { base.ResetForClone(g); awoken = live = started = false; }

        internal override void OnHierarchyActive()
        {
            if (!awoken) { awoken = true; Engine.Message(this, "Awake"); }
            if (enabled && !live && !destroyed && gameObject.activeInHierarchy) { live = true; Engine.Message(this, "OnEnable"); }
        }
        internal override void OnHierarchyInactive()
        {
            if (live) { live = false; Engine.Message(this, "OnDisable"); }
            Engine.StopCoroutines(this, c => true);
        }
        internal override void OnEnabledChanged()
        {
            if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
            if (enabled && !live) { live = true; Engine.Message(this, "OnEnable"); }
            else if (!enabled && live) { live = false; Engine.Message(this, "OnDisable"); }
        }
        internal override void DestroyComponent()
        {
            if (awoken) Engine.Message(this, "OnDestroy");
            Engine.StopCoroutines(this, c => true);
            base.DestroyComponent();
        }

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMessage(GetType(), methodName, value != null);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutine(routine, methodName);
        }
        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine, methodName);
        }
        /// <summary>
        /// Stopping works only by method name here; Unity can also stop a coroutine by its
        /// Coroutine or IEnumerator.
        /// </summary>
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.method == methodName);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Message(so, "Awake");
            Engine.Message(so, "OnEnable");
            return so;
        }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            Engine.Message(this, "OnDisable");
            Engine.Message(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
