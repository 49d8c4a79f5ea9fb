// Stand-in for the Unity engine (UnityEngine): Resources.Load from <dataPath>/Resources and the
// XML prefab and scene files (DESIGN.md, "Prefab and scene files"). `.prefab` gives a template
// GameObject (not in the scene, no messages), `.txt`/`.xml`/`.bytes` a TextAsset, `.png` a
// Texture2D sized from its header, any other file a blank object of the asked type; a rooted path
// (a file outside Resources) gives null, as in the engine.
//
// XML: <GameObject name tag layer active position rotation scale> (local values; rotation as
// Euler angles, or 4 numbers for a quaternion; layer a number or a layer name) holding
// <Component type="..." field="value" .../> and child <GameObject> elements. A scene file's root
// may instead be any other element (e.g. <Scene>) whose GameObject children are the roots.
// Values: numbers (invariant), booleans, enum names, strings, vectors/quaternions/colours/rects
// as space-separated numbers, "@Path/To/Child" for an object of this file ("@" or "@." the root;
// in a scene the path starts with a root's name), "res:Path" for a resource, lists and arrays
// separated by ";", and for an asset type (Material, Texture...) a plain name makes a blank one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() { }
        // As the engine's later versions have it: tests make behaviour-tree texts with it.
        public TextAsset(string text) { bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        public byte[] bytes { get; internal set; }
        public string text { get { return new StreamReader(new MemoryStream(bytes), true).ReadToEnd(); } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            Object found;
            if (cache.TryGetValue(key, out found) && found != null) return found;
            if (Path.IsPathRooted(path)) return null;
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            found = null;
            foreach (string f in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == file).OrderBy(f => f))
            {
                Object o = LoadFile(f, type);
                if (o != null && type.IsInstanceOfType(o)) { found = o; break; }
            }
            cache[key] = found;
            return found;
        }

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object o;
            if (ext == ".prefab")
            {
                GameObject go;
                if (!templates.TryGetValue(file, out go) || go == null) templates[file] = go = PrefabLoader.Load(file, false);
                o = typeof(Component).IsAssignableFrom(type) ? (Object)go.GetComponent(type) : go;
            }
            else if (ext == ".txt" || ext == ".xml" || ext == ".bytes") o = new TextAsset { bytes = File.ReadAllBytes(file) };
            else if (ext == ".png")
            {
                // Only the width and height are read here, as big-endian numbers at bytes 16 and
                // 20 of the header; no pixel data is taken from the file, while Unity imports the
                // whole image.
                byte[] h = new byte[24];
                using (FileStream s = File.OpenRead(file)) s.Read(h, 0, 24);
                o = new Texture2D(BigEndian(h, 16), BigEndian(h, 20));
            }
            else
            {
                // Audio clips, fonts, materials and other non-text files come back as blank
                // objects carrying only their name, while Unity gives the imported asset with its
                // data.
                Type t = type == typeof(Object) ? ByExtension(ext) : type == typeof(Texture) ? typeof(Texture2D) : type;
                if (t.IsAbstract || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
                o = (Object)Activator.CreateInstance(t, true);
            }
            if (o != null && !(o is Component)) o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        static Type ByExtension(string ext)
        {
            switch (ext)
            {
                case ".wav": case ".ogg": case ".mp3": case ".aif": return typeof(AudioClip);
                case ".ttf": case ".otf": case ".fontsettings": return typeof(Font);
                case ".mat": return typeof(Material);
                case ".physicmaterial": return typeof(PhysicMaterial);
                case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".tif": return typeof(Texture2D);
                default: return typeof(Object);
            }
        }

        static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

        /// <summary>
        /// Here the operation comes back already done, with progress 1, and nothing is unloaded; in
        /// Unity it runs asynchronously and unloads assets that nothing still references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

        internal static void Reset() { cache.Clear(); templates.Clear(); }

        // A type by name (full or simple) from every loaded assembly, UnityEngine's too.
        internal static Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            for (int pass = 0; pass < 2 && t == null; pass++)
            {
                Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
                if (pass == 1) // an assembly not loaded yet: those the loaded ones refer to
                    foreach (AssemblyName n in loaded.SelectMany(a => a.GetReferencedAssemblies()).ToList())
                        try { Assembly.Load(n); } catch (IOException) { }
                t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                    .Where(x => typeof(Component).IsAssignableFrom(x)).FirstOrDefault(x => x.FullName == name || x.Name == name);
            }
            if (t != null) types[name] = t;
            return t;
        }

        static Type[] Types(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
        }
    }

    // Builds the objects of an XML prefab (a template) or scene file (in the scene, woken up).
    static class PrefabLoader
    {
        internal static GameObject Load(string file, bool inScene)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement top = doc.DocumentElement;
            List<KeyValuePair<XmlElement, Component>> pending = new List<KeyValuePair<XmlElement, Component>>();
            List<GameObject> roots = new List<GameObject>();
            IEnumerable<XmlElement> rootElements = top.Name == "GameObject" ? new[] { top } : top.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "GameObject");
            foreach (XmlElement e in rootElements) roots.Add(Build(e, null, inScene, pending));
            Ctx ctx = new Ctx { roots = roots, single = top.Name == "GameObject", file = file };
            foreach (KeyValuePair<XmlElement, Component> p in pending)
                foreach (XmlAttribute a in p.Key.Attributes)
                    if (a.Name != "type") Set(p.Value, a.Name, a.Value, ctx);
            if (inScene) foreach (GameObject r in roots) if (r.activeInHierarchy) PlayerLoop.Activate(r);
            return roots.FirstOrDefault();
        }

        static GameObject Build(XmlElement e, Transform parent, bool inScene, List<KeyValuePair<XmlElement, Component>> pending)
        {
            GameObject go = new GameObject(e.GetAttribute("name"), inScene);
            Transform t = go.transform;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            if (e.HasAttribute("tag")) go.tag = e.GetAttribute("tag");
            if (e.HasAttribute("layer"))
            {
                int layer;
                string l = e.GetAttribute("layer");
                go.layer = int.TryParse(l, out layer) ? layer : LayerMask.NameToLayer(l);
            }
            if (e.HasAttribute("active")) go.activeFlag = bool.Parse(e.GetAttribute("active"));
            if (e.HasAttribute("position")) t.localPosition = (Vector3)Parse(typeof(Vector3), e.GetAttribute("position"), null);
            if (e.HasAttribute("rotation")) t.localRotation = (Quaternion)Parse(typeof(Quaternion), e.GetAttribute("rotation"), null);
            if (e.HasAttribute("scale")) t.localScale = (Vector3)Parse(typeof(Vector3), e.GetAttribute("scale"), null);
            foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
            {
                if (c.Name == "GameObject") Build(c, t, inScene, pending);
                else if (c.Name == "Component")
                {
                    string typeName = c.GetAttribute("type");
                    Type type = Resources.FindType(typeName);
                    if (type == null) { Debug.LogError("Prefab: no component type '" + typeName + "'"); continue; }
                    Component comp = type == typeof(Transform) ? t : go.Attach(type, false);
                    pending.Add(new KeyValuePair<XmlElement, Component>(c, comp));
                }
            }
            return go;
        }

        static void Set(Component comp, string member, string text, Ctx ctx)
        {
            Type type = comp.GetType();
            FieldInfo f = type.GetField(member, BindingFlags.Instance | BindingFlags.Public);
            PropertyInfo p = f == null ? type.GetProperty(member, BindingFlags.Instance | BindingFlags.Public) : null;
            try
            {
                if (f != null) f.SetValue(comp, Parse(f.FieldType, text, ctx));
                else if (p != null && p.CanWrite) p.SetValue(comp, Parse(p.PropertyType, text, ctx), null);
                else Debug.LogError(ctx.file + ": " + type.Name + " has no field or property '" + member + "'");
            }
            catch (Exception ex) { Debug.LogError(ctx.file + ": " + type.Name + "." + member + " = '" + text + "': " + ex.Message); }
        }

        static float[] Numbers(string text)
        {
            return text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        static object Parse(Type type, string text, Ctx ctx)
        {
            if (type == typeof(string)) return text;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                object[] items = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Parse(et, s.Trim(), ctx)).ToArray();
                if (type.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Length);
                    for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                    return a;
                }
                IList l = (IList)Activator.CreateInstance(type);
                foreach (object o in items) l.Add(o);
                return l;
            }
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            float[] n;
            if (type == typeof(Vector2)) { n = Numbers(text); return new Vector2(n[0], n[1]); }
            if (type == typeof(Vector3)) { n = Numbers(text); return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0); }
            if (type == typeof(Quaternion)) { n = Numbers(text); return n.Length == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(n[0], n[1], n[2]); }
            if (type == typeof(Color)) { n = Numbers(text); return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f); }
            if (type == typeof(Rect)) { n = Numbers(text); return new Rect(n[0], n[1], n[2], n[3]); }
            if (type == typeof(LayerMask)) return (LayerMask)int.Parse(text, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (text.StartsWith("@")) return Reference(type, text.Substring(1), ctx);
                if (text.StartsWith("res:"))
                {
                    bool part = typeof(Component).IsAssignableFrom(type);
                    Object o = Resources.Load(text.Substring(4), part ? typeof(GameObject) : type);
                    if (o == null) Debug.LogError(ctx.file + ": no resource '" + text + "'");
                    return part && o != null ? ((GameObject)o).GetComponent(type) : o;
                }
                Object blank = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
                blank.name = text;
                return blank;
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        class Ctx { public List<GameObject> roots; public bool single; public string file; }

        // "@a/b": below the prefab's root, or in a scene from the root named "a".
        static object Reference(Type type, string path, Ctx ctx)
        {
            Transform t = ctx.roots[0].transform;
            string file = ctx.file;
            if (path != "" && path != "." && ctx.single) t = t.Find(path);
            else if (path != "" && path != ".")
            {
                string[] parts = path.Split(new[] { '/' }, 2);
                GameObject root = ctx.roots.FirstOrDefault(r => r.name == parts[0]);
                t = root == null ? null : parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
            }
            if (t == null) { Debug.LogError(file + ": no object '@" + path + "'"); return null; }
            if (type == typeof(GameObject)) return t.gameObject;
            Component c = t.GetComponent(type);
            if (c == null) Debug.LogError(file + ": '@" + path + "' has no " + type.Name);
            return c;
        }
    }
}
