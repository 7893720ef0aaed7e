/*
 * Keeps string preferences as a key/value list in one JSON file under
 * Application.persistentDataPath. The file is read on first use and then held in memory. SetString
 * changes only that in-memory list, and Save writes the whole list back, so a change is lost
 * unless Save is called after it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's preferences, kept as JSON in Application.persistentDataPath.
/// </summary>
public static class JSONPlayerPrefs
{
    [System.Serializable]
    class Pref
    {
        public string key;
        public string value;
    }

    [System.Serializable]
    class PrefsHolder
    {
        public List<Pref> prefs = new List<Pref>();
    }

    static PrefsHolder holder;
    static string loadedPath;

    static string FilePath => Application.persistentDataPath + "/PlayerPrefs.json";

    static PrefsHolder Prefs()
    {
        // Reloads whenever the persistent data path differs from the one last loaded, so prefs
        // read from one path are never written to another.
        if (holder == null || loadedPath != FilePath)
        {
            loadedPath = FilePath;
            // A missing file starts an empty list rather than failing.
            holder = File.Exists(loadedPath) ? JsonUtility.FromJson<PrefsHolder>(File.ReadAllText(loadedPath)) : new PrefsHolder();
        }

        return holder;
    }

    public static string GetString(string key, string defaultValue)
    {
        var pref = Prefs().prefs.Find(p => p.key == key);

        return pref != null ? pref.value : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        var pref = Prefs().prefs.Find(p => p.key == key);

        // Keys stay unique: an existing entry is overwritten in place, and a new key is appended.
        if (pref == null)
            Prefs().prefs.Add(new Pref { key = key, value = value });
        else
            pref.value = value;
    }

    public static void Save()
    {
        File.WriteAllText(FilePath, JsonUtility.ToJson(Prefs(), true));
    }
}
