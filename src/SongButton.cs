using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A button of the songs list. It shows the song at CurrentSong in Jukebox.availableSongs, loads it
/// fully and, when selected, shows its info and plays its preview.
/// </summary>
public class SongButton : MonoBehaviour, ISelectHandler
{
    /// <summary>
    /// Set to select a button without playing its song; the next selection sets it back.
    /// </summary>
    public static bool preventPlayOnSelect;

    [SerializeField] TextMeshProUGUI songNameDisplay;
    [SerializeField] TextMeshProUGUI artistNameDisplay;

    public int CurrentSong { get; private set; }
    public SongState CurrentState { get; private set; } = SongState.NotLoaded;

    public void SetData(int index)
    {
        CurrentSong = index;

        RefreshData();
    }

    public void RefreshData()
    {
        var song = Jukebox.current.GetSongByIndex(CurrentSong);

        songNameDisplay.text = song.songName;
        artistNameDisplay.text = song.artistName;
    }

    public void LoadSong()
    {
        CurrentState = SongState.Loading;

        Jukebox.LoadSongFromPath(Jukebox.current.GetSongByIndex(CurrentSong).mainPath, (song, error) =>
        {
            if (song == null)
            {
                CurrentState = SongState.Error;
                return;
            }

            Jukebox.current.availableSongs[CurrentSong] = song;
            RefreshData();

            CurrentState = SongState.Loaded;
        });
    }

    public void OnSelect(BaseEventData eventData)
    {
        Jukebox.current.SetCurrentSelectedSong(CurrentSong);
    }
}
