// Stand-in for the NGUI plug-in: UIButton, a control that runs its onClick list when it is clicked.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick list is running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public Object normalSprite2D;
	public Object hoverSprite2D;
	public Object pressedSprite2D;

	/// <summary>This game's copy: while false the button still looks enabled but a click runs nothing.</summary>
	public bool isClickEnabled = true;

	bool mIsEnabled = true;

	public override bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			if (mIsEnabled == value) return;
			mIsEnabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	/// <summary>Without a normal sprite set, the one the target shows at first is the normal one.</summary>
	protected override void OnInit()
	{
		UISprite sprite = NGUITools.Peek<UISprite>(tweenTarget);
		if (string.IsNullOrEmpty(normalSprite) && sprite != null) normalSprite = sprite.spriteName;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnHover(bool isOver)
	{
		base.OnHover(isOver);
	}

	/// <summary>Runs the onClick list with <see cref="current"/> set to this button.</summary>
	protected virtual void OnClick()
	{
		if (current != null || !isEnabled || !isClickEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		string name = normalSprite;
		switch (state)
		{
			case State.Hover: name = hoverSprite; break;
			case State.Pressed: name = pressedSprite; break;
			case State.Disabled: name = disabledSprite; break;
		}
		if (string.IsNullOrEmpty(name)) name = normalSprite;
		if (!string.IsNullOrEmpty(name)) ShowSprite(name);
	}

	/// <summary>This game's copy: changes the normal sprite and shows it on the target sprite.</summary>
	public void SetSpriteName(string spriteName)
	{
		normalSprite = spriteName;
		ShowSprite(spriteName);
	}

	void ShowSprite(string spriteName)
	{
		Init();
		UISprite sprite = NGUITools.Peek<UISprite>(tweenTarget);
		if (sprite != null) sprite.spriteName = spriteName;
	}
}
