// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour (coroutines, Invoke),
// the player loop that sends the script messages by reflection (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnBecameVisible/Invisible, OnGUI, OnPostRender, OnDisable,
// OnDestroy, OnLevelWasLoaded),
// deferred destruction, level loading, and EngineHost: the host's entry points (not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && !destroyed && gameObject.activeInHierarchy)
                    PlayerLoop.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal object wait;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal bool done;

        internal bool Ready
        {
            get
            {
                if (lastFrame >= Time.frameCount) return false;
                if (wait is WaitForSeconds) return Time.Reached(resumeAt);
                if (wait is Coroutine) return ((Coroutine)wait).done;
                if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
                return true;
            }
        }

        // Runs the routine up to its next yield; a yielded IEnumerator runs nested.
        internal void Advance()
        {
            lastFrame = Time.frameCount;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e.ToString()); more = false; stack.Clear(); }
                if (!more) { if (stack.Count > 0) stack.Pop(); continue; }
                wait = top.Current;
                if (wait is IEnumerator) { stack.Push((IEnumerator)wait); continue; }
                if (wait is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)wait).seconds;
                return;
            }
            done = true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = PlayerLoop.Find(GetType(), methodName, value != null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Begin((IEnumerator)m.Invoke(this, args), methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { methodName = methodName };
            c.stack.Push(routine);
            c.Advance();
            if (!c.done) routines.Add(c);
            return c;
        }

        public void StopCoroutine(string methodName) { Stop(c => c.methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { Stop(c => c.stack.Contains(routine)); }
        void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in routines.Where(which).ToList()) { c.done = true; routines.Remove(c); }
        }

        public void Invoke(string methodName, float time) { PlayerLoop.invokes.Add(new PlayerLoop.Invocation { target = this, method = methodName, due = Time.time + time }); }
    }

    static class PlayerLoop
    {
        internal class Invocation { public MonoBehaviour target; public string method; public float due; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> laterDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        // Methods of that name with at most one parameter, the most derived class first,
        // private ones and those of base classes too.
        static MethodInfo[] Methods(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!cache.TryGetValue(type, out byName)) cache[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
                byName[name] = found = list.ToArray();
            }
            return found;
        }

        internal static MethodInfo Find(Type type, string name, bool withValue)
        {
            MethodInfo[] ms = Methods(type, name);
            return ms.FirstOrDefault(m => m.GetParameters().Length == (withValue ? 1 : 0)) ?? ms.FirstOrDefault();
        }

        // Calls a message on one behaviour; false when it has no such method.
        internal static bool Call(MonoBehaviour mb, string name, object value = null, bool withValue = false)
        {
            MethodInfo m = Find(mb.GetType(), name, withValue);
            if (m == null) return false;
            object[] args = null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1)
                args = new[] { value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value };
            try
            {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
            catch (ArgumentException e) { Debug.LogError(e.ToString()); }
            return true;
        }

        // SendMessage: every behaviour of an active object, enabled or not.
        internal static bool Send(GameObject go, string name, object value)
        {
            if (go.destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) any |= Call(mb, name, value, value != null);
            return any;
        }

        // A component that comes alive on an active scene object: Awake, then OnEnable.
        internal static void Wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in root.Subtree().ToList())
                if (go.inScene && !go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToList()) Wake(c);
        }

        // Runs a change of active flags or parents, then tells the objects whose state changed.
        internal static void ChangeActive(GameObject root, Action change)
        {
            List<GameObject> sub = root.Subtree().ToList();
            List<bool> before = sub.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < sub.Count; i++)
            {
                GameObject go = sub[i];
                bool now = go.activeInHierarchy;
                if (!go.inScene || go.destroyed || now == before[i]) continue;
                if (now) { foreach (Component c in go.components.ToList()) Wake(c); }
                else foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                    {
                        mb.routines.Clear();
                        if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                    }
            }
        }

        internal static void DestroyLater(Object obj, float when) { laterDestroy.Add(new KeyValuePair<Object, float>(obj, when)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                List<GameObject> sub = go.Subtree().ToList();
                List<MonoBehaviour> mbs = sub.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                foreach (MonoBehaviour mb in mbs) if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                foreach (MonoBehaviour mb in mbs) if (mb.awoken) Call(mb, "OnDestroy");
                Transform p = go.transform.parentT;
                if (p != null) p.children.Remove(go.transform);
                foreach (GameObject g in sub)
                {
                    g.destroyed = true;
                    GameObject.scene.Remove(g);
                    foreach (Component c in g.components) Forget(c);
                }
            }
            else if (comp != null)
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                comp.gameObject.components.Remove(comp);
                Forget(comp);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) mb.routines.Clear();
            invokes.RemoveAll(i => i.target == c);
        }

        static void ForEach(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, message);
        }

        // A renderer is visible while an enabled camera on an active object sees its position; a
        // change is sent to the scripts on its object.
        static void UpdateVisibility()
        {
            List<Camera> cameras = Camera.Live.ToList();
            foreach (Renderer r in GameObject.Live.SelectMany(g => g.components.OfType<Renderer>()).ToList())
            {
                // Only the renderer's position is tested against each camera. Unity judges
                // visibility by the renderer's bounds.
                bool seen = r.enabled && cameras.Any(c => c.Sees(r.transform.position, r.gameObject.layer));
                if (seen == r.isVisible) continue;
                r.isVisible = seen;
                Send(r.gameObject, seen ? "OnBecameVisible" : "OnBecameInvisible", null);
            }
        }

        internal static void Step()
        {
            Time.Advance();
            Input.NextFrame();
            GUI.Drawn.Clear();
            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (!mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
                    {
                        mb.started = any = true;
                        Call(mb, "Start");
                    }
            }
            // FixedUpdate and the physics step run exactly once per frame whenever time runs.
            // Unity runs them as many times (zero or more) as the fixed time step fits into the
            // game time elapsed in that frame.
            if (Time.timeScale > 0)
            {
                ForEach("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            ForEach("Update");
            foreach (Invocation inv in invokes.ToArray())
            {
                if (!Time.Reached(inv.due) || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (!inv.target.destroyed) Call(inv.target, inv.method);
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                foreach (Coroutine c in mb.routines.ToArray())
                    if (!c.done && !mb.destroyed && mb.gameObject.activeInHierarchy && c.Ready)
                    {
                        c.Advance();
                        if (c.done) mb.routines.Remove(c);
                    }
            ForEach("LateUpdate");
            UpdateVisibility();
            // OnGUI is called once per frame here. Unity calls it once for each GUI event, which
            // means at least a layout pass and a repaint pass every frame.
            ForEach("OnGUI");
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                Camera cam = mb.destroyed ? null : mb.GetComponent<Camera>();
                if (cam != null && cam.enabled && mb.started && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnPostRender");
            }
            foreach (KeyValuePair<Object, float> d in laterDestroy.ToArray())
                if (Time.Reached(d.Value)) { laterDestroy.Remove(d); pendingDestroy.Add(d.Key); }
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            Application.FinishLoading();
            behaviours.RemoveAll(b => b.destroyed);
        }

        // Destroys the scene's objects (all of them, or all but those kept on load).
        internal static void ClearScene(bool keepKept)
        {
            foreach (GameObject go in GameObject.scene.ToArray())
                if (!go.destroyed && go.transform.parentT == null && !(keepKept && go.keepOnLoad)) DestroyNow(go);
        }

        // Builds <ScenesFolder>/<name>.xml when it exists.
        internal static void BuildScene(string name)
        {
            string path = Path.Combine(EngineHost.ScenesFolder ?? Path.Combine(Application.dataPath, "Scenes"), name + ".xml");
            if (File.Exists(path)) PrefabLoader.Load(path, true);
        }

        internal static void LevelWasLoaded(int index)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnLevelWasLoaded", index, true);
        }
    }

    // Host-only entry points (not Unity API): the start program and the tests play Unity's part.
    public static class EngineHost
    {
        public static string ScenesFolder { get; set; }
        public static bool QuitRequested { get; internal set; }

        // Resets the engine, sets the data path and opens the first scene (no OnLevelWasLoaded).
        public static void Start(string dataPath, string firstScene)
        {
            PlayerLoop.ClearScene(false);
            PlayerLoop.pendingDestroy.Clear();
            PlayerLoop.laterDestroy.Clear();
            PlayerLoop.invokes.Clear();
            PlayerLoop.behaviours.Clear();
            Physics.Reset();
            GameObject.scene.Clear();
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            Screen.Reset();
            QuitRequested = false;
            Application.Reset(Path.GetFullPath(dataPath));
            Resources.Reset();
            Application.loadedLevelName = firstScene;
            Application.loadedLevel = Application.SceneIndex(firstScene);
            PlayerLoop.BuildScene(firstScene);
        }

        // One frame: Time.deltaTime = 0.02 * timeScale.
        public static void Step() { PlayerLoop.Step(); }

        // Frames covering that many unscaled seconds.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / 0.02f - 1e-3f);
            for (int i = 0; i < frames; i++) Step();
        }
    }
}
