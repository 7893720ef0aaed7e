/*
 * Sets the video player's first audio track to the cutscene volume from the game settings at
 * Start. SetVolumeFromSettingsManager can be called again later to reapply it.
 */
using UnityEngine.Video;
using UnityEngine;

[RequireComponent(typeof(VideoPlayer))]
public class CinematicVolumeBinder : MonoBehaviour
{
    [SerializeField] VideoPlayer videoPlayer;

    /// <summary>
    /// Editor context-menu action that fills videoPlayer from this GameObject.
    /// </summary>
    [ContextMenu("Get Component")]
    public void _getComp()
    {
        videoPlayer = GetComponent<VideoPlayer>();
    }

    void Start()
    {
        SetVolumeFromSettingsManager();
    }

    public void SetVolumeFromSettingsManager()
    {
        videoPlayer.SetDirectAudioVolume(0, SettingsManager.gameSettings.cutscenesVolume);
    }
}
