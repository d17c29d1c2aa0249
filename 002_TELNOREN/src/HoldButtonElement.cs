/*
 * Turns NGUI press, drag and click messages on a button into three callbacks. The hold callback
 * fires once after the button stays pressed past a duration, the release callback fires on every
 * let-go, and the click callback counts only when no hold fired. RegisterHoldCallback supplies the
 * callbacks and the duration, which defaults to one second.
 */
using UnityEngine;

public class HoldButtonElement : MonoBehaviour
{
    private HoldCallback _pressedCB = null;
    private HoldCallback _releasedCB = null;
    private HoldCallback _releasedInPlaceCB = null;
    private object _param = null;

    private float _holdDuration = 1.0f;
    private float _timeHeld = 0f;
    private bool _fired = false;

    // Workaround because NGUI eats clicks if it receives both
    // OnPress and OnClick on a button.
    int _lastPressFrame = 0;

    public delegate void HoldCallback(object param);

    public bool pressed { get; private set; }

    void OnDestroy()
    {
        _pressedCB = null;
        _releasedCB = null;
        _param = null;
    }

    public void RegisterHoldCallback(float holdDuration, object param, HoldCallback pressedCb, HoldCallback releasedCb, HoldCallback releasedInPlaceCb = null)
    {
        _holdDuration = holdDuration;
        _pressedCB = pressedCb;
        _releasedCB = releasedCb;
        _releasedInPlaceCB = releasedInPlaceCb;
        _param = param;
    }

    /// <summary>
    /// Restarts the hold while the button stays down, so the pressed callback can fire again after
    /// another full duration.
    /// </summary>
    public void CancelCurrentHold()
    {
        _fired = false;
        _timeHeld = 0f;
    }

    void Update()
    {
        // Fires at most once per press, and only once the timer strictly exceeds _holdDuration.
        // Example: with 1.0 s at 60 fps, about 61 frames pass before it fires.
        if (pressed && !_fired)
        {
            _timeHeld += Time.deltaTime;

            if (_timeHeld > _holdDuration)
            {
                _fired = true;
                if (_pressedCB != null)
                {
                    _pressedCB(_param);
                }
            }
        }
    }

    public void OnPress(bool isPressed)
    {
        bool wasPressed = pressed;
        pressed = isPressed;
        if (wasPressed && !pressed)
        {
            if (_fired)
            {
                // Stamps the release frame after a hold so that OnClick arriving in the same frame
                // is skipped.
                _lastPressFrame = Time.frameCount;
            }
            _timeHeld = 0f;
            _fired = false;

            if (_releasedCB != null)
            {
                _releasedCB(_param);
            }
        }
    }

    void OnDrag(Vector2 detla)
    {
        // Any drag beyond a tiny threshold restarts the hold timer, so the finger must stay still
        // for the whole duration.
        if(detla.sqrMagnitude > 0.00001f)
        {
            _timeHeld = 0f;
        }
    }

    public void OnClick()
    {   
        if (_releasedInPlaceCB != null && Time.frameCount != _lastPressFrame)
        {
            _releasedInPlaceCB(_param);
        }
    }
}
