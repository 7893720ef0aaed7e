using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class UniversalFunctions
{
    /// <summary>
    /// The scene's MonoBehaviours that implement T.
    /// </summary>
    public static List<T> FindInterface<T>(bool includeInactive)
    {
        return Object.FindObjectsOfType<MonoBehaviour>(includeInactive).OfType<T>().ToList();
    }
}
