/*
 * Holds the game settings in a static GameSettings that any script can read or change.
 */
using UnityEngine;

[System.Serializable]
public class GameSettings
{
    [Range(0f, 1f)] public float cutscenesVolume = 1f;
}

/// <summary>
/// The game's settings.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    public static GameSettings gameSettings = new GameSettings();
}
