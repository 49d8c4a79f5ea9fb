// Stand-in for the Unity engine (UnityEngine): the engine's components and assets as plain holders
// of what the scripts set — Camera (with the real projection math of WorldToScreenPoint and
// friends), Rigidbody, colliders, Collision/ContactPoint (made by Physics.cs, settable for tests),
// CharacterController (Move moves the transform), renderers and Material, Texture2D (pixels,
// EncodeToPNG writing a real PNG), audio, ParticleSystem, Animation/AnimationState. No rendering
// or sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Most members only store what scripts assign; the behaviour that remains is Camera's
    /// projection from its transform and the Screen size, Renderer's copy of its materials on the
    /// first read of material or materials, and Animation's states, built once from clips on first
    /// access, so later changes to clips are not seen.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }
    public enum CollisionFlags { None = 0, Below = 4 }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public Rect rect = new Rect(0, 0, 1, 1);
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public float far { get { return farClipPlane; } set { farClipPlane = value; } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        float aspect { get { return pixelWidth / pixelHeight; } }

        internal static IEnumerable<Camera> Live
        {
            get { return GameObject.Live.Select(g => g.GetComponent<Camera>()).Where(c => c != null && c.enabled); }
        }
        public static Camera main { get { return Live.FirstOrDefault(c => c.gameObject.tag == "MainCamera"); } }
        public static Camera mainCamera { get { return main; } }

        // Camera space: x right, y up, z forward from the camera.
        Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic)
                return new Vector3(c.x / (orthographicSize * aspect) * 0.5f + 0.5f, c.y / orthographicSize * 0.5f + 0.5f, c.z);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(c.x / (c.z * t * aspect) * 0.5f + 0.5f, c.y / (c.z * t) * 0.5f + 0.5f, c.z);
        }
        // Whether the camera renders that layer and the point lies in its view, between its clip planes.
        internal bool Sees(Vector3 p, int layer)
        {
            Vector3 v = WorldToViewportPoint(p);
            return (cullingMask & (1 << layer)) != 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1 && v.z >= nearClipPlane && v.z <= farClipPlane;
        }
        // Pixels from the bottom left of the screen; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, maxAngularVelocity = 7f;
        public bool isKinematic;
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }
    public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
    public class MeshCollider : Collider { }

    // Move moves the transform (no collisions); isGrounded is settable by tests, true by default.
    public class CharacterController : Collider
    {
        public bool isGrounded { get; set; } = true;
        public Vector3 velocity { get; private set; }
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider;
        }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    // What the physics hands to OnCollisionEnter; tests may fill it in.
    public class Collision
    {
        public Vector3 relativeVelocity { get; set; }
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a new shader for any name, while Unity returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Material() { }
        /// <summary>
        /// The shader argument is ignored; Unity's material takes that shader.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            name = source.name;
            props = new Dictionary<string, object>(source.props);
        }
        object Get(string p, object otherwise) { object v; return props.TryGetValue(p, out v) ? v : otherwise; }
        public void SetFloat(string p, float v) { props[p] = v; }
        public float GetFloat(string p) { return (float)Get(p, 0f); }
        public Color color { get { return (Color)Get("_Color", Color.white); } set { props["_Color"] = value; } }
        public Texture mainTexture { get { return (Texture)Get("_MainTex", null); } set { props["_MainTex"] = value; } }
    }

    // Renderers share their materials until `material(s)` is read, which makes own copies, as in
    // the engine. isVisible is kept by the player loop, once a frame.
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        [NonSerialized] bool own;
        public bool enabled { get; set; } = true;
        public bool isVisible { get; internal set; }

        void Own()
        {
            if (own) return;
            mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            own = true;
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); own = false; } }
        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { if (mats.Length == 0) mats = new Material[1]; else mats = (Material[])mats.Clone(); mats[0] = value; }
        }
        public Material[] materials { get { Own(); return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); own = true; } }
        public Material material { get { Own(); return sharedMaterial; } set { sharedMaterial = value; own = true; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
        Color[] Pixels { get { if (pixels == null || pixels.Length != width * height) pixels = new Color[width * height]; return pixels; } }
        public Color GetPixel(int x, int y) { return Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
        /// <summary>
        /// Does nothing here; in Unity it uploads the pixels set since the last call to the
        /// graphics card.
        /// </summary>
        public void Apply() { }

        // Reads the screen, which nothing draws on: opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int row = height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = Pixels[row * width + x];
                    raw.WriteByte(Byte(c.r)); raw.WriteByte(Byte(c.g)); raw.WriteByte(Byte(c.b)); raw.WriteByte(Byte(c.a));
                }
            }
            byte[] data = raw.ToArray();
            MemoryStream z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (DeflateStream d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(data, 0, data.Length);
            WriteInt(z, Adler32(data));
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            MemoryStream ihdr = new MemoryStream();
            WriteInt(ihdr, (uint)width); WriteInt(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5); // 8-bit RGBA
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte Byte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
        static void WriteInt(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            return (b << 16) | a;
        }
        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteInt(s, (uint)data.Length);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(s, crc ^ 0xFFFFFFFF);
        }
    }

    public class Font : Object { }
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Nothing is heard, and isPlaying stays true until Stop, whereas Unity clears it when a
        /// non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour { }

    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No particles are emitted, and isPlaying stays true until Stop.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class AnimationState
    {
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    // The clips of an Animation are given by name in its `clips` field (in a prefab:
    // clips="walking;idle"), each "name" or "name:seconds" for its length (1 s by default). Playing
    // only sets the states' flags and weights; nothing is animated.
    public class Animation : Behaviour, IEnumerable
    {
        public string[] clips = new string[0];
        WrapMode wrap;
        [NonSerialized] List<AnimationState> states;

        List<AnimationState> States
        {
            get
            {
                if (states == null)
                    states = clips.Select(c => c.Split(':')).Select(p => new AnimationState
                    {
                        name = p[0].Trim(),
                        wrapMode = wrap,
                        length = p.Length > 1 ? float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture) : 1f
                    }).ToList();
                return states;
            }
        }
        public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }
        public WrapMode wrapMode { get { return wrap; } set { wrap = value; foreach (AnimationState s in States) s.wrapMode = value; } }
        public bool isPlaying { get { return States.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            // Unlike Unity's default, which stops only the other animations in the same layer,
            // every other state is stopped whatever its layer.
            foreach (AnimationState o in States)
                if (o != s) { o.enabled = false; o.weight = 0; }
            s.enabled = true;
            s.weight = 1f;
            s.time = 0;
            return true;
        }
        /// <summary>
        /// Switches at once like Play, ignoring fadeLength; Unity fades the weights over that time.
        /// </summary>
        public void CrossFade(string name, float fadeLength = 0.3f) { Play(name); }
        public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState s = this[name];
            if (s == null) return;
            // The weight is set at once rather than faded over fadeLength as in Unity.
            s.weight = targetWeight;
            s.enabled = targetWeight > 0;
        }
        public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
        /// <summary>
        /// Both do nothing here; in Unity SyncLayer keeps a layer's animations in step and Sample
        /// applies the current states to the object.
        /// </summary>
        public void SyncLayer(int layer) { }
        public void Sample() { }
        public void Rewind() { foreach (AnimationState s in States) s.time = 0; }
    }
}
