/*
 * Holds its LoadingAnimation occupied while this note is active, so only one random note shows at
 * a time.
 */
using UnityEngine;

public class LoadingMusicalNotes : MonoBehaviour
{
    [SerializeField] private LoadingAnimation loadingAnimation;

    void DisableNote() => gameObject.SetActive(false);

    void OnEnable()
    {
        this.loadingAnimation.MarkAsOccupied(true);
    }

    void OnDisable()
    {
        this.loadingAnimation.MarkAsOccupied(false);
    }
}
