/*
 * Clip planes and field of view the camera adopts when aligned here.
 */
using UnityEngine;

public class TacticalCameraNode : MonoBehaviour
{
    public float nearPlane = 1f;
    public float farPlane = 250f;
    public float fov = 45f;
}
