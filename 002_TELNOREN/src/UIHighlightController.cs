/*
 * Shows a highlight over a UI element or world object described by UIHighlightControllerParams,
 * with optional arrows, a secondary marker and hold-to-dismiss. OnEnter reads the params,
 * registers with the given EventManager and sizes or anchors the UIHighlightWidget. It sets up the
 * hold button before the arrows, because the choice of arrow depends on whether a hold button was
 * found. OnHighlightClicked queues a click event; HandleEvent then fades the highlight out, and
 * FireCallback passes OnClick on to the target and runs the caller's callback. Popup messages hide
 * and show the object when hideWhenShowingPopups is set, and OnExit detaches the listeners and
 * clears every per-use reference.
 */
using System;
using UnityEngine;

public class UIHighlightController : UIElement, IEventListener
{
    public static readonly string UIKey = "highlight";

    /// <summary>
    /// Event name that OnHighlightClicked queues and HandleEvent answers; the same string is used
    /// to register and to detach the listener.
    /// </summary>
    public static readonly string HighlightButtonClickEventName = "HighlightButtonClick";
    
    /// <summary>
    /// Caller-supplied action that FireCallback runs after the fade-out; it is cleared once run and
    /// on exit.
    /// </summary>
    private Action _callback;
    /// <summary>
    /// UIButton found under the target: FireCallback sends it OnClick, and OnHighlightClicked
    /// ignores clicks while its isClickEnabled is false.
    /// </summary>
    private UIButton _button;
    /// <summary>
    /// The target's own HoldButtonElement, which receives presses forwarded from the highlight; a
    /// non-null value also makes SetupArrows pick arrowHoldTop over arrowTop.
    /// </summary>
    private HoldButtonElement _holdButton;

    public UIHighlightWidget highlight;
    public Transform arrowHoldTop;
    public Transform arrowTop;
    public Transform arrowBottom;
    public Transform arrowLeft;
    public Transform arrowRight;
    public Transform SecondaryHighlight;
    private EventManager _eventManager;

    /// <summary>
    /// Set only when the target has no UIWidget and attachToObject is true; Update then re-projects
    /// it every frame.
    /// </summary>
    private Transform _target;
    /// <summary>
    /// Caller offset plus half the screen size, subtracted from screen points to make them relative
    /// to the screen centre; on a 1920x1080 screen with zero offset, point (960,540) becomes (0,0).
    /// </summary>
    private Vector2 _offset;
    /// <summary>
    /// Factor from UIRoot that converts screen pixels into the UI root's local units, applied after
    /// the offset is subtracted.
    /// </summary>
    private float _pixelAdjustment;
	private bool _hideWhenShowingPopups;

    protected override void OnEnter(int direction, object param)
    {
        UIHighlightControllerParams p = param as UIHighlightControllerParams;

        DebugUtils.Assert(p != null, "Highlight controller expects params!");

        DebugUtils.Assert(this.gameObject != null, "Highlight controller trying to setup when the gameobject is being destroyed");

        this._hideWhenShowingPopups = p.hideWhenShowingPopups;
        // Must be set before AddListener, which registers nothing while it is null.
        this._eventManager = p.eventManager;

        this.AddListener();

        this._callback = p.clickCallback;

        highlight.padding = p.padding;
        highlight.highlightStyle = p.style;
        this._target = null;
        this._pixelAdjustment = UIRoot.GetPixelSizeAdjustment(this.gameObject);
        this._offset = p.offset + NGUITools.screenSize * 0.5f;

        // May set _target, which Update follows from then on.
        SetupPosition(p);

        if (p.highlight != null)
        {
            this._button = p.highlight.GetComponentInChildren<UIButton>();
        }

        // Must run before SetupArrows, which reads _holdButton to choose between the two top
        // arrows.
        SetupHoldToDismiss(p);

        // Stop highlight sprite from receiving clicks - otherwise multiple OnHighlightClicked get fired.
        this.highlight.highlightButton.tweenTarget = null;

        SetupArrows(p);

        SetupSecondaryHighlight(p);

        // Keep the widget's current alpha, start from zero, and fade back to the kept value over
        // fadeInTime when there is a target.
        float alpha = highlight.alpha;
        highlight.alpha = 0;

        if (p.highlight != null)
        {
            TweenAlpha.Begin(highlight.gameObject, p.fadeInTime, alpha);
        }

		// Start hidden if a popup is already showing, since HandleEvent only reacts to popup
		// messages that arrive after registration.
		if (RalveRen.Instance != null && this._hideWhenShowingPopups) {
			this.gameObject.SetActive (!RalveRen.Instance.GetPopupManager().IsDisplayingPopup);
		}
    }

