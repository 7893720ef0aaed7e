/*
 * Builds the song library from a songs folder in which each subfolder holds a data.txt of metadata
 * lines plus cover, audio and lyrics files. Awake starts _loadSongsOneByOne, which reads only the
 * metadata of every folder, creates one list button per readable song and registers speech
 * phrases, then asks each button in turn to load its song and waits until it reports Loaded or
 * Error. RefreshSongsList loads every file inline instead, and on a broken folder it opens a
 * warning dialog and pauses until a dialog button releases it. LoadSongFromPath runs
 * _getSongFromPath, which reports a finished Song or an error text through a callback and caches
 * covers by album name. Selection, search and random-pick methods all index into the shared
 * availableSongs list, the same indexes the buttons store.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class Jukebox : MonoBehaviour
{
    #region Internal data
    /// <summary>
    /// Rebuilt from empty on every refresh, so any index held from before a refresh may point at a
    /// different song afterwards.
    /// </summary>
    [HideInInspector] public List<Song> availableSongs;
    /// <summary>
    /// Pool of song indexes not yet drawn by GetRandomSongIndex; drawing removes an index and an
    /// empty pool is refilled, so each index comes out once per cycle.
    /// </summary>
    List<int> availableRandomSongs = new List<int>();
    /// <summary>
    /// Destroyed and cleared together with availableSongs at the start of each load; in
    /// _loadSongsOneByOne the button at position n shows availableSongs[n].
    /// </summary>
    List<SongButton> generatedButtons = new List<SongButton>();
    /// <summary>
    /// -1 means nothing selected yet; GetCurrentSelectedSong needs a real index, so it should only
    /// be called after a selection.
    /// </summary>
    [HideInInspector] public int currentSelectedSong = -1;
    /// <summary>
    /// Stays empty until Start has run, so a selection made before then colors no UI elements.
    /// </summary>
    List<ISongColorBinder> colorBinders = new List<ISongColorBinder>();
    #endregion Internal data

    #region Corrupt Song UI
    [Foldout("Corrupt Song UI", true)]

    [SerializeField] GameObject corruptSongWarnHolder;
    [SerializeField] TextMeshProUGUI corruptSongNameDisplay;
    [SerializeField] TextMeshProUGUI corruptSongErrorMessageDisplay;
    [SerializeField] Button openCorruptSongBTN;
    #endregion Corrupt Song UI

    #region Buttons UI
    [Foldout("Buttons UI", true)]

    [SerializeField] SongButton songButtonTemplate;
    [SerializeField] Transform songsListDisplay;
    #endregion Buttons UI

    #region Song Info UI
    [Foldout("Song Info UI", true)]

    [SerializeField] RawImage coverDisplay;
    [SerializeField] Image songInfoBGGradient;
    [SerializeField] Image songInfoSeparator;
    [SerializeField] TextMeshProUGUI songNameDisplay;
    [SerializeField] TextMeshProUGUI bpmDisplay;
    [SerializeField] TextMeshProUGUI lengthDisplay;
    [SerializeField] TextMeshProUGUI genreDisplay;
    [SerializeField] TextMeshProUGUI artistDisplay;
    [SerializeField] TextMeshProUGUI albumDisplay;
    [SerializeField] TextMeshProUGUI releaseDateDisplay;
    [Space]
    [SerializeField] GameObject[] difficultyStars;
    #endregion Song Info UI

    #region Other
    [Foldout("Other", true)]

    [SerializeField] Button singInstrumentalBTN;
    [Space]
    [SerializeField] TMPro.Zalvoria_InputField searchBar;
    [SerializeField] ScrollRectListAutoScroll autoScroller;
    [SerializeField] TextMeshProUGUI songsCountDisplay;
    public SpeechRecognitionEngine speechRecognition;
    #endregion Other

    #region Caching
    /// <summary>
    /// Static, so one texture per album name is shared by every song of that album and kept across
    /// refreshes and instances.
    /// </summary>
    private static Dictionary<string, Texture2D> cachedCovers = new Dictionary<string, Texture2D>();
    #endregion Caching

    #region Error checking
    /// <summary>
    /// Folder of the song being loaded; the open and delete buttons of the warning dialog act on
    /// this path.
    /// </summary>
    private string corruptSongPath;
    /// <summary>
    /// Folder name shown in the warning dialog and compared against songsToSkipFromLoad.
    /// </summary>
    private string currentSongInLoadFolderName;

    private string errorMessage;
    /// <summary>
    /// Loading gate: RefreshSongsList halts on false until a dialog button sets it back to true,
    /// while _loadSongsOneByOne drops the failed folder and resets it at once.
    /// </summary>
    private bool canIterateSongs;
    /// <summary>
    /// Counts folders skipped in RefreshSongsList so that i - skippedSongs equals the song's
    /// position in availableSongs; with folder 1 of 0..3 skipped, folder 2 gets index 1.
    /// </summary>
    int skippedSongs = 0;
    /// <summary>
    /// Folder names the user chose to skip; nothing here clears it, so a skipped folder stays out
    /// of later loads in RefreshSongsList.
    /// </summary>
    List<string> songsToSkipFromLoad = new List<string>();

    /// <summary>
    /// Handle to the running load, so RefreshAvailableSongs can stop it before starting another;
    /// each load sets it to null when it finishes.
    /// </summary>
    Coroutine songLoadCoroutine = null;
    #endregion Error checking

    /// <summary>
    /// False while a load is rebuilding the lists, true once they hold the new songs.
    /// </summary>
    public static bool isReady;

    #region Internal code
    private void Awake()
    {
        // Seeds from the millisecond part of the clock, so there are only 1000 possible random
        // sequences.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);

        // Must be set before any call to the static LoadSongFromPath, which starts its coroutine
        // on this instance.
        current = this;

        RefreshAvailableSongs();
    }

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        // Waits for the end of the first frame before searching, so the lookup runs after the
        // scene's objects have initialized.
        colorBinders = UniversalFunctions.FindInterface<ISongColorBinder>(true); //Look for all UI elements that implement the color changing interface.
    }

    /// <summary>
    /// Fills the info panel from the song at index, tints the color binders, shows the difficulty
    /// stars, then plays the instrumental preview unless the one-shot flag asks to skip it.
    /// </summary>
    public void SetCurrentSelectedSong(int index)
    {
        currentSelectedSong = index;

        var song = GetSongByIndex(index);

        coverDisplay.texture = song.cover;
        songNameDisplay.text = song.songName;
        bpmDisplay.text = "BPM: " + song.bpm.ToString();
        lengthDisplay.text = "Duración: " + song.length;
        genreDisplay.text = "Género: " + song.genre;
        artistDisplay.text = song.GetArtists();
        albumDisplay.text = song.albumName;
        releaseDateDisplay.text = song.releaseDate;

        foreach (var b in colorBinders)
            try { b.SetColor(song.averageColor); } catch { continue; } /*This will set the color on the UI elements that support it.*/

        #region Setup difficulty stars UI
        // All stars are hidden first so a lower difficulty does not leave stars from the previous
        // song visible.
        foreach (var star in difficultyStars)
            star.SetActive(false);

        // Shows the first difficulty stars; a missing difficulty is stored as -1 and shows none,
        // and the loop expects difficulty to be at most difficultyStars.Length.
        for (int i = 0; i < song.difficulty; i++)
            difficultyStars[i].SetActive(true);
        #endregion

        // The flag suppresses playback for exactly one selection and is reset here, so the next
        // selection plays again.
        if (SongButton.preventPlayOnSelect)
            SongButton.preventPlayOnSelect = false;
        else
            AudioSourceManager.instrumental.PlaySong(song, true);

        // The sing-over-instrumental button is enabled only when an instrumental clip was loaded.
        singInstrumentalBTN.interactable = song.instrumentalTrack != null;
    }
    public Song GetCurrentSelectedSong() => availableSongs[currentSelectedSong];
    public Song GetSongByIndex(int index) => availableSongs[index];
    /// <summary>
    /// Picks uniformly with repeats allowed, unlike GetRandomSongIndex, which draws without
    /// repeats.
    /// </summary>
    public Song GetRandomSong() => availableSongs[UnityEngine.Random.Range(0, availableSongs.Count)];

    /// <summary>
    /// Exact, case-sensitive match on the song name; returns the first match in list order, or null
    /// if none matches.
    /// </summary>
    public Song GetSongByName(string songName)
    {
        foreach (var song in availableSongs)
            if (song.songName == songName)
                return song;

        return null;
    }

    /// <summary>
    /// A song matches only when name, artist and album are all equal; returns -1 if none matches.
    /// </summary>
    public int GetSongIndexByBasicData(SongBasicData data)
    {
        for (int i = 0; i < availableSongs.Count; i++)
        {
            var song = availableSongs[i];

            if (data.songName == song.songName && data.artistName == song.artistName && data.albumName == song.albumName)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Tests whether the given text contains the stored name, so the text "Title (Live)" matches a
    /// stored "Title"; the first match in list order wins.
    /// </summary>
    public int GetSongIndexByName(string songName)
    {
        for (int i = 0; i < availableSongs.Count; i++)
            if (songName.Contains(availableSongs[i].songName))
                return i;

        return -1;
    }
    /// <summary>
    /// Both the song name and the artist name must be contained in their given texts.
    /// </summary>
    public int GetSongIndexByName(string songName, string artistName)
    {
        for (int i = 0; i < availableSongs.Count; i++)
            if (songName.Contains(availableSongs[i].songName) && artistName.Contains(availableSongs[i].artistName))
                return i;

        return -1;
    }

    /// <summary>
    /// A command containing only an artist name matches that artist's first song in list order;
    /// returns -1 if nothing is contained.
    /// </summary>
    public int GetSongIndexFromVoiceCommand(string command)
    {
        for (int i = 0; i < availableSongs.Count; i++)
            if (command.Contains(availableSongs[i].voiceCommandName) || command.Contains(availableSongs[i].artistName))
                return i;

        return -1;
    }

    /// <summary>
    /// Draws a random index from the pool and removes it; with 3 songs, three calls return 0, 1 and
    /// 2 in some order before the pool refills.
    /// </summary>
    public int GetRandomSongIndex()
    {
        if (availableRandomSongs.Count == 0)
            ResetRandomSongs();

        int index = UnityEngine.Random.Range(0, availableRandomSongs.Count);
        int song = availableRandomSongs[index];

        availableRandomSongs.RemoveAt(index);

        return song;
    }

    /// <summary>
    /// Hidden buttons are skipped; if several active buttons share the index, the last one in the
    /// list ends up selected.
    /// </summary>
    public void EventSystemSelectSongButton(int index)
    {
        foreach (var button in generatedButtons)
            if (button.CurrentSong == index && button.gameObject.activeInHierarchy)
                EventSystem.current.SetSelectedGameObject(button.gameObject);
    }

    public void EventSystemSelectFirstSongButton()
    {
        foreach (var button in generatedButtons)
            if (button.gameObject.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(button.gameObject);
                break;
            }
    }

    /// <summary>
    /// Always restarts the metadata-first loader; RefreshSongsList schedules this method with
    /// Invoke by name, so renaming it breaks that retry.
    /// </summary>
    public void RefreshAvailableSongs()
    {
        if (songLoadCoroutine != null)
            StopCoroutine(songLoadCoroutine);

        songLoadCoroutine = StartCoroutine(_loadSongsOneByOne());
    }

    public void SelectSearchBar()
    {
        EventSystem.current.SetSelectedGameObject(searchBar.gameObject);
        searchBar.ActivateInputField();
    }

    /// <summary>
    /// An empty string shows every button; otherwise a button stays visible when its song or artist
    /// name contains the terms, compared in upper case so that case is ignored.
    /// </summary>
    public void SearchSong(string terms)
    {
        if (terms == string.Empty)
        {
            foreach (var song in generatedButtons) //Disable search.
                song.gameObject.SetActive(true);

            return;
        }

        foreach (var song in generatedButtons)
            song.gameObject.SetActive(GetSongByIndex(song.CurrentSong).songName.ToUpper().Contains(terms.ToUpper()) || GetSongByIndex(song.CurrentSong).artistName.ToUpper().Contains(terms.ToUpper()));
    }

    /// <summary>
    /// Re-reads the lyrics from disk; vocals lyrics fall back to the same object as the main
    /// lyrics, or to an empty holder when neither file exists. Unlike the loaders, this method does
    /// not catch JSON read errors.
    /// </summary>
    public void ReloadLyrics(int index)
    {
        if (File.Exists(availableSongs[index].mainPath + "/lyrics.json"))
            availableSongs[index].lyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(availableSongs[index].mainPath + "/lyrics.json"));
        else
            availableSongs[index].lyrics = new LyricsHolder();

        if (File.Exists(availableSongs[index].mainPath + "/vocals lyrics.json"))
            availableSongs[index].vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(availableSongs[index].mainPath + "/vocals lyrics.json"));
        else
        {
            if (File.Exists(availableSongs[index].mainPath + "/lyrics.json"))
                availableSongs[index].vocalsLyrics = availableSongs[index].lyrics;
            else
                availableSongs[index].vocalsLyrics = new LyricsHolder();
        }
    }

    /// <summary>
    /// Refills the pool with every index from 0 to Count - 1.
    /// </summary>
    public void ResetRandomSongs()
    {
        availableRandomSongs.Clear();

        for (int i = 0; i < availableSongs.Count; i++)
            availableRandomSongs.Add(i);
    }

    #region Song loading error checking
    /// <summary>
    /// allowFolderOpen hides the open-folder button when false.
    /// </summary>
    void OpenErrorMessageAtSongRefresh(string errorMessage, bool allowFolderOpen = true)
    {
        corruptSongWarnHolder.SetActive(true);
        corruptSongNameDisplay.text = currentSongInLoadFolderName;
        corruptSongErrorMessageDisplay.text = errorMessage;
        openCorruptSongBTN.gameObject.SetActive(allowFolderOpen);
    }

    /// <summary>
    /// Releases the paused load; the loader then schedules a full reload in which this folder is
    /// skipped.
    /// </summary>
    public void SkipCorruptSong()
    {
        songsToSkipFromLoad.Add(currentSongInLoadFolderName);
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
    }

    /// <summary>
    /// Releases the paused load without skipping, so the same folder is read again on the reload,
    /// for example after its files were fixed.
    /// </summary>
    public void ReloadCorruptSong()
    {
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
    }

    public void OpenCorruptSongFolder() => Application.OpenURL(corruptSongPath);
    /// <summary>
    /// The flag is set before the recursive delete, but the paused coroutine resumes only on a
    /// later frame, so the folder is already gone when the reload runs.
    /// </summary>
    public void DeleteCorruptSongFolder()
    {
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
        Directory.Delete(corruptSongPath, true);
        ToastNotification.Show("Canción ELIMINADA", ToastNotification.NotificationType.Error);
    }
    #endregion Song loading error checking

    public static Jukebox current;

    /// <summary>
    /// Inline loader that reads data, cover, audio and lyrics for each folder in turn; songID, when
    /// not -1, afterwards reloads that one song through LoadSongFromPath and replaces it in place.
    /// </summary>
    IEnumerator RefreshSongsList(int songID = -1)
    {
        yield return new WaitForEndOfFrame();

        // Blocks until the songs folder path is known, since Directory.GetDirectories needs it.
        if (string.IsNullOrEmpty(MainMenu.songsFolder))
            yield return new WaitUntil(() => !string.IsNullOrEmpty(MainMenu.songsFolder));

        isReady = false;
        canIterateSongs = true;
        skippedSongs = 0;

        // Buttons are destroyed before the lists are cleared, while the references to them still
        // exist.
        foreach (var button in generatedButtons)
            Destroy(button.gameObject);

        availableSongs.Clear();
        generatedButtons.Clear();

        var songFolders = Directory.GetDirectories(MainMenu.songsFolder);

        // With no folders the method still marks the library ready and starts speech recognition,
        // so callers waiting on either are not stuck.
        if (songFolders.Length == 0)
        {
            songsCountDisplay.text = "0 canciones";
            isReady = true;
            speechRecognition.InitializeRecognitionEngine();
            songLoadCoroutine = null;
            yield break;
        }

        for (int i = 0; i < songFolders.Length; i++)
        {
            var tmpSong = new Song();
            tmpSong.mainPath = songFolders[i];
            corruptSongPath = songFolders[i];
            currentSongInLoadFolderName = new DirectoryInfo(songFolders[i]).Name;

            bool skip = false;

            // Every entry of the skip list is compared, so a skipped folder adds to skippedSongs
            // and loads nothing.
            foreach (string skippable in songsToSkipFromLoad)
            {
                if (skippable == currentSongInLoadFolderName)
                {
                    skippedSongs++;
                    skip = true;
                }
            }

            if (skip)
                continue; /*Skip song if found*/
            else
            {
                try
                {
                    var dataLines = File.ReadAllLines($"{songFolders[i]}/data.txt");

                    tmpSong.songName = dataLines[0];
                    tmpSong.albumName = dataLines[1];
                    tmpSong.releaseDate = dataLines[2];
                    tmpSong.artistName = dataLines[3];
                    tmpSong.bpm = int.Parse(dataLines[4]);
                    tmpSong.length = dataLines[5];
                    tmpSong.genre = dataLines[6];
                    tmpSong.voiceCommandName = dataLines[7];

                    try { tmpSong.difficulty = int.Parse(dataLines[8]); } catch { tmpSong.difficulty = -1; } /*Line 9 is the difficulty (optional), so: if the song does not contain difficulty, load the guest artists*/

                    for (int j = tmpSong.difficulty == -1 ? 8 : 9; j < dataLines.Length; j++) //Load the guest artists
                        tmpSong.guestArtists.Add(dataLines[j]);
                }
                catch
                {
                    canIterateSongs = false;
                    errorMessage = "No es posible leer el archivo 'data.txt'";
                }

                // On failure the dialog opens and the coroutine waits for a button, pauses
                // briefly, schedules a full reload and ends; it never resumes from this folder.
                if (canIterateSongs == false)
                {
                    OpenErrorMessageAtSongRefresh(errorMessage);

                    yield return new WaitUntil(() => canIterateSongs);
                    yield return new WaitForSeconds(0.1f);
                    Invoke("RefreshAvailableSongs", 0.3f);
                    yield break;
                }

                if (File.Exists(songFolders[i] + "/cover.jpg"))
                {
                    byte[] imgData = File.ReadAllBytes(songFolders[i] + "/cover.jpg");

                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(imgData);
                    tmpSong.cover = tex;
                }
                else
                {
                    canIterateSongs = false;
                    errorMessage = "Falta el archivo 'cover.jpg'";
                }

                if (canIterateSongs == false)
                {
                    OpenErrorMessageAtSongRefresh(errorMessage);

                    yield return new WaitUntil(() => canIterateSongs);
                    yield return new WaitForSeconds(0.1f);
                    Invoke("RefreshAvailableSongs", 0.3f);
                    yield break;
                }

                // Each audio file is optional on its own; only the absence of both is an error,
                // checked below.
                if (File.Exists(songFolders[i] + "/song.mp3"))
                {
                    yield return StartCoroutine(GetAudioFileAsync(songFolders[i] + "/song.mp3", "song.mp3", (aud) => { tmpSong.song = aud; }));
                }

                if (File.Exists(songFolders[i] + "/instrumental.mp3"))
                {
                    yield return StartCoroutine(GetAudioFileAsync(songFolders[i] + "/instrumental.mp3", "instrumental.mp3", (aud) => { tmpSong.instrumentalTrack = aud; }));
                }

                // A present file that failed to read also lands here with a null clip, and
                // GetAudioFileAsync has already cleared the gate flag.
                if (tmpSong.instrumentalTrack == null && tmpSong.song == null)
                {
                    canIterateSongs = false;
                    errorMessage = "La canción no cuenta con archivos de audio.";
                }

                if (canIterateSongs == false)
                {
                    OpenErrorMessageAtSongRefresh(errorMessage);

                    yield return new WaitUntil(() => canIterateSongs);
                    yield return new WaitForSeconds(0.1f);
                    Invoke("RefreshAvailableSongs", 0.3f);
                    yield break;
                }

                try
                {
                    // Missing lyrics.json leaves lyrics unset; vocals lyrics fall back to the main
                    // lyrics object or to an empty holder.
                    if (File.Exists(songFolders[i] + "/lyrics.json"))
                        tmpSong.lyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(songFolders[i] + "/lyrics.json"));
                    else
                        tmpSong.vocalsLyrics = new LyricsHolder();

                    if (File.Exists(songFolders[i] + "/vocals lyrics.json"))
                        tmpSong.vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(songFolders[i] + "/vocals lyrics.json"));
                    else
                    {
                        if (File.Exists(songFolders[i] + "/lyrics.json"))
                            tmpSong.vocalsLyrics = tmpSong.lyrics;
                        else
                            tmpSong.vocalsLyrics = new LyricsHolder();
                    }
                }
                catch
                {
                    canIterateSongs = false;
                    errorMessage = "No se pudieron leer las letras de la canción.";
                }

                if (canIterateSongs == false)
                {
                    OpenErrorMessageAtSongRefresh(errorMessage);

                    yield return new WaitUntil(() => canIterateSongs);
                    yield return new WaitForSeconds(0.1f);
                    Invoke("RefreshAvailableSongs", 0.3f);
                    yield break;
                }

                availableSongs.Add(tmpSong);

                SongButton tmpSB = Instantiate(songButtonTemplate, songsListDisplay).GetComponent<SongButton>();
                // The index subtracts skipped folders so the button points at this song's position
                // in availableSongs.
                tmpSB.SetData(i - skippedSongs);

                generatedButtons.Add(tmpSB);

                #region Speech Recognition
                // Three speech phrases per song: the artist, the voice command name, and both
                // joined with " de ".
                speechRecognition.AddWordToList(tmpSong.artistName);
                speechRecognition.AddWordToList(tmpSong.voiceCommandName);
                speechRecognition.AddWordToList(tmpSong.voiceCommandName + " de " + tmpSong.artistName);
                #endregion

                yield return null;
            }
        }

        // "N0" inserts group separators, and a count of exactly 1 takes the singular word.
        songsCountDisplay.text = availableSongs.Count.ToString("N0") + (availableSongs.Count == 1 ? " canción" : " canciones");

        if (autoScroller)
            autoScroller.GetChildren();

        speechRecognition.InitializeRecognitionEngine();

        // The single-song reload runs only after the whole list and its buttons exist, since it
        // replaces entries at songID in both.
        if (songID != -1)
        {
            Debug.Log("Loading single song");
            yield return new WaitForEndOfFrame(); /*Wait for the previous sound to be loaded.*/

            var song = availableSongs[songID];
            // The path is rebuilt from the artist and song names rather than from mainPath, so it
            // is found only when the folder is named "<artist> - <song>" after invalid characters
            // are removed.
            var path = MainMenu.songsFolder + '/' + MainMenu.current.RemoveInvalidChars(song.artistName) + " - " + MainMenu.current.RemoveInvalidChars(song.songName);

            if (Directory.Exists(path))
                LoadSongFromPath(path, (loadedSong, e) =>
                {
                    availableSongs.RemoveAt(songID);
                    availableSongs.Insert(songID, loadedSong);

                    generatedButtons[songID].RefreshData();
                });
        }

        isReady = true;

        songLoadCoroutine = null;
    }

    /// <summary>
    /// Two passes: the first reads only data.txt and creates a song and a button for each readable
    /// folder; the second asks the buttons one by one to load their full song.
    /// </summary>
    IEnumerator _loadSongsOneByOne()
    {
        yield return new WaitForEndOfFrame();

        if (string.IsNullOrEmpty(MainMenu.songsFolder))
            yield return new WaitUntil(() => !string.IsNullOrEmpty(MainMenu.songsFolder));

        isReady = false;
        canIterateSongs = true;

        foreach (var button in generatedButtons)
            Destroy(button.gameObject);

        availableSongs.Clear();
        generatedButtons.Clear();

        var songFolders = Directory.GetDirectories(MainMenu.songsFolder);

        if (songFolders.Length == 0)
        {
            songsCountDisplay.text = "0 canciones";
            isReady = true;
            speechRecognition.InitializeRecognitionEngine();
            songLoadCoroutine = null;
            yield break;
        }

        for (int i = 0; i < songFolders.Length; i++)
        {
            Song tmpSong = new Song();
            tmpSong.mainPath = songFolders[i];

            // Added before parsing so Count - 1 is its index; it is removed again if parsing
            // fails.
            availableSongs.Add(tmpSong);

            try
            {
                var dataLines = File.ReadAllLines($"{tmpSong.mainPath}/data.txt");

                tmpSong.songName = dataLines[0];
                tmpSong.albumName = dataLines[1];
                tmpSong.releaseDate = dataLines[2];
                tmpSong.artistName = dataLines[3];
                tmpSong.bpm = int.Parse(dataLines[4]);
                tmpSong.length = dataLines[5];
                tmpSong.genre = dataLines[6];
                tmpSong.voiceCommandName = dataLines[7];

                try { tmpSong.difficulty = int.Parse(dataLines[8]); } catch { tmpSong.difficulty = -1; } /*Line 9 is the difficulty (optional), so: if the song does not contain difficulty, load the guest artists*/

                for (int j = tmpSong.difficulty == -1 ? 8 : 9; j < dataLines.Length; j++) //Load the guest artists
                    tmpSong.guestArtists.Add(dataLines[j]);
            }
            catch
            {
                canIterateSongs = false;
                errorMessage = "No es posible leer el archivo 'data.txt'";
            }

            // No dialog here: the failed folder is dropped and the flag reset so the next folder
            // proceeds, and later indexes stay gap-free because buttons use Count - 1.
            if (canIterateSongs == false)
            {
                availableSongs.Remove(tmpSong);
                canIterateSongs = true;
                continue;
            }

            SongButton tmpSB = Instantiate(songButtonTemplate, songsListDisplay).GetComponent<SongButton>();
            tmpSB.SetData(availableSongs.Count - 1);

            generatedButtons.Add(tmpSB);

            #region Speech Recognition
            speechRecognition.AddWordToList(tmpSong.artistName);
            speechRecognition.AddWordToList(tmpSong.voiceCommandName);
            speechRecognition.AddWordToList(tmpSong.voiceCommandName + " de " + tmpSong.artistName);
            #endregion
        }

        isReady = true;

        speechRecognition.InitializeRecognitionEngine();

        songsCountDisplay.text = availableSongs.Count.ToString("N0") + (availableSongs.Count == 1 ? " canción" : " canciones");

        // The random pool must be rebuilt after each load because the song count and indexes may
        // have changed.
        ResetRandomSongs(); //Used in random selection

        // Sequential: a button that never reaches Loaded or Error stops every later button from
        // loading and leaves songLoadCoroutine set.
        foreach (var sb in generatedButtons)
        {
            sb.LoadSong();
            yield return new WaitUntil(() => sb.CurrentState == SongState.Loaded || sb.CurrentState == SongState.Error);
        }

        if (autoScroller)
            autoScroller.GetChildren();

        songLoadCoroutine = null;
    }

    /// <summary>
    /// Loads an MP3 through UnityWebRequestMultimedia. On an error it clears the class-level
    /// canIterateSongs flag, sets errorMessage and passes null to the callback; otherwise it passes
    /// the clip.
    /// </summary>
    IEnumerator GetAudioFileAsync(string path, string clipName, System.Action<AudioClip> callback)
    {
        var request = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.MPEG);

        yield return request.SendWebRequest();

        // A null or empty error string means the request succeeded.
        if (request.error != null && request.error != string.Empty)
        {
            canIterateSongs = false;
            errorMessage = "No se pudo leer el archivo '" + clipName + "'";
            callback(null);

            yield break;
        }
        else
        {
            ((DownloadHandlerAudioClip)request.downloadHandler).streamAudio = true;

            callback(DownloadHandlerAudioClip.GetContent(request));
        }
    }

    /// <summary>
    /// Static entry point that uses current, so it works only after Awake has run.
    /// </summary>
    public static void LoadSongFromPath(string path, System.Action<Song, string> callback)
    {
        current.StartCoroutine(current._getSongFromPath(path, callback)); //Loads a song directly from the given path
    }

    /// <summary>
    /// Runs the same stages as the inline loader, but at the first failing stage it calls
    /// callback(null, text) and stops instead of opening the dialog; on success it calls
    /// callback(song, empty string).
    /// </summary>
    IEnumerator _getSongFromPath(string path, System.Action<Song, string> callback)
    {
        var tmpSong = new Song();
        tmpSong.mainPath = path;
        corruptSongPath = path;
        currentSongInLoadFolderName = new DirectoryInfo(path).Name;
        bool canIterateSongs = true; //Each load keeps its own flag: the background song and a button may load at the same time.

        try
        {
            var dataLines = File.ReadAllLines($"{path}/data.txt");

            tmpSong.songName = dataLines[0];
            tmpSong.albumName = dataLines[1];
            tmpSong.releaseDate = dataLines[2];
            tmpSong.artistName = dataLines[3];
            tmpSong.bpm = int.Parse(dataLines[4]);
            tmpSong.length = dataLines[5];
            tmpSong.genre = dataLines[6];
            tmpSong.voiceCommandName = dataLines[7];

            try { tmpSong.difficulty = int.Parse(dataLines[8]); } catch { tmpSong.difficulty = -1; } /*Line 9 is the difficulty (optional), so: if the song does not contain difficulty, load the guest artists*/

            for (int j = tmpSong.difficulty == -1 ? 8 : 9; j < dataLines.Length; j++) //Load the guest artists
                tmpSong.guestArtists.Add(dataLines[j]);
        }
        catch
        {
            canIterateSongs = false;
            errorMessage = "No es posible leer el archivo 'data.txt'";
        }

        if (canIterateSongs == false)
        {
            callback(null, "No se pudo leer la información básica (.TXT) de la canción. Error en formato, archivo corrupto o inexistente.");

            yield break;
        }

        // Songs of the same album share one cover: a cached hit skips reading this folder's
        // cover.jpg even if that file differs or is missing.
        var cachedCover = GetCachedCover(tmpSong.albumName);

        if (cachedCover != null)
        {
            tmpSong.cover = cachedCover;
            yield return new WaitForEndOfFrame();

            tmpSong.averageColor = MainMenu.current.AverageColorFromTexture(tmpSong.cover, 1f); //Get average color for UI use. 
        }
        else
        {
            if (File.Exists(path + "/cover.jpg"))
            {
                WWW www = new WWW("file://" + path + "/cover.jpg");
                yield return www;

                if (www.error == null || www.error == string.Empty)
                {
                    tmpSong.cover = www.texture;

                    tmpSong.averageColor = MainMenu.current.AverageColorFromTexture(tmpSong.cover, 1f); //Get average color for UI use. 
                    // Cached only after a successful read, keyed by album name.
                    cachedCovers[tmpSong.albumName] = tmpSong.cover;
                }
                else
                {
                    canIterateSongs = false;
                    errorMessage = "No se pudo leer el archivo 'cover.jpg'";
                }
            }
            else
            {
                canIterateSongs = false;
                errorMessage = "Falta el archivo 'cover.jpg'";
            }
        }

        if (canIterateSongs == false)
        {
            callback(null, "No se pudo abrir la portada (.PNG) de la canción. Archivo corrupto o inexistente.");

            yield break;
        }

        if (File.Exists(path + "/instrumental.mp3"))
        {
            // Each callback ANDs the local flag with success, so a present but unreadable audio
            // file fails the whole load.
            yield return StartCoroutine(GetAudioFileAsync(path + "/instrumental.mp3", "instrumental.mp3", (aud) => { tmpSong.instrumentalTrack = aud; canIterateSongs &= aud != null; }));
        }

        if (File.Exists(path + "/song.mp3"))
        {
            yield return StartCoroutine(GetAudioFileAsync(path + "/song.mp3", "song.mp3", (aud) => { tmpSong.song = aud; canIterateSongs &= aud != null; }));
        }
        else
            tmpSong.song = tmpSong.instrumentalTrack;

        if (tmpSong.instrumentalTrack == null && tmpSong.song == null)
        {
            canIterateSongs = false;
            errorMessage = "La canción no cuenta con archivos de audio.";
        }

        if (canIterateSongs == false)
        {
            callback(null, "No se pudo abrir el audio (.MP3) de la canción. Archivo corrupto o inexistente.");

            yield break;
        }

        try
        {
            if (File.Exists(path + "/lyrics.json"))
                tmpSong.lyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(path + "/lyrics.json"));
            else
                tmpSong.vocalsLyrics = new LyricsHolder();

            if (File.Exists(path + "/vocals lyrics.json"))
                tmpSong.vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(path + "/vocals lyrics.json"));
            else
            {
                if (File.Exists(path + "/lyrics.json"))
                    tmpSong.vocalsLyrics = tmpSong.lyrics;
                else
                    tmpSong.vocalsLyrics = new LyricsHolder();
            }
        }
        catch
        {
            canIterateSongs = false;
            errorMessage = "No se pudieron leer las letras de la canción.";
        }

        if (canIterateSongs == false)
        {
            callback(null, "No se pudo leer la letra (.JSON) de la canción. Error en formato JSON, archivo corrupto o inexistente.");

            yield break;
        }

        callback(tmpSong, string.Empty);

        yield return null;
    }

    /// <summary>
    /// Returns null for an album that has no cached cover.
    /// </summary>
    Texture2D GetCachedCover(string albumName)
    {
        if (cachedCovers.ContainsKey(albumName))
            return cachedCovers[albumName];
        else
            return null;
    }

    /// <summary>
    /// Normalizes slashes and wraps the path in quotes for the open command; a folder is opened and
    /// a file is revealed with -R. A Win32Exception, which Process.Start throws when the command
    /// cannot be started, is ignored.
    /// </summary>
    static void OpenInMacFileBrowser(string path)
    {
        bool openInsidesOfFolder = false;

        // try mac
        string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

        if (Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        if (!macPath.StartsWith("\""))
        {
            macPath = "\"" + macPath;
        }

        if (!macPath.EndsWith("\""))
        {
            macPath = macPath + "\"";
        }

        // "/Songs/a.mp3", if not a directory, becomes the arguments -R "/Songs/a.mp3".
        string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

        try
        {
            System.Diagnostics.Process.Start("open", arguments);
        }
        catch (Win32Exception e)
        {
            // tried to open mac finder in windows
            // just silently skip error
            e.HelpLink = ""; // do anything with this variable to silence warning about not using it
        }
    }

    /// <summary>
    /// Converts to backslashes; a folder is opened with /root, and a file is highlighted in its
    /// folder with /select.
    /// </summary>
    static void OpenInWinFileBrowser(string path)
    {
        bool openInsidesOfFolder = false;

        // try windows
        string winPath = path.Replace("/", "\\"); // windows explorer doesn't like forward slashes

        if (Directory.Exists(winPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        try
        {
            // "C:/Songs/a.mp3", if not a directory, becomes the arguments /select,C:\Songs\a.mp3.
            System.Diagnostics.Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath);
        }
        catch (Win32Exception e)
        {
            // tried to open win explorer in mac
            // just silently skip error
            e.HelpLink = ""; // do anything with this variable to silence warning about not using it
        }
    }

    /// <summary>
    /// Tries both file browsers with no platform check, relying on the wrong platform's attempt
    /// failing with a Win32Exception that is ignored.
    /// </summary>
    public static void OpenInFileBrowser(string path)
    {
        OpenInWinFileBrowser(path);
        OpenInMacFileBrowser(path);
    }
    #endregion Internal code
}
