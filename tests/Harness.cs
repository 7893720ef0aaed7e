using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Makes song folders by hand and runs the game's scene as the start builds it.
/// </summary>
static class Harness
{
    static readonly Dictionary<float, byte[]> tones = new Dictionary<float, byte[]>();
    public static readonly List<(string message, LogType type)> logs = new List<(string, LogType)>();
    /// <summary>A UDP port that is free on this machine, for the game's discovery.</summary>
    public static readonly int port = FreePort();

    static int FreePort()
    {
        using var udp = new System.Net.Sockets.UdpClient(0);
        return ((System.Net.IPEndPoint)udp.Client.LocalEndPoint).Port;
    }

    static Harness()
    {
        Application.logMessageReceived += (message, stackTrace, type) => logs.Add((message, type));
    }

    public static string TempFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "karaoke-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>data.txt's lines: name, album, date, artist, BPM, length, genre, voice name, then the rest.</summary>
    public static string Data(string name, string artist, string rest = "") =>
        $"{name}\nÁlbum {name}\n2024\n{artist}\n120\n0:02\nPop\n{name.ToLower()}\n{rest}";

    public static string AddSong(string library, string name, string data, float vocals = 2, float instrumental = 0, string lyrics = null, bool cover = true)
    {
        string path = Path.Combine(library, name);
        Directory.CreateDirectory(path);
        File.WriteAllText(path + "/data.txt", data);
        if (cover)
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "cover.jpg"), path + "/cover.jpg");
        if (vocals > 0)
            File.WriteAllBytes(path + "/song.mp3", Tone(vocals));
        if (instrumental > 0)
            File.WriteAllBytes(path + "/instrumental.mp3", Tone(instrumental));
        if (lyrics != null)
            File.WriteAllText(path + "/lyrics.json", lyrics);
        return path;
    }

    /// <summary>A tone of that length, written as MP3 by the game's MP3Manager.</summary>
    public static byte[] Tone(float seconds)
    {
        if (!tones.TryGetValue(seconds, out var mp3))
        {
            int count = (int)(seconds * 22050);
            var samples = new float[count];
            for (int i = 0; i < count; i++)
                samples[i] = 0.3f * (float)Math.Sin(2 * Math.PI * 440 * i / 22050);
            string path = Path.Combine(TempFolder(), "tone.mp3");
            MP3Manager.SaveMP3(samples, 22050, 1, count, path, 64);
            tones[seconds] = mp3 = File.ReadAllBytes(path);
        }
        return mp3;
    }

    /// <summary>
    /// Starts the game as a later run does, the songs folder kept in the preferences, and runs it
    /// until every song button has ended loading.
    /// </summary>
    public static GameScene Start(string library, bool manualControl = false, string dataPath = null)
    {
        Engine.Reset();
        logs.Clear();
        Application.persistentDataPath = dataPath ?? TempFolder();
        if (library != null)
        {
            JSONPlayerPrefs.SetString("SongsFolder", library);
            JSONPlayerPrefs.Save();
        }

        var scene = GameScene.Build(port, manualControl);
        scene.Activate();
        RunUntil(() => Jukebox.isReady && GameScene.Get<Coroutine>(scene.jukebox, "songLoadCoroutine") == null);
        Engine.Run(0.5f);
        return scene;
    }

    public static void RunUntil(Func<bool> condition, float seconds = 30)
    {
        for (float t = 0; !condition(); t += Engine.Step)
        {
            Assert.True(t < seconds, "Timed out");
            Engine.Frame(Engine.Step);
            System.Threading.Thread.Sleep(1);
        }
    }

    public static List<SongButton> Buttons(GameScene scene) => GameScene.Get<List<SongButton>>(scene.jukebox, "generatedButtons");

    public static SongButton Button(GameScene scene, string songName) =>
        Buttons(scene).Find(b => scene.jukebox.GetSongByIndex(b.CurrentSong).songName == songName);
}
