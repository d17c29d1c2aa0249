using UnityEngine;

public class CameraFace : MonoBehaviour
{
    private Camera _cam;
    void Start()
    {
        _cam = Camera.main;
    }

    void OnEnabled()
    {
        // Needs Start to have run and Camera.main to exist, otherwise _cam is null.
        gameObject.transform.forward = _cam.transform.forward; //needed because of sorts
    }
}
