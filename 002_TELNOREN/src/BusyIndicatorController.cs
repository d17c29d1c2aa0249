/*
 * Spins a widget around the world up axis, one full turn every SpinSpeed seconds. Whenever the
 * spin brings the widget's forward axis close to the world X axis, it switches the face to the
 * next texture in TextureList, wrapping around.
 */
using UnityEngine;
public class BusyIndicatorController : MonoBehaviour
{
    public UITexture SideA;
    public UIWidget SpinContainer;
    public Texture2D[] TextureList;
    public float SpinSpeed = 2;
    public float TurnoverPadding = 0.01f;
    private int _currentTextureIndex = 0;
    private float _lastFlip = 0;

    void Start()
    {
        ApplyFaceTexture();
        _lastFlip = Time.time;
    }

    void Update()
    {
        SpinContainer.transform.RotateAround(SpinContainer.transform.position, Vector3.up, 360.0f * (Time.deltaTime / SpinSpeed));
        if (Time.time - _lastFlip > SpinSpeed / 2.0f)
        {
            Vector3 LookVec = SpinContainer.transform.forward;
            float DotPointX = Mathf.Abs(Vector3.Dot(Vector3.left, LookVec));
            // The half-turn time gate above stops a second flip in the same pass; TurnoverPadding
            // sets the tolerance, e.g. 0.01 fires when the dot exceeds 0.99.
            if (Mathf.Abs(DotPointX) > Mathf.Abs(1.0f - TurnoverPadding))
            {
                _lastFlip = Time.time;
                ApplyFaceTexture();
            }
        }
    }

    private void ApplyFaceTexture()
    {
        // The index wraps with modulo, so TextureList must not be empty.
        SideA.mainTexture = TextureList[_currentTextureIndex % TextureList.Length];
        _currentTextureIndex++;
    }
}
