/*
 * Forwards a call to the linked MainMenu's SetLyricsOnScreen.
 */
using UnityEngine;

public class LyricsAnimation : MonoBehaviour
{
    #region Internal data
    [SerializeField] MainMenu mainMenu;
    #endregion Internal data

    void Lyrics() => mainMenu.SetLyricsOnScreen();
}
