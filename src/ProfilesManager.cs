using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player profiles, kept as JSON in Application.persistentDataPath.
/// </summary>
public static class ProfilesManager
{
    [System.Serializable]
    public class Profile
    {
        public string profileName;
    }

    [System.Serializable]
    class ProfilesHolder
    {
        public List<Profile> profiles = new List<Profile>();
    }

    public static List<Profile> profiles = new List<Profile>();

    static string FilePath => Application.persistentDataPath + "/profiles.json";

    /// <summary>
    /// Reads the profiles file; false when there is none.
    /// </summary>
    public static bool LoadProfiles()
    {
        if (!File.Exists(FilePath))
            return false;

        profiles = JsonUtility.FromJson<ProfilesHolder>(File.ReadAllText(FilePath)).profiles;

        return true;
    }

    public static void SaveProfiles()
    {
        File.WriteAllText(FilePath, JsonUtility.ToJson(new ProfilesHolder { profiles = profiles }, true));
    }
}
