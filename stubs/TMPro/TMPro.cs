// Stand-in for TextMesh Pro's text and input field: only what the game's scripts call.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;
    }
}
