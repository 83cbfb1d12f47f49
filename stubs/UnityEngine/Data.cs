// Stand-in of the engine's data: PlayerPrefs (kept in a file in a folder a setting names, written
// on Save and when the process ends), JsonUtility, and the scene manager, whose build list is the
// plain file BuildSettings.txt shipped with the scripts (one scene name a line, in build order).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static bool changed;
        static string folderPath = Environment.GetEnvironmentVariable("PLAYERPREFS_DIR") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin");

        /// <summary>Host setting: the folder of the prefs file; setting it reads that folder's file.</summary>
        public static string folder
        {
            get { return folderPath; }
            set { folderPath = value; values = null; changed = false; }
        }

        /// <summary>As the engine does on quit, what was set and not saved is written when the process ends.</summary>
        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (changed) Save(); };
        }

        static string FilePath => Path.Combine(folderPath, "playerprefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            changed = true;
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static void Save()
        {
            Directory.CreateDirectory(folderPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
            changed = false;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            return (T)Read(doc.RootElement, typeof(T));
        }

        static object Read(JsonElement e, Type type)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt32());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type);
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, element)).ToList() : new List<object>();
                return Serializer.MakeList(type, element, items);
            }
            object obj = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Serializer.Fields(type).Where(Serializer.Serialized))
            {
                if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(f.Name, out JsonElement v) && v.ValueKind != JsonValueKind.Null)
                {
                    f.SetValue(obj, Read(v, f.FieldType));
                }
            }
            Serializer.FillDefaults(obj);
            return obj;
        }
    }

}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static List<string> list;

        static List<string> buildList => list ??= File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "BuildSettings.txt"))
            .Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
        static Scene active = new Scene { buildIndex = -1, name = "" };
        static Scene? pending;

        /// <summary>Host: told after a load, once the old scene's objects are gone, to build the new scene's objects.</summary>
        public static event Action<Scene> sceneLoaded;

        public static int sceneCountInBuildSettings => buildList.Count;
        public static Scene GetActiveScene() => active;

        public static void LoadScene(int buildIndex)
        {
            // A build index outside the build list throws here, unlike Unity, which logs an error
            // and loads nothing.
            if (buildIndex < 0 || buildIndex >= buildList.Count) throw new ArgumentException("Scene index " + buildIndex + " is not in the build list.");
            pending = new Scene { buildIndex = buildIndex, name = buildList[buildIndex] };
        }

        public static void LoadScene(string sceneName)
        {
            // Only an exact scene name from the build list matches in this stub, where Unity also
            // accepts the scene's path.
            int index = buildList.IndexOf(sceneName);
            // An unknown scene name throws in this stub, unlike Unity, which logs an error and
            // loads nothing.
            if (index < 0) throw new ArgumentException("Scene '" + sceneName + "' is not in the build list.");
            LoadScene(index);
        }

        /// <summary>At the end of the frame: the scene's objects but the persistent ones go, and the host builds the new one.</summary>
        internal static void LoadPending()
        {
            if (pending == null) return;
            active = pending.Value;
            pending = null;
            foreach (GameObject go in World.objects.ToArray())
            {
                if (go.transform.parent == null && !go.persistent) World.DestroyNow(go);
            }
            sceneLoaded?.Invoke(active);
        }

        internal static void Reset()
        {
            pending = null;
            active = new Scene { buildIndex = -1, name = "" };
        }
    }
}
