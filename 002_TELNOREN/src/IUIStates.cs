/*
 * UI element made visible or hidden. The callback defaults to null and Immediate defaults to
 * false.
 */
using System;

public interface IUIStates
{
	void SetVisible(bool visible, Action callback = null, bool Immediate = false);
}
