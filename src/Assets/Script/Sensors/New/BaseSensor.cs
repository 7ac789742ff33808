/*
 * Abstract base for sensors, holding an id counter, a refresh rate and a debug flag.
 */
using UnityEngine;

public abstract class BaseSensor : MonoBehaviour
{
    public static int count = 0;
    public int id;
    public float reshRateHz;
    public bool debugLog;
}
