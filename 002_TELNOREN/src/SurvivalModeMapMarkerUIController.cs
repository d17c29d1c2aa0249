/*
 * Shows a map marker for a threat node by toggling three sprites: complete, unselected and
 * selected. Setup records the node and shows either the complete or the unselected sprite. Once a
 * node is cleared, PlaySelectedAnim and Deselect leave the complete sprite showing.
 */
using UnityEngine;


public class SurvivalModeMapMarkerUIController : MonoBehaviour
{
	#region Protected Members
	public SurvivalModeManager.ThreatNode threatNode;
	public string						nodeProtoId;

	public UISprite 					unselectedSprite;
	public UISprite						selectedSprite;
	public UISprite						completeSprite;
	
	public TweenScale					onSelectedTween;

	public bool							nodeCleared;
	#endregion

	void Awake()
	{

	}
	
	public void Setup(RalveRen app, SurvivalModeManager.ThreatNode node)
	{
		threatNode = node;
		nodeProtoId = node.NodeProtoId;

		if(node.Cleared)
		{
			nodeCleared = true;

			completeSprite.gameObject.SetActive(true);
			unselectedSprite.gameObject.SetActive(false);
			selectedSprite.gameObject.SetActive(false);
		}
		else
		{
			completeSprite.gameObject.SetActive(false);
			unselectedSprite.gameObject.SetActive(true);
			selectedSprite.gameObject.SetActive(false);
		}

	
	}
	
	public void PlaySelectedAnim()
	{
		if(!nodeCleared)
		{
			completeSprite.gameObject.SetActive(false);
			unselectedSprite.gameObject.SetActive(false);
			selectedSprite.gameObject.SetActive(true);

			// Rewinding first makes the scale tween replay from its start on each selection.
			onSelectedTween.ResetToBeginning();
			onSelectedTween.PlayForward();
		}
	}
	
	public void Deselect()
	{
		if(!nodeCleared)
		{
			completeSprite.gameObject.SetActive(false);
			unselectedSprite.gameObject.SetActive(true);
			selectedSprite.gameObject.SetActive(false);
		}
	}

	
}
