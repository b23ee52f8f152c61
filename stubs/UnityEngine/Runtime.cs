// Stand-in for the Unity engine (UnityEngine): logging, analytics, links, saves, resources, input,
// audio, animation and rendering components. What a person would see or hear is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static int Errors;
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) { Errors++; Console.Error.WriteLine("Exception: " + e); }
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine("open url: " + url);
    }

    /// <summary>Kept in a JSON file: env PLAYERPREFS, default PlayerPrefs.json in the working folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;
        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS") is string p && p != "" ? p : "PlayerPrefs.json";

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) : new Dictionary<string, object>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is long l ? (int)l : v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        internal static void Unload() => values = null;
        public static void DeleteAll() { Values.Clear(); File.Delete(loadedFrom); }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>Reads Resources/path.* beside the program.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null || typeof(T) != typeof(TextAsset)) return null;
            return new TextAsset { text = File.ReadAllText(file), name = path } as T;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
    }

    /// <summary>The main camera: orthographic, of size 6.4, at 0 0 -10, over a 720 x 1280 screen (1 world unit = 100 screen pixels).</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();
        const float Size = 6.4f, Width = 720, Height = 1280, Z = -10;

        /// <summary>A screen pixel (from the bottom left) and a distance in front of the camera to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unit = 2 * Size / Height;
            return new Vector3((p.x - Width / 2) * unit, (p.y - Height / 2) * unit, Z + p.z);
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying => false;
        public void Play() { if (AudioListener.volume > 0) Console.WriteLine("sound: " + name); }
    }

    public class Animator : Behaviour
    {
        /// <summary>The last trigger set, which the player shows; nothing is animated.</summary>
        public string Trigger;
        public void SetTrigger(string trigger) => Trigger = trigger;
        public void SetBool(string key, bool value) { }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    namespace SceneManagement
    {
        public static class SceneManager
        {
            static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
            static int? pending;

            /// <summary>The host registers each scene's builder under its build index.</summary>
            public static void Register(int index, Action build) => scenes[index] = build;

            /// <summary>At the end of the frame: every root not kept goes, and the scene is built.</summary>
            public static void LoadScene(int index) => pending = index;

            internal static void LoadPending()
            {
                if (pending is not int index) return;
                pending = null;
                foreach (GameObject g in Engine.Roots.Where(g => !g.kept).ToList()) Engine.DestroyNow(g);
                scenes[index]();
            }
        }
    }

    namespace Analytics
    {
        public static class Analytics
        {
            public static void CustomEvent(string name, IDictionary<string, object> data) =>
                Console.WriteLine("analytics: " + name + " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
