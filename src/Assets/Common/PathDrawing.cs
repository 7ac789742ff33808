/*
 * Declares an empty MonoBehaviour that has no fields or behaviour.
 */
using UnityEngine;

public class PathDrawing : MonoBehaviour
{
}
