using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours the Image beside it with the song's colour.
/// </summary>
[RequireComponent(typeof(Image))]
public class ImageColorBinder : MonoBehaviour, ISongColorBinder
{
    public void SetColor(Color color)
    {
        GetComponent<Image>().color = color;
    }
}
