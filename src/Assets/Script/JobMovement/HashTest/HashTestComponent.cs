/*
 * Empty marker component; HashPosition moves the objects that carry it.
 */
using UnityEngine;

public class HashTestComponent : MonoBehaviour
{
}
