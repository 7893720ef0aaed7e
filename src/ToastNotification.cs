/*
 * Shows one message at a time. The static Show makes the last-awakened instance restart its
 * coroutine, which fills the text, shows the holder and hides it again after duration seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a short message on screen for a few seconds.
/// </summary>
public class ToastNotification : MonoBehaviour
{
    public enum NotificationType
    {
        Error
    }

    static ToastNotification current;

    [SerializeField] GameObject holder;
    [SerializeField] TextMeshProUGUI messageDisplay;
    [SerializeField] float duration = 3f;

    Coroutine showCoroutine;

    void Awake()
    {
        current = this;
        holder.SetActive(false);
    }

    public static void Show(string message, NotificationType type)
    {
        // Stopping the earlier coroutine keeps its pending hide from cutting the new message
        // short, so the new text gets the full duration.
        if (current.showCoroutine != null)
            current.StopCoroutine(current.showCoroutine);

        current.showCoroutine = current.StartCoroutine(current._show(message));
    }

    IEnumerator _show(string message)
    {
        messageDisplay.text = message;
        holder.SetActive(true);

        yield return new WaitForSeconds(duration);

        holder.SetActive(false);
        showCoroutine = null;
    }
}
