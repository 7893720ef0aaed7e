/*
 * Animates the camera background through four configured colors in a repeating cycle, or fades it
 * to one fixed color on request. The coroutines only write currentBackgroundColor, and Update
 * copies that value to the camera every frame. lerpMainColorsCoroutine records whether the cycle
 * is running, so SetRandomColors starts it only when it is stopped.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BackgroundColor : MonoBehaviour
{
    [SerializeField] private Color firstColor;
    [SerializeField] private Color secondColor;
    [SerializeField] private Color thirdColor;
    [SerializeField] private Color fourthColor;
    [Space, SerializeField, Range(0, 1)] private float speed;

    Color currentBackgroundColor;
    Coroutine lerpMainColorsCoroutine;

    Camera mainCamera;

    void Start()
    {
        mainCamera = GetComponent<Camera>();

        currentBackgroundColor = mainCamera.backgroundColor;

        lerpMainColorsCoroutine = StartCoroutine(LerpMainColors());
    }

    void Update()
    {
        mainCamera.backgroundColor = currentBackgroundColor;
    }

    public void SetRandomColors()
    {
        // The null check stops a second cycle from starting alongside one that is already running.
        if (lerpMainColorsCoroutine == null)
        {
            lerpMainColorsCoroutine = StartCoroutine(LerpMainColors());
        }
    }

    public void SetFixedColor(Color toLerp)
    {
        // LerpToColor stops the cycle itself, and the cycle stays off until SetRandomColors is
        // called.
        StartCoroutine(LerpToColor(toLerp));
    }

    IEnumerator LerpMainColors()
    {
        float t = 0;
        Color initialColor = currentBackgroundColor;

        // The entry fade is skipped when the background already equals firstColor.
        if (initialColor != firstColor)
        {
            while (t < 1)
            {
                // speed is the fraction of a segment covered per second: at 0.5 each segment takes
                // about 2 seconds, and at 0 the loop never ends. Color.Lerp clamps t, so
                // overshooting 1 still lands on the target.
                t += (Time.deltaTime * speed);

                currentBackgroundColor = Color.Lerp(initialColor, firstColor, t);

                yield return null;
            }
        }

        t = 0;
        while (t < 1)
        {
            t += (Time.deltaTime * speed);

            currentBackgroundColor = Color.Lerp(firstColor, secondColor, t);

            yield return null;
        }

        t = 0;
        while (t < 1)
        {
            t += (Time.deltaTime * speed);

            currentBackgroundColor = Color.Lerp(secondColor, thirdColor, t);

            yield return null;
        }

        t = 0;
        while (t < 1)
        {
            t += (Time.deltaTime * speed);

            currentBackgroundColor = Color.Lerp(thirdColor, fourthColor, t);

            yield return null;
        }

        t = 0;
        while (t < 1)
        {
            t += (Time.deltaTime * speed);

            currentBackgroundColor = Color.Lerp(fourthColor, firstColor, t);

            yield return null;
        }

        // Clearing the handle first lets SetRandomColors pass its null check and restart the
        // cycle, so it repeats indefinitely.
        lerpMainColorsCoroutine = null;

        SetRandomColors();
    }

    IEnumerator LerpToColor(Color toLerp)
    {
        if (lerpMainColorsCoroutine != null)
        {
            StopCoroutine(lerpMainColorsCoroutine);
            lerpMainColorsCoroutine = null;
        }

        float t = 0;
        Color initColor = currentBackgroundColor;

        while (t < 1)
        {
            // With no speed factor, the fade to a fixed color always takes about one second.
            t += Time.deltaTime;

            currentBackgroundColor = Color.Lerp(initColor, toLerp, t);

            yield return null;
        }
    }
}
