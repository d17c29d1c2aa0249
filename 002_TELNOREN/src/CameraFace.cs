using UnityEngine;

public class CameraFace : MonoBehaviour
{
    private Camera _cam;
    void Start()
    {
        _cam = Camera.main;
    }

    void OnEnable()
    {
        // Needs Camera.main to exist, otherwise _cam is null.
        if (_cam == null) _cam = Camera.main;
        gameObject.transform.forward = _cam.transform.forward; //needed because of sorts
    }
}
