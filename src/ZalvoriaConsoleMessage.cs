/*
 * Shows a message and its count. The count label is hidden only when its text is "1", so counts of
 * 0 or 2 stay visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalvoriaConsoleMessage : MonoBehaviour
{
    public Text messageDisplay;

    public Text messageCountDisplay;

    public void SetMessage(string message, int count)
    {
        messageDisplay.text = message;
        messageCountDisplay.text = count.ToString();
        messageCountDisplay.gameObject.SetActive(messageCountDisplay.text != "1");
    }
}
