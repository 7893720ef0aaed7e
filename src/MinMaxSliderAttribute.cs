using UnityEngine;

/// <summary>
/// Edits a Vector2 as a range between min and max; its drawer belongs to the editor.
/// </summary>
public class MinMaxSliderAttribute : PropertyAttribute
{
    public float min;
    public float max;

    public MinMaxSliderAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
