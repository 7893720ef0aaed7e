/*
 * Subscribes to the instrumental source's beat event from Start until OnDestroy and turns each
 * beat into UnityEvents; RandomColor can be wired to those events to recolour an image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BPMEvent : MonoBehaviour
{
    [SerializeField] private bool alternateBeats;

    [Space, SerializeField] private UnityEvent onPrimaryBeat;
    [SerializeField] private UnityEvent onSecondaryBeat;

    [Header("Color Event"), SerializeField] private Color[] availableColors;
    [SerializeField] private Image targetImage;

    int currentBeat = 0;

    void Start()
    {
        AudioSourceManager.instrumental.onBeat += Beat;
    }

    void OnDestroy()
    {
        AudioSourceManager.instrumental.onBeat -= Beat;
    }

    void Beat()
    {
        currentBeat++;

        // With alternation on, a count of 1 fires the primary event and a count of 2 fires the
        // secondary event and resets to 0, giving primary, secondary, primary and so on.
        if (alternateBeats)
        {
            // First beat of the measure.
            if (currentBeat == 1)
            {
                onPrimaryBeat.Invoke();
            }
            // Other beats of the measure.
            else
            {
                onSecondaryBeat.Invoke();

                currentBeat = 0;
            }
        }
        else
        {
            onPrimaryBeat.Invoke();
        }
    }

    public void RandomColor()
    {
        // An empty availableColors array gives index 0 and an out-of-range exception.
        targetImage.color = availableColors[Random.Range(0, availableColors.Length)];
    }
}
