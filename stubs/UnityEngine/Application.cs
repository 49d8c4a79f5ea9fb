// Stand-in for the Unity engine (UnityEngine): Application (levels by name and build index, async
// loads, quit, paths, platform, language), Time, Screen, QualitySettings, RenderSettings,
// LayerMask with the layer names, the layers that don't collide and the scene order of
// ProjectSettings/ProjectSettings.txt (lines "layer 8 NGUI", "ignore NGUI Default", "scene Menu"), Input fed by the host, and Debug printing to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Reset fills the scene list and layer table that level loads and layer lookups use, so a load
    /// asked for before it finds no scene and logs an error; a requested load only takes effect
    /// when FinishLoading is called, and a button press only shows in GetButtonDown after
    /// NextFrame.
    /// </summary>
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7, LinuxPlayer = 13, FlashPlayer = 15 }
    // The languages the game tells apart; any other is Unknown.
    public enum SystemLanguage { English = 10, French = 14, German = 15, Polish = 27, Spanish = 34, Unknown = 40 }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class Application
    {
        static List<string> scenes = new List<string>();
        static Dictionary<int, string> layers = new Dictionary<int, string>();
        // Pairs of layer names whose colliders never meet ("ignore NGUI Default"), both ways round.
        internal static HashSet<string> ignoredLayers = new HashSet<string>();
        static string pendingName;
        static int pendingIndex, pendingFrames;
        static AsyncOperation pendingOp;

        public static string dataPath { get; private set; }
        public static string persistentDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Simbus12"); }
        }
        public static int loadedLevel { get; internal set; }
        public static string loadedLevelName { get; internal set; }
        public static bool isLoadingLevel { get { return pendingName != null; } }
        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT: return RuntimePlatform.WindowsPlayer;
                    case PlatformID.MacOSX: return RuntimePlatform.OSXPlayer;
                    default: return Directory.Exists("/System/Library") ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
                }
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                string english = CultureInfo.CurrentUICulture.EnglishName;
                foreach (SystemLanguage l in Enum.GetValues(typeof(SystemLanguage)))
                    if (english.StartsWith(l.ToString(), StringComparison.Ordinal)) return l;
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only raises a flag for the host; Unity's Quit closes the player itself.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }

        public static void LoadLevel(int index) { Begin(index, 0); }
        public static void LoadLevel(string name) { Begin(SceneIndex(name), 0); }
        public static AsyncOperation LoadLevelAsync(int index) { return Begin(index, 3); }
        public static AsyncOperation LoadLevelAsync(string name) { return Begin(SceneIndex(name), 3); }

        // The load happens at the end of the frame; an async one after a few frames of progress.
        static AsyncOperation Begin(int index, int frames)
        {
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            pendingName = scenes[index];
            pendingIndex = index;
            pendingFrames = frames;
            pendingOp = new AsyncOperation();
            return pendingOp;
        }

        internal static void FinishLoading()
        {
            if (pendingName == null) return;
            // Unlike Unity, where an async load takes as long as the scene needs, here it always
            // completes on the fourth FinishLoading call: progress reads 0.3, 0.6, 0.9, then 1
            // with isDone set; a plain LoadLevel completes on the first call.
            if (pendingFrames-- > 0) { pendingOp.progress = Math.Min(0.9f, pendingOp.progress + 0.3f); return; }
            string name = pendingName;
            int index = pendingIndex;
            AsyncOperation op = pendingOp;
            pendingName = null;
            PlayerLoop.ClearScene(true);
            loadedLevel = index;
            loadedLevelName = name;
            PlayerLoop.BuildScene(name);
            op.progress = 1f;
            op.isDone = true;
            PlayerLoop.LevelWasLoaded(index);
        }

        internal static int SceneIndex(string name) { return scenes.IndexOf(name); }
        internal static int NameToLayer(string name) { return layers.Where(l => l.Value == name).Select(l => l.Key).DefaultIfEmpty(-1).First(); }
        internal static string LayerToName(int layer) { string n; return layers.TryGetValue(layer, out n) ? n : ""; }

        internal static void Reset(string data)
        {
            dataPath = data;
            pendingName = null;
            targetFrameRate = -1;
            scenes = new List<string>();
            ignoredLayers = new HashSet<string>();
            layers = new Dictionary<int, string> { { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" } };
            string settings = Path.Combine(Path.GetDirectoryName(data), "ProjectSettings", "ProjectSettings.txt");
            if (!File.Exists(settings)) return;
            foreach (string line in File.ReadAllLines(settings))
            {
                string[] w = line.Trim().Split(new[] { ' ' }, 3);
                if (w[0] == "scene" && w.Length > 1) scenes.Add(line.Trim().Substring(6).Trim());
                else if (w[0] == "layer" && w.Length == 3) layers[int.Parse(w[1], CultureInfo.InvariantCulture)] = w[2];
                else if (w[0] == "ignore" && w.Length == 3) { ignoredLayers.Add(w[1] + "|" + w[2]); ignoredLayers.Add(w[2] + "|" + w[1]); }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        static double clock;

        // A due time counts as reached within a small tolerance for the float sums.
        internal static bool Reached(float due) { return time >= due - 1e-4f; }

        internal static void Advance()
        {
            frameCount++;
            // Each frame lasts a fixed 0.02 s of scaled time, unlike Unity, which measures the
            // real frame time; at timeScale 0.5 deltaTime is 0.01.
            deltaTime = 0.02f * timeScale;
            time = (float)(clock += deltaTime);
        }
        internal static void Reset()
        {
            clock = 0;
            deltaTime = time = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }
        /// <summary>
        /// Always 1920 by 1080 here, whereas Unity reports the display's actual resolution.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        internal static void Reset() { width = 1024; height = 768; fullScreen = false; }
        static Screen() { Reset(); }
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; } = 0.01f;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        public static int NameToLayer(string layerName) { return Application.NameToLayer(layerName); }
        public static string LayerToName(int layer) { return Application.LayerToName(layer); }
    }

    // Buttons, axes and touches are fed by the host: SetButton, SetAxis, touchCount.
    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), pendingDown = new HashSet<string>(), pendingUp = new HashSet<string>();
        static HashSet<string> down = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static int touchCount { get; set; }

        public static void SetButton(string name, bool isHeld)
        {
            if (isHeld && held.Add(name)) pendingDown.Add(name);
            if (!isHeld && held.Remove(name)) pendingUp.Add(name);
        }
        public static void SetAxis(string name, float value) { axes[name] = value; }

        public static bool GetButtonDown(string name) { return down.Contains(name); }
        public static bool GetButtonUp(string name) { return up.Contains(name); }
        /// <summary>
        /// An axis that was never set reads 0 here; Unity throws for an axis not defined in its
        /// input settings.
        /// </summary>
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }

        internal static void NextFrame()
        {
            down = new HashSet<string>(pendingDown);
            up = new HashSet<string>(pendingUp);
            pendingDown.Clear();
            pendingUp.Clear();
        }
        internal static void Reset()
        {
            held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear(); axes.Clear();
            touchCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        /// <summary>
        /// Draws nothing here; in Unity the line shows in the editor's scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
    }
}
