/*
 * Drives one survival map card for a threat node. Setup takes the title from the node prototype's
 * name. When the node carries battle JSON, Setup also takes the subtitle from the arena's region
 * and picks an unselected and a selected pair of sprite names from the node's bonus type.
 * SetSelected swaps between those stored pairs and slides the body. SetLocked and SetCleared
 * restyle the card, and the getters return what Setup stored. Setup has to run before SetSelected,
 * because the sprite names are only filled in there.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurvivalModeMapEventCardUIController : MonoBehaviour
{
	#region Public Members
	public UILabel					TitleLabel;
	public UILabel					SubtitleLabel;

	public UISprite					mainSprite;
	public UISprite					edgeSprite;

	public UISprite					AffinitySprite;

	public UISprite					AffinityCircleSprite;

	public UISprite					lockSprite;

	public bool						isSelected;

	public UISprite[]				spriteList;


	public UIWidget				body;

	public UISprite					checkmarkSprite;

	#endregion

	#region Private Members
	/// <summary>
	/// The node's position as passed to Setup, also compared with the manager's engaged node to set
	/// isEngaged.
	/// </summary>
	int												_nodeIndex;

	/// <summary>
	/// Stays null until the last line of Setup, so a node without battle JSON leaves it unset.
	/// </summary>
	SurvivalModeManager.ThreatNode					_node;

	bool											_isCleared;

	public bool										isEngaged;

	public UISprite									affinitySprite;
	
	public UISprite 								affinityBGTriangle;


	RalveRen 					_app;

	List<Reward> rewardList;

	/// <summary>
	/// Sprite names for the idle and highlighted looks, filled by the bonus-type switch in Setup
	/// and read by SetSelected.
	/// </summary>
	string _defaultMainSpriteName;
	string _defaultEdgeSpriteName;
	string _selectedMainSpriteName;
	string _selectedEdgeSpriteName;
	#endregion
		
	void Awake()
	{

	}
	
	public void Setup(RalveRen app, SurvivalModeManager.ThreatNode node, int nodeIndex)
	{
		_app = app;
		LocalizationManager LM = _app.GetLocalizationManager();
		
		_nodeIndex = nodeIndex;

		SurvivalModeManager survivalModeManager = _app.GetSurvivalModeManager();
		// True only when this card's index equals the manager's engaged node index.
		isEngaged = (nodeIndex == survivalModeManager.EngagedNode);
		
		TitleLabel.text = LM.T(node.PrototypeNode.Name);

		Json.Value battleNode = node.BattleJson;
		
		// With no battle JSON only the title is set: the subtitle, the sprites and _node stay
		// untouched, so GetProtoID then returns an empty string.
		if(battleNode.IsNull)
			return;
			
		ScriptedBattlePrototype battleProto = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleNode["ScriptedBattle"].AsString);
		
		ArenaPrototype arenaProto = _app.GetProtoDB().GetPrototype<ArenaPrototype>(battleProto.Arena);
		
		SubtitleLabel.text = LM.T(arenaProto.RegionName);
		
		// All bonus types share the same unselected pair and differ in their selected pair and
		// notch sprite. Hero and Villain also hide the affinity circle, and None hides the
		// affinity icon.
		switch(node.PrototypeNode.Type)
		{
			case ThreatNodePrototype.BonusType.EnergyNode:

				_defaultMainSpriteName = "survival_mission_unselected_mid";
				_defaultEdgeSpriteName = "survival_mission_unselected_edge";

				_selectedMainSpriteName = "survival_mission_energy_mid";
				_selectedEdgeSpriteName = "survival_mission_energy_edge";
				
				affinitySprite.gameObject.SetActive(true);
				affinitySprite.spriteName = "heroscreen_class_striker_icon";
				affinityBGTriangle.spriteName = "survival_notch_energy";
				break;
			case ThreatNodePrototype.BonusType.MysticNode:

				_defaultMainSpriteName = "survival_mission_unselected_mid";
				_defaultEdgeSpriteName = "survival_mission_unselected_edge";

				_selectedMainSpriteName = "survival_mission_mystic_mid";
				_selectedEdgeSpriteName = "survival_mission_mystic_edge";
				
				affinitySprite.gameObject.SetActive(true);
				affinitySprite.spriteName = "heroscreen_class_controller_icon";
				affinityBGTriangle.spriteName = "survival_notch_mystic";
				break;
			case ThreatNodePrototype.BonusType.PhysicalNode:

				_defaultMainSpriteName = "survival_mission_unselected_mid";
				_defaultEdgeSpriteName = "survival_mission_unselected_edge";

				_selectedMainSpriteName = "survival_mission_physical_mid";
				_selectedEdgeSpriteName = "survival_mission_physical_edge";
				
				affinitySprite.gameObject.SetActive(true);
				affinitySprite.spriteName = "heroscreen_class_bruiser_icon";
				affinityBGTriangle.spriteName = "survival_notch_physical";
				break;
			case ThreatNodePrototype.BonusType.HeroNode:

				_defaultMainSpriteName = "survival_mission_unselected_mid";
				_defaultEdgeSpriteName = "survival_mission_unselected_edge";

				_selectedMainSpriteName = "survival_mission_hero_mid";
				_selectedEdgeSpriteName = "survival_mission_hero_edge";
				
				affinitySprite.gameObject.SetActive(true);
				affinitySprite.spriteName = "icon_hero";

				AffinityCircleSprite.gameObject.SetActive(false);

				affinityBGTriangle.spriteName = "survival_notch_hero";
				break;
			case ThreatNodePrototype.BonusType.VillainNode:

				_defaultMainSpriteName = "survival_mission_unselected_mid";
				_defaultEdgeSpriteName = "survival_mission_unselected_edge";

				_selectedMainSpriteName = "survival_mission_villian_mid";
				_selectedEdgeSpriteName = "survival_mission_villian_edge";
				
				affinitySprite.gameObject.SetActive(true);
				affinitySprite.spriteName = "icon_villain";

				AffinityCircleSprite.gameObject.SetActive(false);

				affinityBGTriangle.spriteName = "survival_notch_villian";
				break;
			case ThreatNodePrototype.BonusType.None:

				_defaultMainSpriteName = "survival_mission_unselected_mid";
				_defaultEdgeSpriteName = "survival_mission_unselected_edge";

				_selectedMainSpriteName = "survival_mission_default_mid";
				_selectedEdgeSpriteName = "survival_mission_default_edge";
				affinitySprite.gameObject.SetActive(false);
				break;
		}

		// The card starts in its unselected look, and SetSelected switches it to the selected
		// pair.
		mainSprite.spriteName = _defaultMainSpriteName;
		edgeSprite.spriteName = _defaultEdgeSpriteName;

		_node = node;
	}
		
	public void SetSelected(bool selected)
	{
		// Selecting always applies the selected sprites and slides the body 15 units right over
		// 0.1 seconds, even when the card was already selected.
		if(selected)
		{
			mainSprite.spriteName = _selectedMainSpriteName;
			edgeSprite.spriteName = _selectedEdgeSpriteName;

			TweenPosition.Begin(body.gameObject, .1f, new Vector3(15, 0));
		}
		else
		{
			// Deselecting restores the default look and slides back to zero only if the card was
			// selected before, so deselecting an idle card changes nothing.
			if(isSelected)
			{
				mainSprite.spriteName = _defaultMainSpriteName;
				edgeSprite.spriteName = _defaultEdgeSpriteName;

				TweenPosition.Begin(body.gameObject, .1f, Vector3.zero);

			}

		}
		
		isSelected = selected;
	}
	
	public void SetLocked()
	{
		lockSprite.gameObject.SetActive(true);
	}
	
	public void SetCleared()
	{
		for(int i = 0; i < spriteList.Length; i++)
		{
			spriteList[i].Desaturated = true;
		}

		TitleLabel.alpha = 0.3f;
		// Each channel is 42/255, about 0.16, which gives a dark grey subtitle.
		SubtitleLabel.color = new Color(42f/255, 42f/255, 42f/255);


		checkmarkSprite.gameObject.SetActive(true);

		_isCleared = true;
	}
	
	public bool IsCleared()
	{
		return _isCleared;
	}

	public string GetProtoID()
	{
		// Checks _node for null, unlike GetNodeID, which reads _node directly.
		if (_node != null)
		{
			return _node.NodeProtoId;
		}

		return string.Empty;
	}

	public int GetNodeIndex()
	{
		return _nodeIndex;
	}

	public string GetNodeID()
	{
		return _node.NodeProtoId;
	}

	public SurvivalModeManager.ThreatNode GetNode()
	{
		return _node;
	}


	
}
