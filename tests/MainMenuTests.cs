/*
 * Tests the main menu and the karaoke flow on the full scene that Harness.Start builds. The
 * library holds Uno, which has an instrumental track, lyrics and separate lyrics for singing with
 * vocals, and Dos, which has only vocals. The tests drive the menu through its public methods,
 * phrases given to Engine.Say, keys from Engine.PressKey and simulated time. They read state from
 * fields named by string and from the game's UDP discovery reply. The process environment is
 * changed in one test: the recording test sets HOME and MICROPHONE_WAV.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static GameScene;
using static Harness;

/// <summary>The main menu and the karaoke: MainMenu, LyricsSync and what they call.</summary>
public class MainMenuTests
{
    /// <summary>
    /// Two lines with no gap between them: the second shows at 1.5 s, when the first hides.
    /// </summary>
    const string Lyrics = "{\"lyrics\":[{\"lyric\":\"Hola (eco)\",\"showAt\":0.5,\"hideAt\":1.5},{\"lyric\":\"Adiós\",\"showAt\":1.5,\"hideAt\":2}]}";

    static GameScene StartLibrary(out string library, bool manualControl = false)
    {
        library = TempFolder();
        AddSong(library, "Uno", Data("Uno", "Ana"), vocals: 2, instrumental: 2, lyrics: Lyrics);
        // Used when Uno is sung with its vocals; StartKaraoke(true) below expects "Con voz" from
        // this file.
        File.WriteAllText(library + "/Uno/vocals lyrics.json", "{\"lyrics\":[{\"lyric\":\"Con voz\",\"showAt\":0.5,\"hideAt\":1.5}]}");
        AddSong(library, "Dos", Data("Dos", "Beto"), vocals: 2);
        return Start(library, manualControl);
    }

    /// <summary>
    /// StartGame comes first, and the static flag is cleared so the selection also starts the
    /// song's preview.
    /// </summary>
    static void Select(GameScene scene, string songName)
    {
        scene.mainMenu.StartGame();
        SongButton.preventPlayOnSelect = false;
        scene.jukebox.EventSystemSelectSongButton(scene.jukebox.GetSongIndexByName(songName));
    }

    /// <summary>
    /// Sends the two bytes "{}" to the game's discovery port on loopback and returns the presence
    /// text from the JSON reply. If no reply comes within 2 s, Receive throws and the test fails.
    /// </summary>
    static string Presence()
    {
        using var client = new UdpClient();
        client.Client.ReceiveTimeout = 2000;
        client.Send(Encoding.UTF8.GetBytes("{}"), 2, new IPEndPoint(IPAddress.Loopback, port));
        IPEndPoint from = null;
        return JsonUtility.FromJson<DiscoveryResponse>(Encoding.UTF8.GetString(client.Receive(ref from))).presence;
    }

    static string Text(GameScene scene, string field) => Get<TextMeshProUGUI>(scene.mainMenu, field).text;

    [Fact]
    public void FirstRunAsksForTheSongsFolderAndLaterRunsKeepIt()
    {
        // Start(null) saves no songs folder, so the game is expected to ask for one and read it
        // from the console input set here.
        string library = TempFolder(), data = TempFolder();
        AddSong(library, "Uno", Data("Uno", "Ana"));
        Console.SetIn(new StringReader(library));
        var scene = Start(null, dataPath: data);

        Assert.Equal(library, JSONPlayerPrefs.GetString("SongsFolder", ""));
        Assert.True(File.Exists(data + "/achievements_1.json"));
        // The word is logged but must not appear as plain text in Save.bin.
        Assert.DoesNotContain("Mamahuevo", File.ReadAllText(data + "/Save.bin"));
        Assert.Contains(("Mamahuevo", LogType.Log), logs);
        Assert.True(File.Exists(data + "/profiles.json"));
        Assert.Equal("En el Menú Principal", Presence());
        var song = scene.jukebox.availableSongs[0];
        Assert.True(scene.music.AudioSource().isPlaying);
        Assert.Equal(song.averageColor, Get<Image>(scene.jukebox, "songInfoSeparator").color);

        // The second run gets empty console input but the same data folder, so the library must
        // come from the saved preference.
        Console.SetIn(new StringReader(""));
        scene = Start(null, dataPath: data);
        Assert.Equal("Uno", scene.jukebox.availableSongs[0].songName);
    }

    [Fact]
    public void StartGameSelectsTheChosenSongWithoutRestartingIt()
    {
        var scene = StartLibrary(out _);
        int started = 0;
        Get<UnityEvent>(scene.mainMenu, "onStart").AddListener(() => started++);
        var music = scene.music.AudioSource();
        float time = music.time;

        // Calling StartGame twice must fire onStart only once.
        scene.mainMenu.StartGame();
        scene.mainMenu.StartGame();

        Assert.Equal(1, started);
        int chosen = Get<int>(scene.mainMenu, "chosenRandomSong");
        Assert.Same(Buttons(scene).Find(b => b.CurrentSong == chosen).gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(chosen, scene.jukebox.currentSelectedSong);
        // No frame runs between the reads, so an unchanged time means the preview was not
        // restarted.
        Assert.Equal(time, music.time);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void KaraokeSingsShowsTheLyricsAndPlaysTheRecordingBack()
    {
        var scene = StartLibrary(out _);
        var song = scene.jukebox.GetSongByName("Uno");
        Select(scene, "Uno");
        // False sings over the instrumental track, so the music source must switch to it.
        scene.mainMenu.StartKaraoke(false);
        Engine.Run(3.5f);

        Assert.Same(song.instrumentalTrack, scene.music.AudioSource().clip);
        Assert.Equal("Cantando Ana - Uno", Presence());
        Assert.NotNull(Get<AudioSource>(scene.mainMenu, "microphoneAudioSource").clip);
        // At this point Uno's first line is current. The part in parentheses is dimmed with alpha
        // tags, and the line after it appears as the next ghost.
        Assert.Equal("Hola <alpha=#99>(eco)<alpha=#FF>", Text(scene, "currentLyricsDisplay"));
        Assert.Equal("Adiós", Text(scene, "nextLyricsGhostDisplay"));
        Assert.Equal("", Text(scene, "nextNextLyricsGhostDisplay"));
        Assert.InRange(Get<Image>(scene.mainMenu, "progressBar").fillAmount, 0.3f, 0.7f);

        // By now the 2-s song has ended and the microphone recording plays back from the same clip
        // that was recorded.
        Engine.Run(4);
        var playback = Get<AudioSource>(scene.mainMenu, "playbackAudioSource");
        Assert.True(playback.isPlaying);
        Assert.Same(Get<AudioSource>(scene.mainMenu, "microphoneAudioSource").clip, playback.clip);

        scene.mainMenu.StopMicrophonePlayback();
        Engine.Run(1);
        // True sings with the vocals track and the vocals lyrics file written in StartLibrary.
        scene.mainMenu.StartKaraoke(true);
        Engine.Run(3.5f);
        Assert.Same(song.song, scene.music.AudioSource().clip);
        Assert.Equal("Con voz", Text(scene, "currentLyricsDisplay"));
        // Escape ends the song early; the recording is expected to be playing back within 3.5 s.
        Engine.PressKey(KeyCode.Escape);
        Engine.Run(3.5f);
        Assert.True(playback.isPlaying);

        scene.mainMenu.StopMicrophonePlayback();
        Engine.Run(1);
        Select(scene, "Dos");
        // Dos has no instrumental track, so even StartKaraoke(false) is expected to play its
        // vocals clip.
        scene.mainMenu.StartKaraoke(false);
        Engine.Run(4);
        Assert.Same(scene.jukebox.GetSongByName("Dos").song, scene.music.AudioSource().clip);
    }

    [Fact]
    public void PauseStopsTheSongUntilResumed()
    {
        var scene = StartLibrary(out _);
        Select(scene, "Uno");
        scene.mainMenu.StartKaraoke(false);
        Engine.Run(4);
        var music = scene.music.AudioSource();

        scene.mainMenu.PauseKaraoke();
        // Song time must stay frozen during 1 s of pause, and the pause UI must show.
        float time = scene.mainMenu.GetCurrentSongTime();
        Engine.Run(1);
        Assert.Equal(time, scene.mainMenu.GetCurrentSongTime());
        Assert.False(music.isPlaying);
        Assert.True(Get<GameObject>(scene.mainMenu, "pauseUI").activeSelf);

        // The resume phrase must restart the song within 0.25 s and hide the pause UI.
        Engine.Say("Continuar");
        Engine.Run(0.25f);
        Assert.True(scene.mainMenu.GetCurrentSongTime() > time);
        Assert.True(music.isPlaying);
        Assert.False(Get<GameObject>(scene.mainMenu, "pauseUI").activeSelf);
    }

    static void WriteWav(string path)
    {
        // 88 200 samples are 2 s at 44 100 Hz. The amplitude of 8000 out of 32 768 is about 0.24,
        // and 0.06 rad a sample is about 421 Hz.
        var samples = Enumerable.Range(0, 44100 * 2).Select(i => (short)(8000 * Math.Sin(i * 0.06))).ToArray();
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size counts the 36 header bytes after this field plus the data bytes, at two
        // bytes per 16-bit sample.
        writer.Write(36 + samples.Length * 2);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // These are the fmt fields packed as 32-bit ints: chunk size 16, PCM format 1 with 1
        // channel, 44 100 Hz, 88 200 bytes a second, then block align 2 with 16 bits per sample.
        foreach (int value in new[] { 16, 1 | 1 << 16, 44100, 88200, 2 | 16 << 16 })
            writer.Write(value);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(samples.Length * 2);
        foreach (short sample in samples)
            writer.Write(sample);
    }

    [Fact]
    public void SavesTheRecordingAsMP3OrDiscardsIt()
    {
        string home = TempFolder(), wav = home + "/voz.wav";
        Directory.CreateDirectory(home + "/Music");
        WriteWav(wav);
        // HOME points the Music folder into the temp folder. Both variables are set before Start,
        // so the game sees them from the beginning.
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", wav);
        var scene = StartLibrary(out _);
        Select(scene, "Dos");
        scene.mainMenu.StartKaraoke(true);
        Engine.Run(8);

        scene.mainMenu.SaveMicrophonePlayback();
        RunUntil(() => !Get<GameObject>(scene.mainMenu, "savingPlaybackWarn").activeSelf);
        Engine.Run(1);
        string file = Directory.GetFiles(home + "/Music/Grabaciones Karaoke").Single();
        // The file name starts with the song name and the day and month of saving. The path shown
        // uses the Spanish folder name for Music.
        Assert.StartsWith("Dos - " + DateTime.Now.Day + "-" + DateTime.Now.Month + "-", Path.GetFileName(file));
        Assert.StartsWith("Música/Grabaciones Karaoke/Dos - ", Text(scene, "playbackPathDisplay"));
        var request = UnityWebRequestMultimedia.GetAudioClip(file, AudioType.MPEG);
        request.SendWebRequest();
        var heard = new float[44100];
        DownloadHandlerAudioClip.GetContent(request).GetData(heard, 0);
        // The WAV peaks near 0.24, so a peak above 0.1 in the first second of the MP3 shows the
        // sound was saved.
        Assert.True(heard.Max() > 0.1f);
        Assert.Equal("En el Menú Principal", Presence());
        Assert.Same(Button(scene, "Dos").gameObject, EventSystem.current.currentSelectedGameObject);

        // Stopping playback without saving must leave the folder with the one earlier file, and
        // the background colour cycle must be running again.
        scene.mainMenu.StartKaraoke(true);
        Engine.Run(8);
        scene.mainMenu.StopMicrophonePlayback();
        Engine.Run(1);
        Assert.Single(Directory.GetFiles(home + "/Music/Grabaciones Karaoke"));
        Assert.NotNull(Get<Coroutine>(Get<BackgroundColor>(scene.mainMenu, "backgroundColor"), "lerpMainColorsCoroutine"));
        // Environment variables are shared by the whole test process, so the microphone file is
        // unset here.
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);
    }

    [Fact]
    public void VoiceCommandsActInTheirStates()
    {
        var scene = StartLibrary(out _);
        var toast = Get<TextMeshProUGUI>(UnityEngine.Object.FindObjectsOfType<ToastNotification>(true)[0], "messageDisplay");
        // Before StartGame, the search command selects nothing.
        Engine.Say("Buscar Canción");
        Assert.Null(EventSystem.current.currentSelectedGameObject);

        scene.mainMenu.StartGame();
        // The artist name alone selects that artist's song.
        Engine.Say("Beto");
        Assert.Same(Button(scene, "Dos").gameObject, EventSystem.current.currentSelectedGameObject);
        // Dos has no instrumental track, so the solo command only shows a toast.
        Engine.Say("Cantar Solo");
        Assert.Equal("No hay versión instrumental.", toast.text);
        Engine.Say("Aleatorio");
        Assert.Contains(EventSystem.current.currentSelectedGameObject, Buttons(scene).Select(b => b.gameObject));
        Engine.Say("Buscar Canción");
        Assert.Same(Get<Zalvoria_InputField>(scene.jukebox, "searchBar").gameObject, EventSystem.current.currentSelectedGameObject);

        Engine.Say("uno");
        Engine.Say("Cantar Solo");
        Engine.Run(4);
        Assert.Same(scene.jukebox.GetSongByName("Uno").instrumentalTrack, scene.music.AudioSource().clip);
        // During the karaoke, a song name must not change the current song.
        Engine.Say("dos");
        Assert.Equal("Uno", scene.jukebox.GetCurrentSelectedSong().songName);
        // The discard phrase is said twice, 5 s apart. Only after the second is the main-menu
        // presence checked.
        Engine.Say("Descartar Grabación");
        Engine.Run(5);
        Engine.Say("Descartar Grabación");
        Engine.Run(1);
        Assert.Equal("En el Menú Principal", Presence());

        // The quit phrase is expected to have closed the game within 2 s.
        Engine.Say("Abandonar Karaoke");
        Engine.Run(2);
        Assert.True(Engine.quit);
    }

    [Fact]
    public void ManualLyricsAndLyricsSyncFollowSpace()
    {
        var scene = StartLibrary(out _, manualControl: true);
        // In manual mode, LyricsSync reads its lyrics from the data folder, so the file is written
        // and loaded before singing.
        File.WriteAllText(Application.persistentDataPath + "/lyrics.json", Lyrics);
        scene.lyricsSync._load();
        Select(scene, "Uno");
        scene.mainMenu.StartKaraoke(false);
        Engine.Run(4);

        // Each Space press moves on to the next lyric line.
        Engine.PressKey(KeyCode.Space);
        Engine.Run(0.5f);
        Assert.Equal("Hola <alpha=#99>(eco)<alpha=#FF>", Text(scene, "currentLyricsDisplay"));
        Engine.PressKey(KeyCode.Space);
        Engine.Run(0.5f);
        Assert.Equal("Adiós", Text(scene, "currentLyricsDisplay"));

        scene.lyricsSync._save();
        var synced = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(Application.persistentDataPath + "/lyrics.json")).lyrics;
        // The saved timings join the lines with no gap, and the 0.5 s run between the presses
        // becomes the first line's length, within 0.05 s.
        Assert.Equal(synced[1].showAt, synced[0].hideAt);
        Assert.InRange(synced[1].showAt - synced[0].showAt, 0.45f, 0.55f);
    }

    [Fact]
    public void TabsOpenOneSectionAtATime()
    {
        var scene = StartLibrary(out _);
        var menu = scene.mainMenu;
        // Three sections; "Perfiles" is the second.
        var sections = Get<TabSection[]>(menu, "sections");
        int entered = 0;
        Get<UnityEvent>(menu, "onTabSubmit").AddListener(() => entered++);
        Get<UnityEvent>(menu, "onEnableTabs").AddListener(() => entered += 10);

        menu.OpenTabForUI("Perfiles");
        Assert.Equal(new[] { false, true, false }, sections.Select(s => s.holder.activeSelf));
        // Only the open section's tab animator has CurrentTab set.
        Assert.Equal(new[] { false, true, false }, sections.Select(s => s.tabButton.animator.GetBool("CurrentTab")));
        menu.NavigateRight();
        Assert.True(sections[2].holder.activeSelf);
        // Opening a section by navigation selects its first button; SelectCurrentTabButton then
        // moves the selection to the tab itself.
        Assert.Same(sections[2].firstSelectedButton, EventSystem.current.currentSelectedGameObject);
        menu.SelectCurrentTabButton();
        Assert.Same(sections[2].tabButton.gameObject, EventSystem.current.currentSelectedGameObject);
        menu.NavigateLeft();
        menu.SelectCurrentTabFirstSelection();
        Assert.Same(sections[1].firstSelectedButton, EventSystem.current.currentSelectedGameObject);
        // With an unknown next section, NavigateRight must stay on the second section; opening the
        // unknown name directly logs an error.
        sections[1].nextSection = "Nada";
        menu.NavigateRight();
        Assert.True(sections[1].holder.activeSelf);
        menu.OpenTabForUI("Nada");
        Assert.Contains(("No tab section called Nada was found.", LogType.Error), logs);

        menu.EnterTab();
        menu.EnableTabs();
        // onTabSubmit adds 1 and onEnableTabs adds 10, so 11 means each event fired exactly once.
        Assert.Equal(11, entered);

        // Disabling the menu resets it to the first section, "Canciones".
        menu.gameObject.SetActive(false);
        Assert.Equal(new[] { true, false, false }, sections.Select(s => s.holder.activeSelf));
        Assert.Equal("Canciones", Get<string>(menu, "currentSection"));
    }

    [Fact]
    public void QuitFadesOutAndQuits()
    {
        var scene = StartLibrary(out _);
        scene.mainMenu.QuitApp();
        // After 1.25 s the volume must already be 0 but the game still running; by 1.75 s it must
        // have quit.
        Engine.Run(1.25f);
        Assert.Equal(0, AudioListener.volume);
        Assert.False(Engine.quit);
        Engine.Run(0.5f);
        Assert.True(Engine.quit);
    }
}
