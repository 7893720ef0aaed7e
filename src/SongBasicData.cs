/// <summary>
/// Holds a song's name, artist and album as three plain strings.
/// </summary>
[System.Serializable]
public class SongBasicData
{
    public string songName;
    public string artistName;
    public string albumName;
}
