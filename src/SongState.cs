/// <summary>
/// The loading states of a song: not loaded, loading, loaded, or failed.
/// </summary>
public enum SongState
{
    NotLoaded,
    Loading,
    Loaded,
    Error
}
