// Stand-in for the Unity engine (UnityEngine): Object (names, instance ids, destroyed objects
// equal to null, deferred Destroy, DontDestroyOnLoad, Instantiate of whole hierarchies, the
// FindObjectsOfType queries), the script attributes and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        [NonSerialized] int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return id; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Destroy waits for the end of the frame (or `t` seconds), as in the engine.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (t > 0) PlayerLoop.DestroyLater(obj, Time.time + t);
            else PlayerLoop.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            // Any object's root is marked here, so calling this on a child keeps the child's whole
            // hierarchy. Unity applies DontDestroyOnLoad only to root objects and only warns when
            // it is called on a child.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject) return Cloner.Clone((GameObject)original, null, null);
            if (original is Component)
            {
                Component c = (Component)original;
                GameObject copy = Cloner.Clone(c.gameObject, null, null);
                return copy.components[c.gameObject.components.IndexOf(c)];
            }
            Object o = (Object)original.MemberwiseClone();
            o.destroyed = false;
            o.id = ++lastId;
            o.name = original.name + "(Clone)";
            return o;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject go = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (go == null) return Instantiate(original);
            GameObject copy = Cloner.Clone(go, position, rotation);
            return original is Component ? (Object)copy.components[go.components.IndexOf((Component)original)] : copy;
        }

        // Components (and GameObjects) of active scene objects, as an array of the asked type.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.scene)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            Array a = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
            return (Object[])a;
        }
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }

    // Instantiate: copies a hierarchy, its components and their field values; references that
    // point inside the copied hierarchy are turned to the copies.
    static class Cloner
    {
        public static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = CopyObjects(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) PlayerLoop.Activate(copy);
            return copy;
        }

        static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeFlag = src.activeFlag;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.children.ToArray())
                if (!child.gameObject.destroyed) CopyObjects(child.gameObject, t, map);
            return go;
        }

        // Every instance field below Component (private too) is copied, except [NonSerialized] and
        // readonly ones and delegates. Arrays and lists become new ones; another object of a plain
        // class is shared, unless the copy's initializer already made its own.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type type = src.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without [SerializeField] are copied too. Unity's Instantiate
                    // copies only serialized fields (public ones or those marked [SerializeField])
                    // and leaves the rest as the new object's initializers set them.
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(src), own = f.GetValue(dst);
                    // An object of a plain class is either shared with the original or left as the
                    // copy's initializer made it. Unity instead gives the copy its own copy of a
                    // field whose type is a [Serializable] class.
                    if (own != null && !(own is Object) && !(own is string) && !(own is IList) && !own.GetType().IsValueType) continue;
                    f.SetValue(dst, Repoint(value, map));
                }
        }

        static object Repoint(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value == null) return null;
            if (value is Object && map.TryGetValue(value, out mapped)) return mapped;
            if (value is Array)
            {
                Array a = (Array)((Array)value).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Repoint(a.GetValue(i), map), i);
                return a;
            }
            if (value is IList && value.GetType().IsGenericType)
            {
                IList l = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in (IList)value) l.Add(Repoint(e, map));
                return l;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class SerializeField : Attribute { }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
