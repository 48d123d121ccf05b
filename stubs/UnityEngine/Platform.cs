// Stand-in for the Unity engine: the player's platform services. The log goes to the console; the application's
// folders lie under one data folder (Application.DataFolder, from the GAME_DATA_DIR environment variable or set by
// host/); PlayerPrefs are kept in a file in the persistent folder; Resources.Load reads the files shipped in the
// Resources folder beside the build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
        public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("[Exception] " + exception); }
    }

    public enum SystemLanguage { English, French, Italian, Japanese, Portuguese, Russian, Spanish, ChineseSimplified, ChineseTraditional, Unknown }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        private static string s_dataFolder;

        /// <summary>The stand-in's own setting: the folder that holds the player's data, persistent and streaming folders.</summary>
        public static string DataFolder
        {
            get { return s_dataFolder ?? (s_dataFolder = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.GetFullPath("gamedata")); }
            set { s_dataFolder = Path.GetFullPath(value); PlayerPrefs.Reload(); }
        }

        /// <summary>The platform the game runs on: this machine's, unless a test sets another.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static string dataPath { get { return Folder("Data"); } }
        public static string persistentDataPath { get { return Folder("Persistent"); } }
        public static string temporaryCachePath { get { return Folder("Cache"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string loadedLevelName { get; private set; } = "";

        /// <summary>Loads a scene: the objects of the scene before, but those kept by DontDestroyOnLoad, are destroyed.</summary>
        public static void LoadLevel(string name)
        {
            EngineLoop.UnloadScene();
            loadedLevelName = name;
        }

        private static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(DataFolder, name)).FullName;
        }
    }

    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_store;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Store Prefs
        {
            get
            {
                return s_store ?? (s_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store());
            }
        }

        internal static void Reload() { s_store = null; }

        public static void Save() { if (s_store != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(s_store)); }

        public static bool HasKey(string key)
        {
            return Prefs.Ints.ContainsKey(key) || Prefs.Floats.ContainsKey(key) || Prefs.Strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Prefs.Ints.Remove(key);
            Prefs.Floats.Remove(key);
            Prefs.Strings.Remove(key);
        }

        public static void DeleteAll() { s_store = new Store(); }

        public static int GetInt(string key, int defaultValue = 0) { return Prefs.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.Floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Prefs.Strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static void SetInt(string key, int value) { DeleteKey(key); Prefs.Ints[key] = value; }
        public static void SetFloat(string key, float value) { DeleteKey(key); Prefs.Floats[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); Prefs.Strings[key] = value; }
    }

    public class TextAsset : Object
    {
        internal TextAsset() { }
        public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
        public byte[] bytes { get; internal set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public static class Resources
    {
        /// <summary>Loads the file at this path, without its extension, from the Resources folder beside the build.</summary>
        public static Object Load(string path)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file == null) return null;
            if (file.EndsWith(".prefab")) return AssetBundle.MakeAsset(Path.GetFileName(path), JsonDocument.Parse(File.ReadAllText(file)).RootElement);
            return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
        }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        /// <summary>Seeds the generator, so that a run can be repeated.</summary>
        public static int seed { set { s_random = new System.Random(value); } }

        public static float value { get { return (float)s_random.NextDouble(); } }

        /// <summary>An int from min (inclusive) to max (exclusive); min when max is not above it.</summary>
        public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }

        /// <summary>A float from min to max, both inclusive.</summary>
        public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Console (" + RuntimeInformation.ProcessArchitecture + ")"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
        }
    }
}
