/*
 * Spins the object every frame by Time.deltaTime * Speed degrees, so Speed is in degrees per
 * second; for example, 90 gives a quarter turn each second.
 */
using UnityEngine;

public class BasicRotation : MonoBehaviour
{
    public bool WorldSpace;
    public Vector3 Axis = Vector3.forward;
    public float Speed = 1.0f;

    void Start()
    {
    }

    void Update()
    {
        Rotate();
    }

    void Rotate()
    {
        // The pivot is the world position when WorldSpace is set, otherwise localPosition. The
        // axis is Axis turned by the local rotation.
        this.gameObject.transform.RotateAround(
            WorldSpace ?
            this.gameObject.transform.position :
            this.gameObject.transform.localPosition,
            this.gameObject.transform.localRotation * Axis,
            Time.deltaTime * Speed);
    }
}
