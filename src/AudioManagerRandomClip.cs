/*
 * Holds candidate clip names and plays one, chosen at random, through AudioManager.PlaySound.
 */
using UnityEngine;

[System.Serializable]
public class AudioManagerRandomClip
{
    public string[] clipNames;

    public string GetRandomClipName()
    {
        if (clipNames.Length > 0)
        {
            // Integer Random.Range excludes its upper bound, so the index stays within
            // 0..Length-1.
            return clipNames[Random.Range(0, clipNames.Length)];
        }

        return string.Empty;
    }

    public void PlayRandomClip()
    {
        if (clipNames.Length > 0)
        {
            AudioManager.PlaySound(GetRandomClipName(), null);
        }
    }
}
