/*
 * Serializable entry for one named clip with either fixed or randomised volume and pitch. The
 * ConditionalHide attributes tie each range and each fixed value to its random flag in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class AudioFile
{
    /// <summary>
    /// FormerlySerializedAs lets data saved under the old field name load into clipName.
    /// </summary>
    [FormerlySerializedAs("identifier")] public string clipName;
    public AudioClip clip;

    [Header("Properties")]
    public bool randomVolume;
    public bool randomPitch;

    [Space]
    [ConditionalHide("randomVolume", true), MinMaxSlider(0, 1)]
    public Vector2 randomVolumeRange = new Vector2(0f, 1f);
    [ConditionalHide("randomVolume", true, true), Range(0f, 1f)]
    public float volume = 1f;

    [ConditionalHide("randomPitch", true), MinMaxSlider(-3, 3)]
    public Vector2 randomPitchRange = new Vector2(-3f, 3f);
    [ConditionalHide("randomPitch", true, true), Range(-3f, 3f)]
    public float pitch = 1f;
}
