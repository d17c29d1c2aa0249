/*
 * Fills the detail panel for one survival threat node. Setup writes the threat description and
 * picks the frame, the title art and the bonus text from the node's bonus type. If the node has
 * battle JSON, Setup also sets the title from the arena's region and builds an enemy grid from the
 * defender characters. GetCharacterStatus looks up each defender's status so that defeated or
 * unlisted defenders show greyed. ShowVersusScreen passes on the node and index stored by Setup,
 * so Setup must run first.
 */
using UnityEngine;
using Json;
using System.Collections.Generic;


public class SurvivalModeMapEventInfoUIController : MonoBehaviour
{
	#region Public Members
	public UILabel					TitleLabel;
	public UILabel 					DescriptionLabel;
	public UILabel 					BonusTitle;
	public UILabel 					BonusDescription;
	public UIGrid					enemyGrid;

	public UISprite					frameSprite;
	public UISprite					titleSprite;



	#endregion

	#region Private Members
	RalveRen 									_app;

	List<Reward> rewardList;

	SurvivalModeManager.ThreatNode			_node;

	int										_nodeIndex;

	#endregion
		
	void Awake()
	{

	}
	
	public void Setup(RalveRen app, SurvivalModeManager.ThreatNode node, int nodeIndex)
	{
		_app = app;
		LocalizationManager LM = _app.GetLocalizationManager();


		// Stored before any early return, so ShowVersusScreen has the node even when it has no
		// battle JSON.
		_node = node;
		_nodeIndex = nodeIndex;


		DescriptionLabel.text = LM.T(node.PrototypeThreat.Description);

		switch(node.PrototypeNode.Type)
		{
			case ThreatNodePrototype.BonusType.EnergyNode:
				frameSprite.spriteName = "frame_border_event_green_001";
				titleSprite.spriteName = "frame_title_event_green_002";
				BonusTitle.gameObject.SetActive(true);
				BonusDescription.text = LM.T("tf_survival_mode_map_energy_bonus_desc");
				break;
			case ThreatNodePrototype.BonusType.MysticNode:
				frameSprite.spriteName = "frame_border_event_blue_001";
				titleSprite.spriteName = "frame_title_event_blue_002";
				BonusTitle.gameObject.SetActive(true);
				BonusDescription.text = LM.T("tf_survival_mode_map_mystical_bonus_desc");
				break;
			case ThreatNodePrototype.BonusType.PhysicalNode:
				frameSprite.spriteName = "frame_border_event_red_001";
				titleSprite.spriteName = "frame_title_event_red_002";
				BonusTitle.gameObject.SetActive(true);
				BonusDescription.text = LM.T("tf_survival_mode_map_physical_bonus_desc");
				break;
			case ThreatNodePrototype.BonusType.HeroNode:
				
				frameSprite.spriteName = "frame_border_event_hero";
				titleSprite.spriteName = "frame_title_event_hero";
				BonusTitle.gameObject.SetActive(true);
				BonusDescription.text = LM.T("tf_survival_mode_map_hero_bonus_desc");
				break;
			case ThreatNodePrototype.BonusType.VillainNode:
				
				frameSprite.spriteName = "frame_border_event_villain";
				titleSprite.spriteName = "frame_title_event_villain";
				BonusTitle.gameObject.SetActive(true);
				BonusDescription.text = LM.T("tf_survival_mode_map_villain_bonus_desc");
				break;
			case ThreatNodePrototype.BonusType.None:
				frameSprite.spriteName = "frame_border_event_normal_001";
				titleSprite.spriteName = "frame_title_event_normal_002";
				// Nodes with no bonus hide the bonus heading and leave the BonusDescription text
				// unchanged.
				BonusTitle.gameObject.SetActive(false);
				break;
		}
		

		
		Json.Value battleNode = node.BattleJson;
		
		// Without battle JSON the title and the enemy grid are left as they are.
		if(battleNode.IsNull)
			return;




		ScriptedBattlePrototype battleProto = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleNode["ScriptedBattle"].AsString);
		
		ArenaPrototype arenaProto = _app.GetProtoDB().GetPrototype<ArenaPrototype>(battleProto.Arena);
		
		TitleLabel.text = LM.T(arenaProto.RegionName);


		ProtoDBManager protoDB = _app.GetProtoDB();

			
		List<CharacterInstance> characters = new List<CharacterInstance>();

		Json.Value defenderChars = battleNode["DefenderCharacterData"];
		
		// Each defender entry becomes a CharacterInstance loaded with the app's asset, prototype
		// and progression data. Grid entries follow this array order.
		defenderChars.ForeachArray((i, v) =>
		{
			CharacterInstance curCharacter = new CharacterInstance();
			curCharacter.Setup(_app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig());
			curCharacter.Load(_app.GetCharacterAttributeIndex(), v, _app.GetProgressionDataManager());
			
			characters.Add(curCharacter);		
		});

		Json.Value enemyChars = battleNode["DefenderCharacterStatus"];

		// Old entries are cleared first so repeated Setup calls don't stack enemies.
		FrameworkHelpers.ClearChildrenUnderRootObject(enemyGrid.transform);
		for (int i = 0; i < characters.Count; ++i)
		{
			GameObject charUI = Helpers.AddCharacterUItoComponent(characters, protoDB, enemyGrid, characters[i].ProtoID, characters[i].Rank, false, false, Helpers.ElementFragmentSize._70, true);
			HeroPickerItemController heroPickerController = charUI.GetComponent<HeroPickerItemController>();
			

			CharacterStatusData status = GetCharacterStatus(characters[i].ID, enemyChars);

			//If no json was passed, display all heroes
			if (!enemyChars.IsNull)
			{
				// Once status JSON exists, a defender with no entry in it counts as defeated. For
				// example, if A is listed dead and B is missing, both are desaturated; only a
				// listed living defender keeps full colour.
				if (status == null || (status != null && status.IsDead))
				{
					heroPickerController.SetDesaturated(true);
				}
			}

				
		}
			
		// Lays out the children just added to the grid.
		enemyGrid.Reposition();
	}


	/// <summary>
	/// Looks up the defender by ID in the status object and returns a newly loaded copy, or null
	/// when the JSON is null or has no non-null entry for that ID.
	/// </summary>
	public CharacterStatusData GetCharacterStatus(string charID, Json.Value statusJSON)
	{	
		if (!statusJSON.IsNull && statusJSON[charID] != null && !statusJSON[charID].IsNull)
		{
			CharacterStatusData status = new CharacterStatusData ();
			status.Load(statusJSON[charID]);
			return status;
		}
		
		return null;
	}

	public void ShowVersusScreen()
	{
		SurvivalModeVersusUIHub.Show(_node, _nodeIndex);
	}
		
}
