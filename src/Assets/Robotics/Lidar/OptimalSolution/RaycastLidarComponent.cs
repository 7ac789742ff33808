/*
 * Empty marker whose transforms RaycastLidarManager gathers at Awake as casters.
 */
using UnityEngine;

public class RaycastLidarComponent : MonoBehaviour
{
}
