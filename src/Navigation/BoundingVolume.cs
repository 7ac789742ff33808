/*
 * Unity component that carries only a free-text tag string, defaulting to "Not specified".
 */
using UnityEngine;

public class BoundingVolume : MonoBehaviour
{
    public string tag = "Not specified";

}
