/*
 * Each of the three methods logs a fixed message, at info, warning or error level.
 */
using UnityEngine;

public class DesitionsTester : MonoBehaviour
{
    public void Option1Void()
    {
        Debug.Log("I AM OPTION 1");
    }

    public void Option2Void()
    {
        Debug.LogWarning("I AM OPTION 2");
    }

    public void Option3Void()
    {
        Debug.LogError("I AM OPTION 3");
    }
}
