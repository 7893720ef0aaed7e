/// <summary>
/// Stores an int chosen in the inspector from names returned by AudioManager.GetSharedKeys.
/// </summary>
[System.Serializable]
public class AudioManagerSharedKey
{
    [StringInList(typeof(AudioManager), "GetSharedKeys")]
    public int key;
}
