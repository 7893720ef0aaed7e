/*
 * Serializable pairing of a string key with a color, white by default.
 */
using UnityEngine;

[System.Serializable]
public class TextColoring
{
    public string key;
    public Color color = Color.white;
}
