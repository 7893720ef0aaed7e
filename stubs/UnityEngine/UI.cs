// Stand-in for Unity's UI, events, selection (EventSystem), VideoPlayer and the Input System:
// only what the game's scripts call. Texts and colours that change are printed when the host
// turns the screen on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToList())
                listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public interface IEventSystemHandler { }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        /// <summary>
        /// Unity's EventSystem logs an error and skips a selection made while another selection is
        /// still being sent; this stub has no such guard, so a handler that selects again starts a
        /// nested selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
                return;

            var eventData = new BaseEventData();
            if (currentSelectedGameObject)
                foreach (var handler in currentSelectedGameObject.components.OfType<IDeselectHandler>().ToList())
                    Execute(() => handler.OnDeselect(eventData));

            currentSelectedGameObject = selected;
            if (selected)
                foreach (var handler in selected.components.OfType<ISelectHandler>().ToList())
                    Execute(() => handler.OnSelect(eventData));
        }

        internal static void Execute(System.Action handler)
        {
            try
            {
                handler();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        Color currentColor = Color.white;

        public Color color
        {
            get => currentColor;
            set => Engine.Show(this, ref currentColor, value);
        }
    }

    public class Image : Graphic
    {
        float fill = 1;

        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        string currentText;

        public string text
        {
            get => currentText;
            set => Engine.Show(this, ref currentText, value);
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Animator animator => GetComponent<Animator>();
    }

    /// <summary>
    /// Unity's Button also has an onClick event that fires on click or submit; this one has
    /// neither.
    /// </summary>
    public class Button : Selectable { }

    /// <summary>
    /// Here verticalNormalizedPosition is only a stored number. Unity's ScrollRect moves the
    /// content when it is set and reads it back from the content's layout.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public Transform content;
        /// <summary>1 shows the top of the content, 0 its bottom.</summary>
        public float verticalNormalizedPosition { get; set; } = 1;
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        readonly Dictionary<ushort, float> volumes = new Dictionary<ushort, float>();

        public void SetDirectAudioVolume(ushort trackIndex, float volume) => volumes[trackIndex] = volume;
        public float GetDirectAudioVolume(ushort trackIndex) => volumes.TryGetValue(trackIndex, out float volume) ? volume : 1f;
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>The host passes keys on each frame: nothing to do here.</summary>
        public static void Update() { }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class Volume : Behaviour { }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class UniversalAdditionalCameraData : Behaviour { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }
}

namespace UnityEngine.Windows.Speech
{
    public struct PhraseRecognizedEventArgs
    {
        public string text;
    }

    /// <summary>
    /// The system's speech recognizer, a device: the host hands it what the player says, and a
    /// running recognizer whose keywords hold that phrase raises OnPhraseRecognized with it.
    /// </summary>
    public sealed class KeywordRecognizer : System.IDisposable
    {
        static readonly List<KeywordRecognizer> recognizers = new List<KeywordRecognizer>();
        readonly string[] keywords;

        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);
        public event PhraseRecognizedDelegate OnPhraseRecognized;

        public KeywordRecognizer(string[] keywords)
        {
            this.keywords = keywords.ToArray();
            recognizers.Add(this);
        }

        public bool IsRunning { get; private set; }
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;

        public void Dispose()
        {
            IsRunning = false;
            recognizers.Remove(this);
        }

        internal static void Hear(string phrase)
        {
            foreach (var recognizer in recognizers.ToList())
                if (recognizer.IsRunning && recognizer.keywords.Contains(phrase))
                    EventSystem.Execute(() => recognizer.OnPhraseRecognized?.Invoke(new PhraseRecognizedEventArgs { text = phrase }));
        }
    }
}
