/*
 * Keeps one SaveData as indented JSON under a single PlayerPrefs key, through a singleton that
 * loads it on first access. Reset replaces the stored copy with a fresh SaveData.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace EnemyIsYou.Save
{
    public class SaveDataProvider
    {
        const string PlayerPrefsKey = "EnemyIsYou_SaveData";

        static SaveDataProvider _instance;
        /// <summary>
        /// The constructor runs on first access, so loading and registration happen then.
        /// </summary>
        public static SaveDataProvider Instance => _instance ?? (_instance = new SaveDataProvider());

        public SaveData CurrentSave { get; private set; }

        SaveDataProvider()
        {
            Load();
            ServiceLocator.Register(this);
        }

        public bool HasSave => PlayerPrefs.HasKey(PlayerPrefsKey);

        public void Save()
        {
            var json = JsonConvert.SerializeObject(CurrentSave, Formatting.Indented);
            PlayerPrefs.SetString(PlayerPrefsKey, json);
            // Writes PlayerPrefs to disk now rather than at application quit.
            PlayerPrefs.Save();
        }

        public void Load()
        {
            if (!PlayerPrefs.HasKey(PlayerPrefsKey))
            {
                CurrentSave = new SaveData();
                return;
            }

            var json = PlayerPrefs.GetString(PlayerPrefsKey);
            // Stored JSON "null" deserializes to null, so the fallback keeps CurrentSave non-null.
            CurrentSave = JsonConvert.DeserializeObject<SaveData>(json) ?? new SaveData();
        }

        public void Reset()
        {
            CurrentSave = new SaveData();
            Save();
        }
    }
}
