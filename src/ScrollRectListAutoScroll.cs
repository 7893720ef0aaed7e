/*
 * Keeps the selected list entry in view. Update finds the EventSystem's selection among the active
 * children captured by GetChildren and scrolls to its place, so GetChildren must be called again
 * whenever entries change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scrolls the list of its ScrollRect so that the selected child stays in view.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectListAutoScroll : MonoBehaviour
{
    ScrollRect scrollRect;
    List<GameObject> children = new List<GameObject>();

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    public void GetChildren()
    {
        children.Clear();

        foreach (Transform child in scrollRect.content)
            children.Add(child.gameObject);
    }

    void Update()
    {
        if (EventSystem.current == null)
            return;

        var visible = children.FindAll(c => c && c.activeInHierarchy);
        int index = visible.IndexOf(EventSystem.current.currentSelectedGameObject);

        if (index < 0)
            return;

        // Index 0 maps to the top (1) and the last entry to the bottom (0). With 5 visible
        // entries, index 2 gives 1 - 2/4 = 0.5.
        scrollRect.verticalNormalizedPosition = visible.Count > 1 ? 1f - (float)index / (visible.Count - 1) : 1f;
    }
}
