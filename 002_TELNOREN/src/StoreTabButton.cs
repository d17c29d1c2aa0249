/*
 * A tab button that enables only the sprite for its current visual state out of up to five
 * assigned sprite references. OnEnable rebuilds the list of assigned sprites and resets the button
 * to Normal when it is enabled, and hover moves it between Normal and Hover. SetState changes
 * nothing when the target state's sprite is unassigned. Hover is entered only from Normal, so a
 * Pressed or Active tab keeps its look under the pointer.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreTabButton : UIButton
{
	public UISprite normalSpriteRef;
	public UISprite hoverSpriteRef;
	public UISprite pressedSpriteRef;
	public UISprite activeSpriteRef;
	public UISprite disabledSpriteRef;
	
	/// <summary>
	/// The last state SetState actually applied; it stays unchanged when a request is ignored.
	/// </summary>
	private StoreTabButtonState _state = StoreTabButtonState.Normal;
	
	public enum StoreTabButtonState : int {
		Normal,
		Hover,
		Pressed,
		Active,
		Disabled
	}
	
	
	/// <summary>
	/// Holds only the non-null references, so the loops in SetState turn off each assigned sprite
	/// before enabling one.
	/// </summary>
	private List<UISprite> stateSprites = new List<UISprite>();
	
	protected override void OnEnable() {
		base.OnEnable();
		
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
		
		if (isEnabled) {
			SetState(StoreTabButtonState.Normal);
		}
	}
	
	protected override void OnHover (bool isOver) {
		if (isEnabled) {
			if (isOver) {
				SetState(StoreTabButtonState.Hover);
			} else if (_state == StoreTabButtonState.Hover) {
				SetState(StoreTabButtonState.Normal);
			}
			base.OnHover(isOver);
		}
	}
	
	public void SetState(StoreTabButtonState state) {
		switch (state) {
		case StoreTabButtonState.Normal:
			if (normalSpriteRef != null) {
				foreach (UISprite sprite in stateSprites) {
					if (sprite != null) {
						sprite.enabled = false;
					}
				}
				normalSpriteRef.enabled = true;
				_state = state;
			}
			break;
			
		case StoreTabButtonState.Hover:
			if (hoverSpriteRef != null && _state == StoreTabButtonState.Normal) {
				foreach (UISprite sprite in stateSprites) {
					sprite.enabled = false;
				}
				hoverSpriteRef.enabled = true;
				_state = state;
			}
			break;
			
		case StoreTabButtonState.Pressed:
			if (pressedSpriteRef != null) {
				foreach (UISprite sprite in stateSprites) {
					sprite.enabled = false;
				}
				pressedSpriteRef.enabled = true;
				_state = state;
			}
			break;
			
		case StoreTabButtonState.Active:
			if (activeSpriteRef != null) {
				foreach (UISprite sprite in stateSprites) {
					sprite.enabled = false;
				}
				activeSpriteRef.enabled = true;
				_state = state;
			}
			break;
			
		case StoreTabButtonState.Disabled:
			if (disabledSpriteRef != null) {
				foreach (UISprite sprite in stateSprites) {
					sprite.enabled = false;
				}
				disabledSpriteRef.enabled = true;
				_state = state;
			}
			break;
		}
	}
}
