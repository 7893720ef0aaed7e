/*
 * Tests music playback, beat events, random image colours and named sound effects, driving the
 * engine clock through the harness instead of real time. StartSong builds a one-song library and
 * starts the game, Manager builds an AudioManager on its own AudioSource with the given clips, and
 * the tests then advance frames and compare the audio and event state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static GameScene;
using static Harness;

/// <summary>Music and beats (AudioSourceManager, BPMEvent), sound effects (AudioManager).</summary>
public class MusicTests
{
    /// <summary>
    /// Starts a game on a fresh temporary library holding only "Uno", with 4 vocals and 3
    /// instrumental, and returns that song from the jukebox.
    /// </summary>
    static Song StartSong()
    {
        string lib = TempFolder();
        AddSong(lib, "Uno", Data("Uno", "Ana"), vocals: 4, instrumental: 3);
        return Start(lib).jukebox.GetSongByName("Uno");
    }

    /// <summary>
    /// The AudioManager's database holds exactly the given files, and the returned AudioSource is
    /// the one the manager plays on when no source is passed.
    /// </summary>
    static AudioSource Manager(params AudioFile[] files)
    {
        var source = new GameObject("Sonidos").AddComponent<AudioSource>();
        Set(source.gameObject.AddComponent<AudioManager>(), "database", new AudioManagerDatabase { clips = files });
        return source;
    }

    /// <summary>
    /// Each clip is 100 samples at 100 Hz in one channel, so it lasts one second.
    /// </summary>
    static AudioFile Sound(string name) => new AudioFile { clipName = name, clip = AudioClip.Create(name, 100, 1, 100, false) };

    static UnityEvent Event(UnityAction call) { var e = new UnityEvent(); e.AddListener(call); return e; }

    [Fact]
    public void PlaysTheSongsTracksAsTheFramesRun()
    {
        var song = StartSong();
        var source = AudioSourceManager.instrumental.AudioSource();
        // Starting the game already has the instrumental source playing a clip named "song" as
        // long as the song's own clip.
        Assert.Equal(("song", song.song.length), (source.clip.name, source.clip.length));
        float time = source.time;
        Engine.Run(0.5f);
        // Half a second of frames must move playback on by 0.5 seconds, to three decimal places.
        Assert.Equal(time + 0.5f, source.time, 3);

        AudioSourceManager.instrumental.PlaySong(song, false);
        Engine.Run(1);
        Assert.Same(song.instrumentalTrack, source.clip);
        // A time of 1 after one second of frames shows that PlaySong restarts the track from zero
        // rather than continuing.
        Assert.Equal(1, source.time, 3);
    }

    [Fact]
    public void BeatsFollowTheMusic()
    {
        var song = StartSong();
        string plain = "", alternate = "";
        var colors = new GameObject("Beats").AddComponent<BPMEvent>();
        Set(colors, "onPrimaryBeat", Event(() => plain += "p"));
        var both = new GameObject("Alternos").AddComponent<BPMEvent>();
        Set(both, "alternateBeats", true);
        Set(both, "onPrimaryBeat", Event(() => alternate += "p"));
        Set(both, "onSecondaryBeat", Event(() => alternate += "s"));

        AudioSourceManager.instrumental.PlaySong(song, true);
        Engine.Run(2);
        AudioSourceManager.instrumental.AudioSource().Pause();
        Engine.Run(1);
        // Two seconds of playback give four primary beats, and the alternating component turns
        // them into primary, secondary, primary, secondary. The second of frames after Pause adds
        // nothing, so beats follow the source's playback and not the frame clock.
        Assert.Equal(("pppp", "psps"), (plain, alternate));

        var image = new GameObject("Imagen").AddComponent<Image>();
        Color[] available = { new Color(1, 0, 0), new Color(0, 1, 0) };
        Set(colors, "availableColors", available);
        Set(colors, "targetImage", image);
        // Across 60 calls, the distinct colours sorted by green must equal the list itself, so
        // every available colour is picked and nothing else.
        Assert.Equal(available, Enumerable.Range(0, 60).Select(_ => { colors.RandomColor(); return image.color; }).Distinct().OrderBy(c => c.g));
    }

    [Fact]
    public void PlaysSoundEffectsByName()
    {
        var click = Sound("click");
        click.volume = 0.5f;
        click.pitch = 0.8f;
        var random = Sound("pop");
        random.randomVolume = random.randomPitch = true;
        random.randomVolumeRange = new Vector2(0.2f, 0.4f);
        random.randomPitchRange = new Vector2(1.5f, 2f);
        var own = Manager(click, random);
        var other = new GameObject("Otra").AddComponent<AudioSource>();

        AudioManager.PlaySound("click", null);
        // With a null source the clip plays on the manager's own source at the file's fixed volume
        // and pitch.
        Assert.Equal((click.clip, 0.5f, 0.8f, true), (own.clip, own.volume, own.pitch, own.isPlaying));
        AudioManager.PlaySound("pop", other);
        // A given source plays the clip while the manager's source keeps "click", and the random
        // ranges replace the fixed values.
        Assert.Equal((random.clip, true, click.clip), (other.clip, other.isPlaying, own.clip));
        Assert.InRange(other.volume, 0.2f, 0.4f);
        Assert.InRange(other.pitch, 1.5f, 2f);

        var names = new AudioManagerRandomClip { clipNames = new[] { "click", "pop" } };
        own.Stop();
        names.PlayRandomClip();
        Assert.Contains(own.clip.name, names.clipNames);
        Assert.True(own.isPlaying);
        own.Stop();
        logs.Clear();
        var none = new AudioManagerRandomClip { clipNames = new string[0] };
        none.PlayRandomClip();
        // An empty name list plays nothing, logs nothing and yields an empty name.
        Assert.Equal((false, 0, ""), (own.isPlaying, logs.Count, none.GetRandomClipName()));
    }

    [Fact]
    public void SharedKeysAreTheDatabasesClipNames()
    {
        Manager(Sound("click"), Sound("pop"));
        // The shared keys are the database clip names, in database order.
        Assert.Equal(new[] { "click", "pop" }, new StringInList(typeof(AudioManager), "GetSharedKeys").List);
    }
}
