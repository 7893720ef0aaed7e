/*
 * Carries one song's metadata, cover, audio clips and lyrics. GetArtists joins the main artist
 * with any guests.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Song
{
    public string mainPath;

    public string songName;
    public string albumName;
    public string releaseDate;
    public string artistName;
    public int bpm;
    public string length;
    public string genre;
    public string voiceCommandName;
    public int difficulty = -1;
    public List<string> guestArtists = new List<string>();

    public Texture2D cover;
    public Color averageColor;

    public AudioClip song;
    public AudioClip instrumentalTrack;

    public LyricsHolder lyrics = new LyricsHolder();
    public LyricsHolder vocalsLyrics = new LyricsHolder();

    public string GetArtists()
    {
        // With no guests the bare artist name comes back, without the " ft. " part.
        if (guestArtists.Count == 0)
            return artistName;

        // With artist "A" and guests "B" and "C" this gives "A ft. B, C".
        return artistName + " ft. " + string.Join(", ", guestArtists);
    }
}
