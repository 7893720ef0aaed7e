using UnityEngine;

/// <summary>
/// Shows the field only while the bool field conditionalSourceField is true, or false with
/// inverse; hideInInspector hides it instead of greying it out. Its drawer belongs to the editor.
/// </summary>
public class ConditionalHideAttribute : PropertyAttribute
{
    public string conditionalSourceField;
    public bool hideInInspector;
    public bool inverse;

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector = false, bool inverse = false)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.hideInInspector = hideInInspector;
        this.inverse = inverse;
    }
}
