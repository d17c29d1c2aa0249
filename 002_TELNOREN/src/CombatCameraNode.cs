/*
 * Serialized field-of-view and clip-plane settings, with defaults, for a camera node.
 */
using UnityEngine;


public class CombatCameraNode : MonoBehaviour {
    public float fov = 60f;
    public float nearClipPlane = 1.0f;
    public float farClipPlane = 100f;
}
