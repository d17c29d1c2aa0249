/*
 * A toggle button that shows one of up to five assigned sprites for its visual state and flips a
 * boolean on each click. OnEnable gathers the assigned sprites, and hover handling calls SetState.
 * A click goes through the Value setter into OnValueChanged, which picks Active or Normal and then
 * fires the button's onClick delegates. SetState ignores any state whose sprite is unassigned,
 * leaving both the visible sprite and _state unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleBitmapButton : UIButton
{
	public enum StoreTabButtonState
	{
		Normal,
		Hover,
		Pressed,
		Active,
		Disabled
	}
	public UISprite normalSpriteRef;
	public UISprite hoverSpriteRef;
	public UISprite pressedSpriteRef;
	public UISprite activeSpriteRef;
	public UISprite disabledSpriteRef;

	private StoreTabButtonState _state;
	private List<UISprite> stateSprites = new List<UISprite>();
	private bool _value;

	// Property
	public bool Value
	{
		get { return _value; }
		set
		{
			// Every assignment, even of the same value, refreshes the sprite and fires onClick
			// when the button is enabled.
			_value = value;
			OnValueChanged();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Cleared first so re-enabling does not add the same sprites twice; only assigned sprites
		// are kept.
		stateSprites.Clear();
		if (normalSpriteRef != null) {
			stateSprites.Add(normalSpriteRef);
		}
		if (hoverSpriteRef != null) {
			stateSprites.Add(hoverSpriteRef);
		}
		if (pressedSpriteRef != null) {
			stateSprites.Add(pressedSpriteRef);
		}
		if (activeSpriteRef != null) {
			stateSprites.Add(activeSpriteRef);
		}
		if (disabledSpriteRef != null) {
			stateSprites.Add(disabledSpriteRef);
		}

		// A disabled button keeps whichever sprite was last shown.
		if (isEnabled) { SetState(StoreTabButtonState.Normal); }
	}
	protected override void OnHover(bool isOver)
	{
		if (isEnabled)
		{
			if (isOver) {
				SetState(StoreTabButtonState.Hover);
			} else if (_state == StoreTabButtonState.Hover) {
				SetState(StoreTabButtonState.Normal);
			}
			base.OnHover(isOver);
		}
	}

	// Behaviour when button is clicked
	protected override void OnClick()
	{
		// Replaces the base click handling entirely; onClick is fired from OnValueChanged instead.
		Value = !Value;
	}

	// Set the state of this button
	public void SetState(StoreTabButtonState state)
	{
		switch (state)
		{
		case StoreTabButtonState.Normal:
			if (normalSpriteRef != null) {
				// Hides every collected sprite so that only the requested one is left visible.
				foreach(var sprite in stateSprites){
					if(sprite != null)
						sprite.gameObject.SetActive(false);
				}
				normalSpriteRef.gameObject.SetActive(true);
				_state = state;
			}
			break;
		case StoreTabButtonState.Hover:
			// Hover is shown only from Normal, so a toggled-on button never switches to its hover
			// sprite.
			if (hoverSpriteRef != null && _state == StoreTabButtonState.Normal)
			{
				foreach(var sprite in stateSprites){
					if(sprite != null)
						sprite.gameObject.SetActive(false);
				}
				hoverSpriteRef.gameObject.SetActive(true);
				_state = state;
			}
			break;
		case StoreTabButtonState.Pressed:
			if (pressedSpriteRef != null)
			{
				foreach(var sprite in stateSprites){
					if(sprite != null)
						sprite.gameObject.SetActive(false);
				}
				pressedSpriteRef.gameObject.SetActive(true);
				_state = state;
			}
			break;
		case StoreTabButtonState.Active:
			if (activeSpriteRef != null) {
				foreach(var sprite in stateSprites){
					if(sprite != null)
						sprite.gameObject.SetActive(false);
				}
				activeSpriteRef.gameObject.SetActive(true);
				_state = state;
			}
			break;
		case StoreTabButtonState.Disabled:
			if(disabledSpriteRef != null)
			{
				foreach(var sprite in stateSprites){
					if(sprite != null)
						sprite.gameObject.SetActive(false);
				}
				disabledSpriteRef.gameObject.SetActive(true);
				_state = state;
			}
			break;
		}
	}

	// On value changed get called on the OnClick() event
	private void OnValueChanged()
	{
		if (Value) {
			SetState(StoreTabButtonState.Active);
		} else {
			SetState(StoreTabButtonState.Normal);
		}

		if (isEnabled)
		{				
			// current points at this button while the handlers run, so they can read which button
			// fired, and is reset afterwards.
			UIButton.current = this;
			EventDelegate.Execute(onClick);
			UIButton.current = null;
		}
	}
}
