using UnityEngine;

/// <summary>
/// Plays the music: the previews, the background song and the karaoke track. Raises onBeat on each
/// beat of the playing song.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioSourceManager : MonoBehaviour
{
    public static AudioSourceManager instrumental;

    public event System.Action onBeat;

    AudioSource audioSource;
    int bpm;
    int lastBeat;

    void Awake()
    {
        instrumental = this;
        audioSource = GetComponent<AudioSource>();
    }

    public AudioSource AudioSource() => audioSource;

    public void PlaySong(Song song, bool vocals)
    {
        audioSource.clip = vocals ? song.song : song.instrumentalTrack;
        audioSource.Play();

        bpm = song.bpm;
        lastBeat = 0;
    }

    void Update()
    {
        if (!audioSource.isPlaying)
            return;

        // Beat n starts n * 60 / bpm seconds into the song; a loop starts the count again.
        int beat = Mathf.FloorToInt(audioSource.time * bpm / 60f);

        if (beat < lastBeat)
            lastBeat = 0;

        for (; lastBeat < beat; lastBeat++)
            onBeat?.Invoke();
    }
}