    /// <summary>
    /// Places the highlight in one of four ways. A target with a UIWidget is anchored to it (to its
    /// BoxCollider bounds if it has one) when attachToObject is set; otherwise its size and local
    /// position are copied once. A target without a UIWidget gets p.size and is either tracked
    /// every frame through _target or projected from world to screen space once. Nothing happens
    /// when there is no target.
    /// </summary>
    private void SetupPosition(UIHighlightControllerParams p)
    {
        if (p.highlight == null)
        {
            return;
        }
        UIWidget widget = p.highlight.GetComponent<UIWidget>();
        if (widget != null)
        {
            if (p.attachToObject)
            {
                BoxCollider collider = widget.GetComponent<BoxCollider>();
                if (collider != null)
                {
                    this.AnchorOnBoxCollider(collider, widget, p.highlight.gameObject);
                }
                else
                {
                    highlight.SetAnchor(p.highlight.gameObject, 0, 0, 0, 0);
                }
            }
            else
            {
                highlight.SetDimensions(widget.width, widget.height);
                highlight.transform.localPosition = widget.transform.localPosition;
            }
        }
        else
        {
            highlight.SetDimensions((int)p.size.x, (int)p.size.y);
            if (p.attachToObject)
            {
                this._target = p.highlight.transform;
            }
            else
            {
                Vector2 position = Camera.main.WorldToScreenPoint(p.highlight.transform.position);
                position -= this._offset;
                highlight.transform.localPosition = position * this._pixelAdjustment;
            }
        }
    }

    /// <summary>
    /// With holdToDismiss, the highlight's own click handlers are cleared and a HoldButtonElement
    /// is added to it; its press and release are passed on to the target's HoldButtonElement.
    /// </summary>
    private void SetupHoldToDismiss(UIHighlightControllerParams p)
    {
        if (p.holdToDismiss)
        {
            this._holdButton = p.highlight != null ? p.highlight.GetComponentInChildren<HoldButtonElement>() : null;
            highlight.highlightButton.onClick.Clear();
            highlight.highlightHoldButton = highlight.gameObject.AddComponent<HoldButtonElement>();

            DebugUtils.Assert(!p.holdToDismiss || _holdButton != null, "UIHighlightController could not find expected HoldButton for UIHighlight");
            
            if (this._holdButton != null && highlight.highlightHoldButton != null)
            {

                // Hook the down and up/outside/canceled messages to HoldButtonElement.
                HoldButtonElement.HoldCallback pressCallback = (param) => { this._holdButton.OnPress(true); };
                HoldButtonElement.HoldCallback releaseCallback = (param) => { this._holdButton.OnPress(false); };
                highlight.highlightHoldButton.RegisterHoldCallback(0f, null, pressCallback, releaseCallback, releaseCallback);
            }
        }
    }

    /// <summary>
    /// The marker is shown only when requested, and moved to the given transform's world position
    /// when one is supplied.
    /// </summary>
    private void SetupSecondaryHighlight(UIHighlightControllerParams p)
    {
        SecondaryHighlight.gameObject.SetActive(p.showSecondaryHighlight);
        if (p.showSecondaryHighlight && p.SecondaryHighlightPosition != null)
        {
            SecondaryHighlight.transform.position = p.SecondaryHighlightPosition.position;
        }
    }

