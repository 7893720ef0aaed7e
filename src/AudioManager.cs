using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the sound effects of its database by name.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    static AudioManager current;

    [SerializeField] AudioManagerDatabase database;

    void Awake()
    {
        current = this;
    }

    /// <summary>
    /// Plays the clip called clipName on source, or on the manager's own AudioSource when source is
    /// null, with the clip's volume and pitch.
    /// </summary>
    public static void PlaySound(string clipName, AudioSource source)
    {
        AudioFile file = current.database.clips.FirstOrDefault(c => c.clipName == clipName);

        if (file == null)
        {
            Debug.LogWarning("No hay ningún sonido llamado " + clipName);
            return;
        }

        if (source == null)
            source = current.GetComponent<AudioSource>();

        source.clip = file.clip;
        source.volume = file.randomVolume ? Random.Range(file.randomVolumeRange.x, file.randomVolumeRange.y) : file.volume;
        source.pitch = file.randomPitch ? Random.Range(file.randomPitchRange.x, file.randomPitchRange.y) : file.pitch;
        source.Play();
    }

    /// <summary>
    /// The names of the database's clips.
    /// </summary>
    public static string[] GetSharedKeys()
    {
        if (current == null)
            return new string[0];

        return current.database.clips.Select(c => c.clipName).ToArray();
    }
}
