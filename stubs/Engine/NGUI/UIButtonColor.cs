// Stand-in for the NGUI plug-in: UIButtonColor, which tints the target widget by the control's state (normal, hover, pressed, disabled).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>The object whose widget is tinted (and, for a button, whose sprite is swapped).</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(0.88f, 1f, 0.88f, 1f);
	public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
	public Color disabledColor = Color.grey;

	protected State mState = State.Normal;
	bool mInitDone;
	Color mDefaultColor = Color.white;

	/// <summary>The colour of the normal state (the target widget's own colour when first seen).</summary>
	public Color defaultColor
	{
		get
		{
			Init();
			return mDefaultColor;
		}
		set
		{
			Init();
			mDefaultColor = value;
			if (mState == State.Normal) UpdateColor(true);
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = NGUITools.Peek<UIWidget>(tweenTarget);
		if (w != null) mDefaultColor = w.color;
		OnInit();
	}

	/// <summary>Called once, when the control first looks at its target.</summary>
	protected virtual void OnInit() { }

	protected virtual void OnEnable()
	{
		Init();
		SetState(isEnabled ? State.Normal : State.Disabled, true);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	public virtual void SetState(State state, bool instant)
	{
		Init();
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Puts the colour of the current state on the target widget (at once: there is no colour fade).</summary>
	public void UpdateColor(bool instant)
	{
		UIWidget w = NGUITools.Peek<UIWidget>(tweenTarget);
		if (w == null) return;
		switch (mState)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = mDefaultColor; break;
		}
	}
}
