// Stand-in for UnityEngine.PlayerPrefs: strings and floats kept as JSON in the file at PlayerPrefs.FilePath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        private static Dictionary<string, Entry> s_cache;
        private static string s_filePath;
        private static bool s_dirty;

        /// <summary>The JSON file; default $XDG_DATA_HOME (or ~/.local/share)/EnemyIsYou/playerprefs.json. Setting it drops the cache.</summary>
        public static string FilePath
        {
            get => s_filePath ??= DefaultPath();
            set
            {
                // Clearing s_dirty with the cache drops unsaved changes: SaveIfChanged then writes
                // nothing for them, and the new file is read on next use.
                s_filePath = value;
                s_cache = null;
                s_dirty = false;
            }
        }

        private static string DefaultPath()
        {
            string root = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }
            return Path.Combine(root, "EnemyIsYou", "playerprefs.json");
        }

        /// <summary>Forgets the loaded values (not the path); the file is read again on next use.</summary>
        internal static void ResetCache()
        {
            s_cache = null;
            s_dirty = false;
        }

        /// <summary>Unity writes changed prefs when the application quits; Application.Quit calls this.</summary>
        internal static void SaveIfChanged()
        {
            if (s_dirty)
            {
                Save();
            }
        }

        private static Dictionary<string, Entry> Cache
        {
            get
            {
                if (s_cache == null)
                {
                    s_cache = new Dictionary<string, Entry>();
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            var loaded = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                            if (loaded != null)
                            {
                                s_cache = loaded;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that can't be read or parsed leaves the prefs empty, and the next
                        // Save replaces that file with only the values set since.
                        Debug.LogWarning($"PlayerPrefs: could not read {FilePath}: {e.Message}");
                    }
                }
                return s_cache;
            }
        }

        private static void Set(string key, string type, string value)
        {
            Cache[key] = new Entry { Type = type, Value = value };
            s_dirty = true;
        }

        private static bool TryGet(string key, string type, out string value)
        {
            if (Cache.TryGetValue(key, out Entry e) && e.Type == type)
            {
                value = e.Value;
                return true;
            }
            value = null;
            return false;
        }

        public static void SetString(string key, string value) => Set(key, "string", value ?? string.Empty);

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue) => TryGet(key, "string", out string v) ? v : defaultValue;

        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));

        public static float GetFloat(string key, float defaultValue) =>
            TryGet(key, "float", out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static bool HasKey(string key) => Cache.ContainsKey(key);

        /// <summary>Writes the values to FilePath.</summary>
        public static void Save()
        {
            string dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The ordinal sort gives the written file the same key order on every save.
            var sorted = new SortedDictionary<string, Entry>(Cache, StringComparer.Ordinal);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(sorted, new JsonSerializerOptions { WriteIndented = true }));
            s_dirty = false;
        }
    }
}