    /// <summary>
    /// Activates only the arrow matching arrowOrientation and sets every arrow's alpha to zero at
    /// once. After 0.14 s, FadeInArrow brings all of them to full alpha, and inactive arrows stay
    /// hidden. Without showArrow, all five arrows are deactivated.
    /// </summary>
    private void SetupArrows(UIHighlightControllerParams p)
    {
        if (p.showArrow)
        {
            this.arrowHoldTop.gameObject.SetActive(p.arrowOrientation == UIHighlightArrowOrientation.Top && this._holdButton != null);
            this.arrowTop.gameObject.SetActive(p.arrowOrientation == UIHighlightArrowOrientation.Top && this._holdButton == null);
            this.arrowBottom.gameObject.SetActive(p.arrowOrientation == UIHighlightArrowOrientation.Bottom);
            this.arrowLeft.gameObject.SetActive(p.arrowOrientation == UIHighlightArrowOrientation.Left);
            this.arrowRight.gameObject.SetActive(p.arrowOrientation == UIHighlightArrowOrientation.Right);

            TweenAlpha.Begin(this.arrowHoldTop.gameObject, 0,0);
            TweenAlpha.Begin(this.arrowTop.gameObject, 0,0);
            TweenAlpha.Begin(this.arrowBottom.gameObject, 0,0);
            TweenAlpha.Begin(this.arrowLeft.gameObject, 0,0);
            TweenAlpha.Begin(this.arrowRight.gameObject, 0,0);
            // Added as one-shot, so the delayed fade runs once for this OnEnter.
            EventDelegate.Add(TweenWait.Begin(this.gameObject, 0.14f).onFinished, FadeInArrow, true);
        }
        else
        {
            this.arrowHoldTop.gameObject.SetActive(false);
            this.arrowTop.gameObject.SetActive(false);
            this.arrowBottom.gameObject.SetActive(false);
            this.arrowLeft.gameObject.SetActive(false);
            this.arrowRight.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Registers for the click event and both popup messages; OnExit detaches the same three.
    /// </summary>
    private void AddListener()
    {
        if (_eventManager != null)
        {
            _eventManager.AddListener(this, UIHighlightController.HighlightButtonClickEventName);
            _eventManager.AddListener(this, PopupManager.FirstPopupShownMessage);
            _eventManager.AddListener(this, PopupManager.LastPopupPoppedMessage);
        }
    }

    /// <summary>
    /// Turns the collider's bounds into left, bottom, right and top anchor offsets from the
    /// widget's edges, taking the widget's pivot into account. Example: a 100x50 widget with a
    /// bottom-left pivot (0,0) and a 120x50 collider centred at (50,25) gives left -(60-0)+50 = -10
    /// and right 60-100+50 = 10, so the highlight reaches 10 units past each side. A collider that
    /// matches the widget gives all zeros.
    /// </summary>
    private void AnchorOnBoxCollider(BoxCollider boxCollider, UIWidget widget, GameObject highlightGob)
    {
        float xhalf = boxCollider.size.x/2;
        float yhalf = boxCollider.size.y/2;
        float pivotLeftShift = (widget.pivotOffset.x) * widget.width;
        float pivotRightShift = (1 - widget.pivotOffset.x) * widget.width;
        float pivotDownShift = (widget.pivotOffset.y) * widget.height;
        float pivotUpShift = (1 - widget.pivotOffset.y) * widget.height;

        Vector4 adjust = new Vector4( -(xhalf - pivotLeftShift) + boxCollider.center.x, -(yhalf - pivotDownShift) + boxCollider.center.y, xhalf - pivotRightShift + boxCollider.center.x, yhalf - pivotUpShift + boxCollider.center.y);
        highlight.SetAnchor(highlightGob, Mathf.RoundToInt(adjust.x), Mathf.RoundToInt(adjust.y), Mathf.RoundToInt(adjust.z), Mathf.RoundToInt(adjust.w));
    }

    /// <summary>
    /// Called by the TweenWait that SetupArrows starts; fades all five arrows to alpha 1 over 0.22
    /// s.
    /// </summary>
    private void FadeInArrow()
    {
        TweenAlpha.Begin(arrowHoldTop.gameObject, 0.22f, 1);
        TweenAlpha.Begin(arrowTop.gameObject, 0.22f, 1);
        TweenAlpha.Begin(arrowBottom.gameObject, 0.22f, 1);
        TweenAlpha.Begin(arrowLeft.gameObject, 0.22f, 1);
        TweenAlpha.Begin(arrowRight.gameObject, 0.22f, 1);
    }

    /// <summary>
    /// Redirects the touch state to the target's hold button, detaches the listeners and drops
    /// every per-use reference.
    /// </summary>
    protected override void OnExit(int direction)
    {
        if (this._holdButton != null)
        {
            //Reset to clear any current touch state (important if the hold button is dragged away)
            UICamera.currentTouch = UICamera.GetMouse(0);
            // Prefer the first active touch over the mouse when there is one.
            if (UICamera.activeTouches.Count > 0)
            {
                UICamera.currentTouch = UICamera.activeTouches[0];
            }
            // Points the touch's pressed, dragged, last and current objects at the target's hold
            // button instead of the highlight that is leaving.
            UICamera.currentTouch.pressed = _holdButton.gameObject;
            UICamera.currentTouch.dragged = _holdButton.gameObject;
            UICamera.currentTouch.last = _holdButton.gameObject;
            UICamera.currentTouch.current = _holdButton.gameObject;
        }

        // Listeners were only added if an event manager was given on enter.
        if (this._eventManager != null)
        {
            this._eventManager.DetachListener(this, UIHighlightController.HighlightButtonClickEventName);
            this._eventManager.DetachListener(this, PopupManager.FirstPopupShownMessage);
            this._eventManager.DetachListener(this, PopupManager.LastPopupPoppedMessage);
        }
        // Cleared so that a later OnEnter starts fresh and a pending FireCallback has no stale
        // button or target.
        this._eventManager = null;
        this._holdButton = null;
        this._button = null;
        this._callback = null;
        this._target = null;
    }

    #region IEventListener implementation

    /// <summary>
    /// A click fades the highlight to zero alpha over 0.2 s, and FireCallback runs once the tween
    /// finishes. Popup messages toggle the GameObject only when _hideWhenShowingPopups is set.
    /// Every path returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == UIHighlightController.HighlightButtonClickEventName)
        {
            TweenAlpha tween = TweenAlpha.Begin(this.highlight.gameObject, 0.2f, 0);
            EventDelegate.Add(tween.onFinished, this.FireCallback, true);
        }
		else if(evt.GetName() == PopupManager.FirstPopupShownMessage){
			if(this._hideWhenShowingPopups){
				this.gameObject.SetActive(false);
			}
		}
		else if ( evt.GetName() == PopupManager.LastPopupPoppedMessage && _hideWhenShowingPopups)
		{

				this.gameObject.SetActive(true);
		}


        return false;
    }

    #endregion

    /// <summary>
    /// Sends OnClick to the found UIButton if there is one, otherwise to the tracked target, and
    /// then runs the callback. A copy is taken first because OnClick may reach OnExit, which nulls
    /// _callback; in that case the saved copy is still invoked.
    /// </summary>
    private void FireCallback()
    {
        Action savedCallback = this._callback;
        if (this._button != null)
        {
            this._button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            this._button = null;
        }
        else if ( this._target )
        {
            this._target.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        
        if ( this._callback != null )
        {
            this._callback();
            this._callback = null;
        }
        else if ( savedCallback != null )
        {
            savedCallback();
        }
    }
    
    /// <summary>
    /// Ignored while the target's button is disabled; otherwise queues the click event that
    /// HandleEvent turns into the fade and FireCallback.
    /// </summary>
    public void OnHighlightClicked()
    {
        if (this._button != null && this._button.isClickEnabled == false)
        {
            return;
        }
        // Disables the button that sent this click, so repeat clicks during the fade are ignored.
        UIButton.current.isClickEnabled = false;
        if (this._eventManager != null)
        {
            this._eventManager.QueueEvent(new ObjectEvent(UIHighlightController.HighlightButtonClickEventName, null));
        }
    }

    /// <summary>
    /// Keeps the highlight over a tracked world target, using the same offset and pixel scaling as
    /// the one-time projection in SetupPosition.
    /// </summary>
    protected void Update()
    {
        if (this._target != null)
        {
            Vector2 position = Camera.main.WorldToScreenPoint(this._target.position);
            position -= this._offset;
            highlight.transform.localPosition = position * this._pixelAdjustment;
        }
    }
}
