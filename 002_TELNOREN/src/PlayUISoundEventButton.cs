/*
 * Plays UI sound events for the pointer events this component receives, filtered by the flags in
 * trigger. When the matching trigger flag is set, hover and press remember their last state and
 * ignore repeated calls with the same value. Selection is passed on as hover only when deselecting
 * or while the controller scheme is active.
 */
using System;

using UnityEngine;

public class PlayUISoundEventButton : MonoBehaviour
{
	[Flags]
	public enum EventTrigger
	{
		None =			0,
		OnClick =		1 << 0,
		OnMouseOver =	1 << 1,
		OnMouseOut =	1 << 2, 
		OnPress =		1 << 3,
		OnRelease =		1 << 4,
	}

	public EventTrigger trigger;

	/// <summary>
	/// Last hover state seen; press keeps its own state in _isPressed.
	/// </summary>
	bool _isOver = false;
	bool _isPressed = false;

	/// <summary>
	/// True only when every bit of testAgainst is set in trigger. For example, OnClick|OnPress
	/// tested against OnPress masks to 1 &lt;&lt; 3, which equals OnPress, so the result is true.
	/// </summary>
	bool IsTrigger(EventTrigger testAgainst) { return (trigger & testAgainst) == testAgainst; }

	void OnHover( bool isOver ) 
	{
		// UICamera bug/inconsistency: It calls OnHover twice during drags
		if( IsTrigger(EventTrigger.OnMouseOver) )
		{
			if( _isOver == isOver )
				return;

			_isOver = isOver;
		}

		if(enabled) 
		{
			if( isOver && IsTrigger(EventTrigger.OnMouseOver) )
			{
				PlaySoundEvent("button.over");
			}
			else if( !isOver && IsTrigger(EventTrigger.OnMouseOut) )
			{
				PlaySoundEvent("button.out");
			}
		}
	}
	void OnPress( bool isPressed ) 
	{
		if( IsTrigger(EventTrigger.OnPress) )
		{
			// Drops a repeated press or release that has the same value, so each transition plays
			// one sound.
			if( _isPressed == isPressed )
				return;

			_isPressed = isPressed;
		}
		
		if(enabled) 
		{
			if( isPressed && IsTrigger(EventTrigger.OnPress) )
			{
				PlaySoundEvent("button.down");
			}
			else if( !isPressed && IsTrigger(EventTrigger.OnRelease) )
			{
				PlaySoundEvent("button.up");
			}
		}
	}
	void OnClick() 
	{ 
		if(enabled && IsTrigger(EventTrigger.OnClick)) 
		{
			PlaySoundEvent("button.click");
		}
	}
	void OnSelect( bool isSelected ) 
	{
		if( enabled )
		{
			if( !isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller )
			{
				OnHover(isSelected);
			}
		}
	}

    void PlaySoundEvent(string uiEvent)
    {
        RalveRen.Instance.GetUISoundManager().PlaySound(uiEvent);
    }
}
