/*
 * Tests the song library, Jukebox and its song buttons. Each test writes song folders to a fresh
 * temp folder with Harness.AddSong, then calls Harness.Start. Start runs the scene until every
 * button has finished loading. The tests read the jukebox's and buttons' fields by name with Get,
 * and check what is shown, the song lookups, search, random order, lyric reloading and the
 * handling of broken folders. SongButton.preventPlayOnSelect is static, so tests that rely on it
 * set it themselves.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static GameScene;
using static Harness;

/// <summary>The song library: Jukebox and its song buttons.</summary>
public class LibraryTests
{
    /// <summary>
    /// One lyric line whose part in parentheses the game displays differently; showAt and hideAt
    /// are in seconds of song time.
    /// </summary>
    const string Lyrics = "{\"lyrics\":[{\"lyric\":\"Hola (eco)\",\"showAt\":0.5,\"hideAt\":1.5}]}";

    /// <summary>
    /// The text after the data lines gives Uno difficulty 3 and one guest artist. Uno also gets an
    /// instrumental track and lyrics, and Dos has only vocals. Tests find songs by name, not by an
    /// assumed index.
    /// </summary>
    static GameScene StartLibrary(out string library)
    {
        library = TempFolder();
        AddSong(library, "Uno", Data("Uno", "Ana", "3\nInvitado"), vocals: 2, instrumental: 2, lyrics: Lyrics);
        AddSong(library, "Dos", Data("Dos", "Beto"), vocals: 2);
        return Start(library);
    }

    [Fact]
    public void LoadsEveryFolderAndMarksTheBrokenOnes()
    {
        string library = TempFolder();
        AddSong(library, "Uno", Data("Uno", "Ana", "3\nInvitado"), vocals: 2, instrumental: 2, lyrics: Lyrics);
        AddSong(library, "Dos", Data("Dos", "Beto"), vocals: 2);
        // This data.txt stops after five lines and has a word where the BPM number goes. The next
        // two folders lack a cover and song.mp3.
        AddSong(library, "SinDatos", "Sin Datos\nÁlbum\n2024\nNadie\nnúmero\n");
        AddSong(library, "SinPortada", Data("Sin Portada", "Nadie"), cover: false);
        AddSong(library, "SinAudio", Data("Sin Audio", "Nadie"), vocals: 0);
        var scene = Start(library);
        var jukebox = scene.jukebox;

        // Five folders give a count of four and two Error buttons, so one of the three broken
        // folders is expected to get no button at all.
        Assert.Equal("4 canciones", Get<TextMeshProUGUI>(jukebox, "songsCountDisplay").text);
        Assert.Equal(SongState.Loaded, Button(scene, "Uno").CurrentState);
        Assert.Equal(SongState.Loaded, Button(scene, "Dos").CurrentState);
        Assert.Equal(2, Buttons(scene).Count(b => b.CurrentState == SongState.Error));
        Assert.Equal(-1, jukebox.GetSongIndexFromVoiceCommand("nada"));

        var uno = Button(scene, "Uno");
        Assert.Equal("Uno", Get<TextMeshProUGUI>(uno, "songNameDisplay").text);
        Assert.Equal("Ana", Get<TextMeshProUGUI>(uno, "artistNameDisplay").text);

        var song = jukebox.GetSongByName("Uno");
        Assert.Equal(new[] { "Invitado" }, song.guestArtists);
        Assert.Equal(3, song.difficulty);
        // The cover fixture is 8 pixels wide.
        Assert.Equal(8, song.cover.width);
        // The tone is 2 s long. MP3 encoding may pad the end, hence the range.
        Assert.InRange(song.song.length, 2f, 2.2f);
        Assert.NotNull(song.instrumentalTrack);
        Assert.Equal("Hola (eco)", song.lyrics.lyrics[0].lyric);
        // Uno has no "vocals lyrics.json", so its vocals lyrics are expected to be the same object
        // as its normal lyrics.
        Assert.Same(song.lyrics, song.vocalsLyrics);
        // A data.txt with nothing after the voice-name line gives difficulty -1 and an empty,
        // non-null lyrics list.
        Assert.Equal(-1, jukebox.GetSongByName("Dos").difficulty);
        Assert.Empty(jukebox.GetSongByName("Dos").lyrics.lyrics);

        string heard = null;
        SpeechRecognitionEngine.current.onWordDetection += word => heard = word;
        // Engine.Say reaches only recognizers whose keyword list holds the exact phrase. Hearing
        // it back shows that the library registered "dos de Beto", built from Dos's voice name and
        // artist.
        Engine.Say("dos de Beto");
        Assert.Equal("dos de Beto", heard);
    }

    [Fact]
    public void StartsWithAnEmptySongsFolder()
    {
        // A folder with no songs must still load without exceptions.
        var scene = Start(TempFolder());

        Assert.Equal("0 canciones", Get<TextMeshProUGUI>(scene.jukebox, "songsCountDisplay").text);
        Assert.DoesNotContain(logs, l => l.type == LogType.Exception);
        scene.mainMenu.StartGame();
        // The quit command works in the game state even with no songs; the game is expected to
        // have quit within 2 s.
        Engine.Say("Abandonar Karaoke");
        Engine.Run(2);
        Assert.True(Engine.quit);
    }

    [Fact]
    public void SelectingASongShowsItAndPlaysItsPreview()
    {
        var scene = StartLibrary(out _);
        var jukebox = scene.jukebox;
        // The flag is static and shared. False lets the selection start the song's preview, which
        // the clip assert below relies on.
        SongButton.preventPlayOnSelect = false;
        int uno = jukebox.GetSongIndexByName("Uno");
        var song = jukebox.GetSongByIndex(uno);

        jukebox.EventSystemSelectSongButton(uno);

        Assert.Equal(uno, jukebox.currentSelectedSong);
        Assert.Equal("BPM: 120", Get<TextMeshProUGUI>(jukebox, "bpmDisplay").text);
        Assert.Equal("Duración: 0:02", Get<TextMeshProUGUI>(jukebox, "lengthDisplay").text);
        Assert.Equal("Género: Pop", Get<TextMeshProUGUI>(jukebox, "genreDisplay").text);
        Assert.Equal(song.GetArtists(), Get<TextMeshProUGUI>(jukebox, "artistDisplay").text);
        Assert.Contains("Invitado", song.GetArtists());
        Assert.Equal("Álbum Uno", Get<TextMeshProUGUI>(jukebox, "albumDisplay").text);
        Assert.Equal("2024", Get<TextMeshProUGUI>(jukebox, "releaseDateDisplay").text);
        Assert.Same(song.cover, Get<RawImage>(jukebox, "coverDisplay").texture);
        Assert.Equal(3, Get<GameObject[]>(jukebox, "difficultyStars").Count(s => s.activeSelf));
        // The average colour comes from the cover fixture, whose red channel is about 200/255,
        // about 0.78.
        Assert.InRange(song.averageColor.r, 0.7f, 0.85f);
        Assert.Equal(song.averageColor, Get<Image>(jukebox, "songInfoBGGradient").color);
        Assert.Equal(song.averageColor, Get<Image>(jukebox, "songInfoSeparator").color);
        Assert.Same(song.song, scene.music.AudioSource().clip);
        Assert.True(Get<Button>(jukebox, "singInstrumentalBTN").interactable);

        // The auto scroller moves the list on a later frame, so the position is read only after
        // one frame.
        var scroll = Get<ScrollRectListAutoScroll>(jukebox, "autoScroller").GetComponent<ScrollRect>();
        Engine.Frame(Engine.Step);
        float position = scroll.verticalNormalizedPosition;

        // True stops the next selection from starting a preview, so Uno's clip must keep playing
        // after Dos is selected.
        SongButton.preventPlayOnSelect = true;
        jukebox.EventSystemSelectSongButton(jukebox.GetSongIndexByName("Dos"));
        Engine.Frame(Engine.Step);
        // With two buttons, selecting the other song is expected to mirror the position: for
        // example, 1 becomes 0.
        Assert.Equal(1 - position, scroll.verticalNormalizedPosition);
        Assert.Same(song.song, scene.music.AudioSource().clip);
        // Dos has no instrumental track, so the instrumental button turns off. Its difficulty of
        // -1 lights no stars.
        Assert.False(Get<Button>(jukebox, "singInstrumentalBTN").interactable);
        Assert.Equal(0, Get<GameObject[]>(jukebox, "difficultyStars").Count(s => s.activeSelf));
    }

    [Fact]
    public void SearchHidesTheSongsThatDontMatch()
    {
        var scene = StartLibrary(out _);
        var jukebox = scene.jukebox;

        // The search ignores case and matches the song name, and "beto" below shows it also
        // matches the artist.
        jukebox.SearchSong("uNO");
        Assert.True(Button(scene, "Uno").gameObject.activeSelf);
        Assert.False(Button(scene, "Dos").gameObject.activeSelf);

        jukebox.SearchSong("beto");
        Assert.False(Button(scene, "Uno").gameObject.activeSelf);
        Assert.True(Button(scene, "Dos").gameObject.activeSelf);

        // An empty search shows every button again.
        jukebox.SearchSong("");
        Assert.All(Buttons(scene), b => Assert.True(b.gameObject.activeSelf));

        jukebox.SelectSearchBar();
        var searchBar = Get<Zalvoria_InputField>(jukebox, "searchBar");
        Assert.Same(searchBar.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.True(searchBar.isFocused);
    }

    [Fact]
    public void RandomSongsComeOnceEachBeforeAnyRepeats()
    {
        var scene = StartLibrary(out _);
        var jukebox = scene.jukebox;
        // After a reset, the first two picks must be 0 and 1 in some order, one each. Only after
        // both have come up may a pick repeat, so the third may be either.
        jukebox.ResetRandomSongs();

        Assert.Equal(new[] { 0, 1 }, new[] { jukebox.GetRandomSongIndex(), jukebox.GetRandomSongIndex() }.OrderBy(i => i));
        Assert.InRange(jukebox.GetRandomSongIndex(), 0, 1);
        Assert.Contains(jukebox.GetRandomSong(), jukebox.availableSongs);
    }

    [Fact]
    public void LooksSongsUpAndReloadsTheirLyrics()
    {
        var scene = StartLibrary(out string library);
        var jukebox = scene.jukebox;
        int uno = jukebox.GetSongIndexByName("Uno");

        Assert.Null(jukebox.GetSongByName("Tres"));
        // The basic-data lookup needs the name, the artist and the album to match; a wrong artist
        // alone gives -1.
        Assert.Equal(uno, jukebox.GetSongIndexByBasicData(new SongBasicData { songName = "Uno", artistName = "Ana", albumName = "Álbum Uno" }));
        Assert.Equal(-1, jukebox.GetSongIndexByBasicData(new SongBasicData { songName = "Uno", artistName = "Beto", albumName = "Álbum Uno" }));
        Assert.Equal(-1, jukebox.GetSongIndexByName("Tres"));
        Assert.Equal(uno, jukebox.GetSongIndexByName("Uno", "Ana"));
        Assert.Equal(-1, jukebox.GetSongIndexByName("Uno", "Beto"));
        Assert.Equal(uno, jukebox.GetSongIndexFromVoiceCommand("uno"));
        // A phrase ending in "de Beto" is expected to pick Beto's song even though "algo" is no
        // song name.
        Assert.Equal(jukebox.GetSongIndexByName("Dos"), jukebox.GetSongIndexFromVoiceCommand("algo de Beto"));
        Assert.Equal(-1, jukebox.GetSongIndexFromVoiceCommand("nada"));

        // ReloadLyrics reads lyrics.json from the folder again, so the file is rewritten on disk
        // first. The vocals lyrics must follow the new object.
        File.WriteAllText(library + "/Uno/lyrics.json", "{\"lyrics\":[{\"lyric\":\"Nueva\",\"showAt\":0,\"hideAt\":1}]}");
        jukebox.ReloadLyrics(uno);
        Assert.Equal("Nueva", jukebox.GetSongByIndex(uno).lyrics.lyrics[0].lyric);
        Assert.Same(jukebox.GetSongByIndex(uno).lyrics, jukebox.GetSongByIndex(uno).vocalsLyrics);
    }

    [Fact]
    public void ActsOnTheSongThatFailedToLoad()
    {
        string library = TempFolder();
        string broken = AddSong(library, "Rota", Data("Rota", "Nadie"), cover: false);
        var scene = Start(library);
        var jukebox = scene.jukebox;
        var warning = Get<GameObject>(jukebox, "corruptSongWarnHolder");

        // A single song uses the singular word.
        Assert.Equal("1 canción", Get<TextMeshProUGUI>(jukebox, "songsCountDisplay").text);
        Assert.Equal(SongState.Error, Buttons(scene)[0].CurrentState);
        Assert.DoesNotContain(logs, l => l.type == LogType.Exception);

        jukebox.OpenCorruptSongFolder();
        // The folder is expected to be opened through Application.OpenURL with its path, which
        // appears in the log.
        Assert.Contains(("OpenURL: " + broken, LogType.Log), logs);

        warning.SetActive(true);
        jukebox.SkipCorruptSong();
        Assert.False(warning.activeSelf);
        // Skipping stores the folder name, "Rota", in the skip list and hides the warning.
        Assert.Contains("Rota", Get<System.Collections.Generic.List<string>>(jukebox, "songsToSkipFromLoad"));

        jukebox.DeleteCorruptSongFolder();
        Assert.False(Directory.Exists(broken));
        var toast = Object.FindObjectsOfType<ToastNotification>(true)[0];
        Assert.Equal("Canción ELIMINADA", Get<TextMeshProUGUI>(toast, "messageDisplay").text);
        Assert.True(Get<GameObject>(toast, "holder").activeSelf);
        // The toast saying the song was deleted is expected to hide itself within 4 s.
        Engine.Run(4);
        Assert.False(Get<GameObject>(toast, "holder").activeSelf);
    }

    [Fact]
    public void LoadsTheSongThatPlaysInTheBackgroundAtTheSameTime()
    {
        string library = TempFolder(), name = System.Guid.NewGuid().ToString();
        string path = AddSong(library, name, Data(name, "Ana"));
        var scene = Start(library);

        Assert.Equal(SongState.Loaded, Buttons(scene)[0].CurrentState);
        // The only song in the library is the one Start plays in the background.
        Assert.True(scene.music.AudioSource().isPlaying);

        Song loaded = null;
        string broken = AddSong(library, "Rota", Data("Rota", "Nadie"), cover: false);
        // The song that is already playing is loaded again alongside a broken folder. The good
        // load must still call back with a song within 1 s, whatever the broken one does.
        Jukebox.LoadSongFromPath(path, (song, error) => loaded = song);
        Jukebox.LoadSongFromPath(broken, (song, error) => { });
        Engine.Run(1);
        Assert.NotNull(loaded);
    }

    [Fact]
    public void OpenInFileBrowserReturnsQuietlyWithoutAFileBrowser()
    {
        // There is no assert: the test passes as long as the call throws nothing when no file
        // browser is present.
        Jukebox.OpenInFileBrowser(TempFolder());
    }
}
