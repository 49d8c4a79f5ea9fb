// Stand-in for the Unity engine (UnityEngine): GameObject and Component — components by type,
// active state (a child is active in the hierarchy only when its parents are), tags and layers,
// the old shortcut properties (rigidbody, collider, animation, camera...), messages, and the
// scene queries Find/FindWithTag/FindGameObjectsWithTag over active scene objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live object of the scene, children too, in creation order (templates are not here).
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true, inScene, keepOnLoad;
        readonly Transform t;

        public GameObject() : this("New Game Object", true) { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            t = new Transform();
            t.gameObject = this;
            components.Add(t);
            if (inScene) scene.Add(this);
        }

        public Transform transform { get { return t; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity logs an error for a layer outside 0 to 31 and does
        /// not set it.
        /// </summary>
        public int layer { get; set; }

        public bool activeInHierarchy
        {
            get { return activeFlag && (t.parentT == null || t.parentT.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { PlayerLoop.ChangeActive(this, () => activeFlag = value); } }
        public void SetActiveRecursively(bool state)
        {
            PlayerLoop.ChangeActive(this, () => { foreach (GameObject go in Subtree()) go.activeFlag = state; });
        }

        // This object and all below it, parents before children.
        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform c in t.children.ToArray())
                foreach (GameObject g in c.gameObject.Subtree()) yield return g;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        public Component GetComponentInChildren(Type type)
        {
            foreach (GameObject go in Subtree())
                if (go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null) return c;
                }
            return null;
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Subtree().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        }


        // Adds the component after those its [RequireComponent] asks for; woken when asked.
        internal Component Attach(Type type, bool wake)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) Attach(req, wake);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (wake) PlayerLoop.Wake(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)Attach(typeof(T), inScene && activeInHierarchy); }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!PlayerLoop.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal static IEnumerable<GameObject> Live { get { return scene.Where(g => !g.destroyed && g.activeInHierarchy); } }

        // A name, or a path "A/B/..." from any object A ("/A/..." from a root object A).
        public static GameObject Find(string name)
        {
            if (!name.Contains("/")) return Live.FirstOrDefault(g => g.name == name);
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject root in Live.Where(g => g.name == parts[0] && (!fromRoot || g.t.parentT == null)))
            {
                Transform found = root.t.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined just matches no object and gives null here, unlike Unity,
        /// which throws for an undefined tag. FindGameObjectsWithTag likewise gives an empty array
        /// instead of throwing.
        /// </summary>
        public static GameObject FindWithTag(string tag) { return Live.FirstOrDefault(g => g.tag == tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Live.Where(g => g.tag == tag).ToArray(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
        public Collider collider { get { return gameObject.collider; } }
        public Animation animation { get { return gameObject.animation; } }
        public Camera camera { get { return gameObject.camera; } }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return gameObject.GetComponent(type); }
        public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
    }
}
