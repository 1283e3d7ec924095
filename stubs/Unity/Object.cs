// Stand-in for UnityEngine (Unity engine): Object, the base of everything the engine owns: lifetime, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal bool destroyed;
        internal int instanceId = ++nextId;
        string objName = "";
        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags;

        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => instanceId;
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Instantiate ----
        public static Object Instantiate(Object original, Transform parent) => Clone(original, null, null, parent);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation, null);

        static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Objects that are neither GameObjects nor components get a shallow
                // MemberwiseClone, so arrays, lists and other references stay shared with the
                // original. Unity instead copies their serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Value is Component c && !(c is Transform)) Remap(c, c.GetType(), map);
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) t.position = pos.Value;
            if (rot.HasValue) t.rotation = rot.Value;
            clone.HierarchyActivated();
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag; go.layer = src.layer; go.activeSelfField = src.activeSelf; go.hideFlags = src.hideFlags;
            map[src] = go;
            foreach (var c in src.components)
            {
                Component nc;
                if (c is Transform st)
                {
                    nc = go.transform;
                    go.transform.localPosition = st.localPosition; go.transform.localRotation = st.localRotation; go.transform.localScale = st.localScale;
                }
                else
                {
                    // MemberwiseClone copies every field, including private fields without
                    // SerializeField. Unity does not serialize those fields, so its Instantiate
                    // does not copy them.
                    nc = (Component)c.MemberwiseClone();
                    nc.instanceId = ++nextId;
                    nc.ResetForClone(go);
                    go.components.Add(nc);
                    Engine.Register(nc);
                }
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        // Re-point references into the source hierarchy at their clones; deep-copy [Serializable] plain classes.
        static void Remap(object obj, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object v = f.GetValue(obj);
                    object nv = RemapValue(v, map, 0);
                    if (!ReferenceEquals(v, nv)) f.SetValue(obj, nv);
                }
        }

        static object RemapValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 8) return v;
            if (v is Object u) return map.TryGetValue(u, out var m) ? m : v;
            Type vt = v.GetType();
            if (v is Array arr && arr.Rank == 1)
            {
                var na = (Array)arr.Clone();
                if (!vt.GetElementType().IsPrimitive)
                    for (int i = 0; i < na.Length; i++) na.SetValue(RemapValue(na.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)v) nl.Add(RemapValue(e, map, depth + 1));
                return nl;
            }
            if (IsSerializableClass(vt))
            {
                object copy = vt.IsValueType ? v : CloneSerializable(v);
                Remap(copy, vt, map);
                return copy;
            }
            return v;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object CloneSerializable(object v) => memberwiseClone.Invoke(v, null);
        static bool IsSerializableClass(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
            && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && t.Namespace != "System" && !(t.Namespace ?? "").StartsWith("System.");

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here and any live object is destroyed, whereas Unity
        /// refuses to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type)
        {
            if (type == typeof(GameObject))
                return Engine.gameObjects.Where(g => !g.destroyed && g.activeInHierarchy).ToArray();
            return Engine.components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToArray();
        }
    }
}
