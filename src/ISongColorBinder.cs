using UnityEngine;

/// <summary>
/// A UI element that takes the colour of the selected song's cover.
/// </summary>
public interface ISongColorBinder
{
    void SetColor(Color color);
}
