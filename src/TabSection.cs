using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab of the menu: its button, what it shows and the tabs beside it.
/// </summary>
[System.Serializable]
public class TabSection
{
    public string sectionName;
    public Button tabButton;
    public GameObject holder;
    public GameObject firstSelectedButton;
    [Space]
    public string previousSection;
    public string nextSection;
}
