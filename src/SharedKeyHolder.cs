/*
 * Component that only stores a clip name string on its GameObject.
 */
using UnityEngine;

public class SharedKeyHolder : MonoBehaviour
{
    public string clipName;
}
