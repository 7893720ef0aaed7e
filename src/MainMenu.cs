/*
 * Runs the karaoke flow from one component. Start loads the songs folder from preferences, or asks
 * for one if none is stored. It then loads profiles, plays a random song in the background once
 * the jukebox is ready, and hooks voice commands. StartKaraoke slides from the song list to the
 * karaoke screen, plays the track and records the microphone. Update advances elapsed time, the
 * progress bar and the lyrics, and ends the song. The playback screen replays the recording and
 * can save it as MP3 on a worker thread. The flags gameAlreadyStarted, singing, paused, playback
 * and savingPlayback decide which voice commands and updates act.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using LeotiaSDK.Unity;
using LeotiaSDK;
using SFB;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Publicly readable and only set here. Start clears it, then loads it from the preference key
    /// SongsFolder after the first frame ends.
    /// </summary>
    public static string songsFolder { get; private set; }

    [SerializeField]
    private BackgroundColor backgroundColor;
    [Space, SerializeField]
    private Animator songsListingMenu, karaokeMenu, playbackMenu;
    [Space]
    public Canvas mainCanvas;

    /// <summary>
    /// Order matters: Awake marks index 0's tab as current, and OnDisable returns to it.
    /// </summary>
    [Foldout("Tabs", true), SerializeField]
    private TabSection[] sections;
    /// <summary>
    /// Must name a sectionName in sections. SelectCurrentTabButton, SelectCurrentTabFirstSelection
    /// and the Navigate methods index tabs with it and throw KeyNotFoundException otherwise.
    /// </summary>
    [SerializeField] private string currentSection;
    [Space, SerializeField]
    private UnityEvent onTabSubmit;
    [SerializeField]
    private UnityEvent onEnableTabs;

    [Foldout("Profiles", true), SerializeField]
    private GameObject profilesPicker;

    [Foldout("Karaoke UI", true)]
    public bool manualControl;
    [SerializeField]
    private RawImage coverDisplay;
    [SerializeField]
    private TextMeshProUGUI songNameDisplay, artistNameDisplay;
    [SerializeField]
    private Image progressBar;

    [Space, SerializeField]
    private Animator lyricsAnimator;
    [Space, SerializeField]
    private TextMeshProUGUI currentLyricsDisplay, nextLyricsDisplay;

    [Space, SerializeField]
    private TextMeshProUGUI currentLyricsGhostDisplay, nextLyricsGhostDisplay, nextNextLyricsGhostDisplay;

    [Space, SerializeField]
    private UnityEvent onStart;

    [Foldout("Pause UI", true), SerializeField]
    private GameObject pauseUI;

    [Foldout("Playback UI", true), SerializeField]
    private RawImage playbackCoverDisplay;
    [SerializeField]
    private TextMeshProUGUI playbackSongNameDisplay, playbackArtistNameDisplay;

    [Space, SerializeField]
    private GameObject savingPlaybackWarn;
    [SerializeField]
    private TextMeshProUGUI playbackPathDisplay;

    [Foldout("Other", true), SerializeField]
    private Button singInstrumentalBTN;

    [Space, SerializeField]
    private AudioSource microphoneAudioSource, playbackAudioSource;

    /// <summary>
    /// Set in Awake, so it points to the most recently awoken menu.
    /// </summary>
    public static MainMenu current;

    /// <summary>
    /// Seconds sung so far. It stays at 0 while not singing and does not grow while paused. It
    /// drives the progress bar and the timed lyrics, and GetCurrentSongTime returns it.
    /// </summary>
    private float passedTime;

    private bool usingVocalsTrack;

    /// <summary>
    /// Filled in Awake from sections. Two sections with the same sectionName make Dictionary.Add
    /// throw.
    /// </summary>
    private Dictionary<string, TabSection> tabs = new();

    private bool gameAlreadyStarted, singing, paused;
    private int chosenRandomSong;
    private string error;
    /// <summary>
    /// savingPlayback is set by the save coroutine and cleared by the worker thread; the coroutine
    /// waits for it to turn false.
    /// </summary>
    private bool playback, savingPlayback;
    
    private float[] playbackSamples;
    /// <summary>
    /// Copied from the clip on the main thread, so the worker thread gets only plain arrays and
    /// numbers.
    /// </summary>
    private int freq, chann, samp;

    private LyricsHolder currentSongLyrics;

    /// <summary>
    /// -1 means no line is shown yet. In manual mode the first Space moves it to 0.
    /// </summary>
    private int currentLyric = -1;

    private void Awake()
    {
        current = this;
        SongButton.preventPlayOnSelect = true;
        foreach (TabSection section in sections)
        {
            tabs.Add(section.sectionName, section);
        }

        sections[0].tabButton?.animator.SetBool("CurrentTab", true);
    }

    private IEnumerator Start()
    {
        // The seed is the current millisecond, so only 1000 different seeds are possible.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);

        RemoteNetworkDiscovery.SetPresence("En el Menú Principal");

        RemoteNetworkDiscovery.current.StartHosting();

        // Stays empty until the preference is read below, after the end of the first frame.
        songsFolder = string.Empty;

        yield return new WaitForEndOfFrame();

        // Carga la dirección de la carpeta de canciones desde el PlayerPrefs
        songsFolder = JSONPlayerPrefs.GetString("SongsFolder", "");

        // Inicializa LeotiaSDK
        LeotiaSDKForUnity.Initialize();

        Debug.Log("Game ID: " + LeotiaSDKForUnity.GameID.ToString());

        // Crea un archivo de muestra para logros
        LeotiaAchievementsManager.CreateDemoAchievementsFile(420, LeotiaSDKForUnity.GameID);
        // Guarda un archivo encriptado
        LeotiaSmartSaves.SaveFile("Save.bin", "Mamahuevo", 420, LeotiaSDKForUnity.GameID);

        // Desencripta el archivo
        Debug.Log(LeotiaSmartSaves.LoadFile("Save.bin", 420, LeotiaSDKForUnity.GameID));

        // Solicita al usuario que seleccione una carpeta si no se ha establecido aún
        if (string.IsNullOrEmpty(songsFolder))
        {
            // FirstOrDefault takes the single chosen path, or null when the dialog returns no
            // paths. Whichever value results is stored and saved immediately.
            songsFolder = StandaloneFileBrowser.OpenFolderPanel("Selecciona un lugar para guardar y cargar canciones", string.Empty, false).FirstOrDefault();
            JSONPlayerPrefs.SetString("SongsFolder", songsFolder);
            JSONPlayerPrefs.Save();
        }

        // Cargar todos los perfiles del usuario
        if (!ProfilesManager.LoadProfiles())
        {
            // When LoadProfiles reports false, SaveProfiles is called to write the profiles out.
            ProfilesManager.SaveProfiles();
        }

        // Esperar a que termine el proceso de carga de canciones
        yield return new WaitUntil(() => Jukebox.isReady);

        // Runs only when songs exist. chosenRandomSong is kept so that StartGame later selects the
        // same song that is playing in the background.
        if (Jukebox.current.availableSongs.Count > 0)
        {
            chosenRandomSong = Jukebox.current.GetRandomSongIndex();

            // Cargar la música de fondo
            Jukebox.LoadSongFromPath(Jukebox.current.availableSongs[chosenRandomSong].mainPath, (Song song, string error) =>
            {
                // A failed load plays nothing. Otherwise the song plays with vocals, and every
                // ISongColorBinder, inactive ones included, takes the song's average colour. A
                // binder that throws is skipped so the rest still get the colour.
                if (song == null)
                    return;

                AudioSourceManager.instrumental.PlaySong(song, true);
                var interfaces = UniversalFunctions.FindInterface<ISongColorBinder>(true);
                foreach (var interf in interfaces)
                {
                    try
                    {
                        interf.SetColor(song.averageColor);
                    }
                    catch
                    {

                    }
                }
            });
        }

        // Evento para detectar lo que digan por el micrófono
        SpeechRecognitionEngine.current.onWordDetection += (word) =>
        {
            // Checked before the gate below, because the gate returns while paused and would
            // otherwise block unpausing.
            if (word == "Continuar" && paused)
            {
                PauseKaraoke();
            }

            // No other command acts before StartGame, during singing, during a save, or while
            // paused.
            if (!gameAlreadyStarted || singing || savingPlayback || paused)
                return;

            if (word == "Cantar Solo")
            {
                // The instrumental button's interactable state is used as the sign that an
                // instrumental track exists.
                if (singInstrumentalBTN.interactable)
                    StartKaraoke(false);
                else
                    ToastNotification.Show("No hay versión instrumental.", ToastNotification.NotificationType.Error);
            }
            else if (word == "Cantar con Artista")
            {
                StartKaraoke(true);
            }
            else if (word == "Buscar Canción")
            {
                Jukebox.current.SelectSearchBar();
            }
            else if (word == "Abandonar Karaoke")
            {
                QuitApp();
            }
            else if (word == "Descartar Grabación")
            {
                if (playback)
                {
                    StopMicrophonePlayback();
                }
            }
            else if (word == "Guardar Grabación")
            {
                if (playback)
                {
                    SaveMicrophonePlayback();
                }
            }
            else if(word == "Aleatorio")
            {
                UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
                UnityEngine.Random.seed = System.DateTime.Now.Millisecond;
                Jukebox.current.EventSystemSelectSongButton(Jukebox.current.GetRandomSongIndex());
            }
            else
            {
                // Any other word is treated as a song name: the jukebox maps it to an index, and
                // that index is selected.
                int commandSongIndex = Jukebox.current.GetSongIndexFromVoiceCommand(word);

                Jukebox.current.EventSystemSelectSongButton(commandSongIndex);
            }
        };
    }

    public void QuitApp()
    {
        StartCoroutine(_quit());
    }
    /// <summary>
    /// The list fades out, the listener volume falls from 1 to 0 over about one second, and the app
    /// quits half a second later.
    /// </summary>
    private IEnumerator _quit()
    {
        songsListingMenu.SetTrigger("FadeOut");
        yield return StartCoroutine(LerpAudioListener(1, 0));
        yield return new WaitForSeconds(0.5f);
        Application.Quit();
    }

    private void Update()
    {
        // Outside singing, time and progress are held at zero so the next song starts from the
        // beginning.
        if(!singing)
        {
            passedTime = 0.0f;
            progressBar.fillAmount = 0.0f;
            return;
        }

        if(paused)
            return;

        // Actualiza el tiempo que ha pasado desde el comienzo de la canción
        passedTime += Time.deltaTime;

        // Actualiza la barra de progreso y la hace relación al tiempo que lleva la canción
        progressBar.fillAmount = passedTime / AudioSourceManager.instrumental.AudioSource().clip.length;

        if(progressBar.fillAmount == 1.0f && singing)
        {
            singing = false;
            AudioSourceManager.instrumental.AudioSource().Stop();
            StartCoroutine(_songEndPlaybackStart());
        }

        // Right arrow, Escape or Backspace end the song early by running the same end sequence.
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
        {
            StartCoroutine(_songEndPlaybackStart());
        }

        if (!manualControl)
        {
            // Actualiza las letras mostradas en pantalla
            for (int i = 0; i < currentSongLyrics.lyrics.Count; i++)
            {
                if (passedTime > currentSongLyrics.lyrics[i].showAt && passedTime < currentSongLyrics.lyrics[i].hideAt)
                {
                    if (currentLyric != i)
                    {
                        currentLyric = i;
                        lyricsAnimator.SetTrigger("Next");
                    }
                }
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Each Space advances one line with no upper bound. SetLyricsOnScreen shows
                // nothing new once the index passes the last line.
                currentLyric++;
                lyricsAnimator.SetTrigger("Next");
            }
        }
    }

    /// <summary>
    /// Writes the current line, the next line, and the line after that into the displays. It does
    /// not trigger the animator itself.
    /// </summary>
    public void SetLyricsOnScreen()
    {
        if(!manualControl)
        {
            // Actualiza las letras mostradas en pantalla
            for (int i = 0; i < currentSongLyrics.lyrics.Count; i++)
            {
                if (passedTime > currentSongLyrics.lyrics[i].showAt && passedTime < currentSongLyrics.lyrics[i].hideAt)
                {
                    // Text in parentheses is drawn dimmer. For example, "hola (eco) ya" becomes
                    // "hola <alpha=#99>(eco)<alpha=#FF> ya", and the second tag restores full
                    // alpha for the rest.
                    currentLyricsDisplay.text = currentSongLyrics.lyrics[i].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    if(i + 1 < currentSongLyrics.lyrics.Count)
                        nextLyricsDisplay.text = currentSongLyrics.lyrics[i + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    else
                        nextLyricsDisplay.text = string.Empty;

                    currentLyricsGhostDisplay.text = currentSongLyrics.lyrics[i].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    if (i + 1 < currentSongLyrics.lyrics.Count)
                        nextLyricsGhostDisplay.text = currentSongLyrics.lyrics[i + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    else
                        nextLyricsGhostDisplay.text = string.Empty;
                    // Near the end of the song, slots with no line left are cleared rather than
                    // keeping old text.
                    if (i + 2 < currentSongLyrics.lyrics.Count)
                        nextNextLyricsGhostDisplay.text = currentSongLyrics.lyrics[i + 2].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                    else
                        nextNextLyricsGhostDisplay.text = string.Empty;
                }
            }
        }
        else if (currentLyric >= 0 && currentLyric < currentSongLyrics.lyrics.Count)
        {
            currentLyricsDisplay.text = currentSongLyrics.lyrics[currentLyric].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            if (currentLyric + 1 < currentSongLyrics.lyrics.Count)
                nextLyricsDisplay.text = currentSongLyrics.lyrics[currentLyric + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            else
                nextLyricsDisplay.text = string.Empty;

            currentLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            if (currentLyric + 1 < currentSongLyrics.lyrics.Count)
                nextLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric + 1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            else
                nextLyricsGhostDisplay.text = string.Empty;
            if (currentLyric + 2 < currentSongLyrics.lyrics.Count)
                nextNextLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric + 2].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
            else
                nextNextLyricsGhostDisplay.text = string.Empty;
        }
    }

    /// <summary>
    /// Acts only once. It invokes onStart, then selects the song chosen for the background music.
    /// </summary>
    public void StartGame()
    {
        if (gameAlreadyStarted)
            return;

        gameAlreadyStarted = true;

        onStart.Invoke();

        Jukebox.current.EventSystemSelectSongButton(chosenRandomSong);
    }

    public void EmptyLyricsDisplays()
    {
        currentLyricsDisplay.text = string.Empty;
        nextLyricsDisplay.text = string.Empty;

        currentLyricsGhostDisplay.text = string.Empty;
        nextLyricsGhostDisplay.text = string.Empty;
        nextNextLyricsGhostDisplay.text = string.Empty;
    }

    public void MicrophonePlayback()
    {
        playback = true;
        // Reuses the microphone clip. If the microphone failed to start, the clip is null here,
        // and a later save reports that there is no recording.
        playbackAudioSource.clip = microphoneAudioSource.clip;
        playbackAudioSource.Play();
    }

    public void StopMicrophonePlayback()
    {
        StartCoroutine(_returnToSongsList());
    }

    public void SaveMicrophonePlayback()
    {
        StartCoroutine(_savePlayback());
    }

    private IEnumerator _savePlayback()
    {
        // The null clip left by a failed microphone start ends the save here, before any flag is
        // set.
        if (playbackAudioSource.clip == null)
        {
            ToastNotification.Show("No hay grabación.", ToastNotification.NotificationType.Error);
            yield break;
        }

        savingPlayback = true;

        // Shown text only. The worker builds the real path itself, and its date and time fields
        // are not zero-padded.
        playbackPathDisplay.text = $"Música/Grabaciones Karaoke/{Jukebox.current.GetCurrentSelectedSong().songName} - {System.DateTime.Now.Day}-{System.DateTime.Now.Month}-{System.DateTime.Now.Year}" +
                                        $"_{System.DateTime.Now.Hour}-{System.DateTime.Now.Minute}-{System.DateTime.Now.Second}.mp3";

        savingPlaybackWarn.SetActive(true);

        // GetData fills interleaved frames, so the buffer needs samples × channels floats. For
        // example, 10 seconds of stereo at 44100 Hz needs 882000 floats.
        playbackSamples = new float[playbackAudioSource.clip.samples * playbackAudioSource.clip.channels];
        playbackAudioSource.clip.GetData(playbackSamples, 0);

        freq = playbackAudioSource.clip.frequency;
        chann = playbackAudioSource.clip.channels;
        samp = playbackAudioSource.clip.samples;

        // Cleared so that a failure from an earlier save is not reported again.
        error = null;
        new Thread(new ThreadStart(saveMicroThread)).Start();

        // The coroutine yields frames until the worker clears savingPlayback, success or failure.
        yield return new WaitUntil(() => !savingPlayback);

        if (!string.IsNullOrEmpty(error))
            ToastNotification.Show("No se pudo guardar la grabación.", ToastNotification.NotificationType.Error);

        // The menu returns to the song list whether or not the save worked.
        StopMicrophonePlayback();
        savingPlaybackWarn.SetActive(false);
    }

    private void saveMicroThread()
    {
        try
        {
            string recordingsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic) + @"/Grabaciones Karaoke";

            if (!Directory.Exists(recordingsFolder))
            {
                Directory.CreateDirectory(recordingsFolder);
            }

            string path = $"{recordingsFolder}/{RemoveInvalidChars(Jukebox.current.GetCurrentSelectedSong().songName)} - {System.DateTime.Now.Day}-{System.DateTime.Now.Month}-{System.DateTime.Now.Year}" +
                            $"_{System.DateTime.Now.Hour}-{System.DateTime.Now.Minute}-{System.DateTime.Now.Second}.mp3";

            // The recording is written at 128 kbps.
            MP3Manager.SaveMP3(playbackSamples, freq, chann, samp, path, 128);
        }
        catch (Exception e)
        {
            error = e.ToString();
        }

        // Placed after the try/catch, so the waiting coroutine is released in both outcomes.
        savingPlayback = false;
    }

    public void StartKaraoke(bool withVocals)
    {
        StartCoroutine(_startKaraoke(withVocals));
    }

    private IEnumerator _startKaraoke(bool vocals)
    {
        yield return new WaitForEndOfFrame();

        Song currentSong = Jukebox.current.GetCurrentSelectedSong();

        RemoteNetworkDiscovery.SetPresence($"Cantando {currentSong.artistName} - {currentSong.songName}");

        // When there is no instrumental track, a solo request is restarted as a sing-along, and
        // this run stops.
        if (currentSong.instrumentalTrack == null && !vocals)
        {
            StartKaraoke(true);
            yield break;
        }

        usingVocalsTrack = vocals;

        currentSongLyrics = currentSong.lyrics;

        // The vocals timings are used only when they contain lines; otherwise the regular timings
        // apply.
        if (vocals)
        {
            if (currentSong.vocalsLyrics.lyrics.Count > 0)
            {
                currentSongLyrics = currentSong.vocalsLyrics;
            }
        }

        // Le asigna los datos de la canción al menú de Karaoke
        coverDisplay.texture = currentSong.cover;
        songNameDisplay.text = currentSong.songName;
        artistNameDisplay.text = currentSong.GetArtists();

        playbackCoverDisplay.texture = currentSong.cover;
        playbackSongNameDisplay.text = currentSong.songName;
        playbackArtistNameDisplay.text = currentSong.GetArtists();

        currentLyric = -1;
        SetLyricsOnScreen();

        // Timeline: the list slides out, the karaoke screen slides in 0.3 s later, and the volume
        // fades from 1 to 0 at speed 1.5, taking about 0.67 s. The background song then stops, and
        // after 1.5 s the volume returns to 1 and the chosen track starts.
        songsListingMenu.SetTrigger("ToLeft");

        yield return new WaitForSeconds(0.3f);

        karaokeMenu.SetTrigger("FromRight");

        yield return StartCoroutine(LerpAudioListener(1, 0, 1.5f));

        AudioSourceManager.instrumental.AudioSource().Stop();
        AudioSourceManager.instrumental.AudioSource().clip = null;

        yield return new WaitForSeconds(1.5f);

        AudioListener.volume = 1;

        // Reproducir la canción
        AudioSourceManager.instrumental.PlaySong(currentSong, vocals);

        // A microphone failure, such as having no device, clears the clip so that playback and
        // save see no recording. Singing still goes ahead.
        try
        {
            StartMicrophone();
        }
        catch
        {
            microphoneAudioSource.clip = null;
        }
        // Set last, so Update starts counting passedTime only once the track is playing.
        singing = true;
    }

    private IEnumerator _songEndPlaybackStart()
    {
        // Clearing singing first stops Update from ending the song a second time while this
        // sequence waits.
        singing = false;
        playback = false;

        try
        {
            StopMicrophone();
        }
        catch
        {

        }

        AudioSourceManager.instrumental.AudioSource().clip = null;

        // Timeline: after 1.5 s the karaoke screen slides out, 0.3 s later the playback screen
        // slides in, and after 1 more second the recording replays. Any failure in the replay is
        // ignored.
        yield return new WaitForSeconds(1.5f);

        karaokeMenu.SetTrigger("ToLeft");

        yield return new WaitForSeconds(0.3f);

        playbackMenu.SetTrigger("FromRight");

        yield return new WaitForSeconds(1);

        try
        {
            MicrophonePlayback();
        }
        catch
        {

        }
    }


    private IEnumerator _returnToSongsList()
    {
        singing = false;
        playback = false;
        playbackAudioSource.Stop();

        // The background gets new random colours for the return to the song list.
        backgroundColor.SetRandomColors();

        RemoteNetworkDiscovery.SetPresence("En el Menú Principal");


        playbackMenu.SetTrigger("ToLeft");

        yield return new WaitForSeconds(0.3f);

        songsListingMenu.SetTrigger("FromRight");

        EmptyLyricsDisplays();

        // Selects again the song that was sung, so keyboard focus lands on it.
        Jukebox.current.EventSystemSelectSongButton(Jukebox.current.currentSelectedSong);
    }

    /// <summary>
    /// t grows by deltaTime × speed each frame, so the fade lasts about 1/speed seconds. Mathf.Lerp
    /// clamps t, so the last frame sets exactly `to`. Scaled deltaTime does not advance while
    /// Time.timeScale is 0.
    /// </summary>
    private IEnumerator LerpAudioListener(float from, float to, float speed = 1.0f)
    {
        float t = 0.0f;
        while (t < 1.0f)
        {
            t += Time.deltaTime * speed;
            AudioListener.volume = Mathf.Lerp(from, to, t);
            yield return null;
        }
    }

    public float GetCurrentSongTime()
    {
        return passedTime;
    }

    public Color GetCurrentSongColor()
    {
        return Jukebox.current.GetCurrentSelectedSong().averageColor;
    }

    /// <summary>
    /// Toggles the pause. Time.timeScale 0 freezes deltaTime, so passedTime, the progress bar and
    /// scaled waits all stop until the pause is undone.
    /// </summary>
    public void PauseKaraoke()
    {
        if(paused)
        {
            paused = false;
            AudioSourceManager.instrumental.AudioSource().UnPause();
            Time.timeScale = 1;
            pauseUI.gameObject.SetActive(false);
        }
        else
        {
            paused = true;
            AudioSourceManager.instrumental.AudioSource().Pause();
            Time.timeScale = 0;
            pauseUI.gameObject.SetActive(true);
        }
    }

    #region Microphone Handling
    public void StartMicrophone()
    {
        int AudioRecorderHz = 44100;

        // Records from the first device in a looping clip as long as the track, rounded, plus 3
        // seconds. For example, a 183.6-second song gives a 187-second clip at 44100 Hz.
        microphoneAudioSource.clip = Microphone.Start(Microphone.devices[0], true, Mathf.RoundToInt(GetCurrentSongLength()) + 3, AudioRecorderHz);
        microphoneAudioSource.loop = true;

        // Blocks the frame until the device reports a position above 0, so the source starts with
        // recorded data.
        while (microphoneAudioSource.clip != null && !(Microphone.GetPosition(Microphone.devices[0]) > 0))
        {
        }

        microphoneAudioSource.Play();
    }
    public void StopMicrophone()
    {
        Microphone.End(Microphone.devices[0]);

        microphoneAudioSource.loop = false;
        microphoneAudioSource.Stop();
    }
    #endregion

    /// <summary>
    /// Reads the length of the same track that _startKaraoke chose, vocals or instrumental.
    /// </summary>
    float GetCurrentSongLength()
    {
        if (usingVocalsTrack)
            return Jukebox.current.GetCurrentSelectedSong().song.length;
        else
            return Jukebox.current.GetCurrentSelectedSong().instrumentalTrack.length;
    }

    public string RemoveInvalidChars(string text)
    {
        // Splitting on every invalid file-name character and joining the pieces drops those
        // characters. For example, "a/b" becomes "ab".
        return string.Concat(text.Split(Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Averages red, green and blue over all pixels and uses the given alpha. A texture with no
    /// pixels divides 0 by 0 and gives NaN components.
    /// </summary>
    public Color AverageColorFromTexture(Texture2D tex, float alpha = 1.0f)
    {
        Color[] texColors = tex.GetPixels();

        int total = texColors.Length;

        float r = 0;
        float g = 0;
        float b = 0;

        for (int i = 0; i < total; i++)
        {
            r += texColors[i].r;
            g += texColors[i].g;
            b += texColors[i].b;
        }

        return new Color(r / total, g / total, b / total, alpha);
    }

    #region Buttons / Tabs
    public void SelectCurrentTabButton()
    {
        if (EventSystem.current == null)
        {
            Debug.LogError("[SETTINGS] 'EventSystem.current' is null.");
            return;
        }

        // Throws KeyNotFoundException when currentSection is not a key in tabs.
        EventSystem.current.SetSelectedGameObject(tabs[currentSection].tabButton.gameObject);
    }

    public void SelectCurrentTabFirstSelection()
    {
        if (EventSystem.current == null)
        {
            Debug.LogError("[SETTINGS] 'EventSystem.current' is null.");
            return;
        }

        EventSystem.current.SetSelectedGameObject(tabs[currentSection].firstSelectedButton);
    }

    public void EnterTab()
    {
        onTabSubmit?.Invoke();
    }

    public void EnableTabs()
    {
        onEnableTabs?.Invoke();
    }

    /// <summary>
    /// Clears CurrentTab and sets Normal on every tab button's animator, then hides every section
    /// holder.
    /// </summary>
    public void CloseAllTabs(bool useAnimation)
    {
        foreach (TabSection section in sections)
        {
            section.tabButton.animator.SetBool("CurrentTab", false);
            section.tabButton.animator.SetTrigger("Normal");
            if (useAnimation)
            {
                section.holder.SetActive(false);
            }
            else
            {
                section.holder.gameObject.SetActive(false);
            }
        }
    }

    public void OpenTab(string tabName, bool useFirstSelected)
    {
        // Pending input is processed before switching. An unknown name is logged and ignored, and
        // reopening the current tab does nothing.
        InputSystem.Update();
        if (!tabs.ContainsKey(tabName))
        {
            Debug.LogError($"No tab section called {tabName} was found.");
            return;
        }
        if (tabName == currentSection)
            return;

        try
        {
            CloseAllTabs(true);
            tabs[tabName].holder.SetActive(true);
            tabs[tabName].tabButton.animator.SetBool("CurrentTab", true);
            tabs[tabName].tabButton.animator.SetTrigger("Selected");
        }
        catch
        {

        }
        // Focus moves to the section's first button only on request. Navigate passes true, while
        // OpenTabForUI passes false.
        if (useFirstSelected)
        {
            EventSystem.current?.SetSelectedGameObject(tabs[tabName].firstSelectedButton);
        }

        currentSection = tabName;
    }

    public void OpenTabForUI(string tabName)
    {
        OpenTab(tabName, false);
    }

    /// <summary>
    /// With GameScene's ring of tabs, going left from Canciones opens Ajustes and going right opens
    /// Perfiles. A neighbour name missing from tabs makes the move do nothing.
    /// </summary>
    public void NavigateLeft()
    {
        if(!tabs.ContainsKey(tabs[currentSection].previousSection))
        {
            return;
        }

        OpenTab(tabs[currentSection].previousSection, true);
    }

    public void NavigateRight()
    {
        if (!tabs.ContainsKey(tabs[currentSection].nextSection))
        {
            return;
        }

        OpenTab(tabs[currentSection].nextSection, true);
    }

    /// <summary>
    /// On disable, every tab is closed and the first section becomes current and visible again,
    /// matching the state Awake set up.
    /// </summary>
    private void OnDisable()
    {
        CloseAllTabs(false);

        currentSection = sections[0].sectionName;
        sections[0].holder.gameObject.SetActive(true);
        sections[0].tabButton.animator.SetBool("CurrentTab", true);
    }
    #endregion
}
