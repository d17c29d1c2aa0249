/*
 * A selectable tab that shows or hides its info hub with position and alpha tweens, while
 * panelType tells callers which hub it stands for.
 */
using UnityEngine;

public class VersusInfoPanel : MonoBehaviour {

	public enum InfoPanelType
	{
		TeamSynergy,
		TeamLeader,
		Bonds,
		Modifiers
	}

	public GameObject infoHub;
	public InfoPanelType panelType;
	public UISprite selectHighlight;

	public void Select()
	{
		selectHighlight.gameObject.SetActive(true);
		infoHub.SetActive(true);

		// Setting the direction, resetting, then playing again restarts the slide from its start,
		// even if an earlier tween was halfway through.
		infoHub.GetComponent<TweenPosition>().PlayForward();
		infoHub.GetComponent<TweenPosition>().ResetToBeginning();
		infoHub.GetComponent<TweenPosition>().PlayForward();
		// The fade-in takes 0.01 seconds, so the hub appears almost at once.
		TweenAlpha.Begin(infoHub.gameObject, 0.01f, 1f);
	}

	/// <summary>
	/// The hub is faded out, not deactivated. Only when tweenLeft is true does the slide also play
	/// back in reverse from its end.
	/// </summary>
	public void Deselect(bool tweenLeft = false)
	{
		selectHighlight.gameObject.SetActive(false);
		if (tweenLeft){
			TweenAlpha.Begin(infoHub.gameObject, 0.2f, 0);
			infoHub.GetComponent<TweenPosition>().PlayReverse();
			infoHub.GetComponent<TweenPosition>().ResetToBeginning();
			infoHub.GetComponent<TweenPosition>().PlayReverse();
		}else{
			TweenAlpha.Begin(infoHub.gameObject, 0.125f, 0);
		}
	}

	public InfoPanelType GetPanelType()
	{
		return panelType;
	}
}
