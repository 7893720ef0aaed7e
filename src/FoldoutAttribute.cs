using UnityEngine;

/// <summary>
/// Groups the fields that follow under a foldout named name in the inspector; its drawer belongs
/// to the editor.
/// </summary>
public class FoldoutAttribute : PropertyAttribute
{
    public string name;
    public bool foldEverything;

    public FoldoutAttribute(string name, bool foldEverything = false)
    {
        this.name = name;
        this.foldEverything = foldEverything;
    }
}
