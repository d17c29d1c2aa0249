/*
 * Shows a popup with the team synergy of one of the player's own super-teams. Show opens the popup
 * by URL with the team index as a parameter. OnEnter reads that index from a Json.Value into
 * TeamSynergyPopupParams and builds the display. The team's heroes are gathered, the first bond
 * flagged as a team bond is used, and the heroes are drawn in full colour with that bond's move
 * name and description. When no team bond exists, they are drawn desaturated with fallback text.
 */
using Json;
using UnityEngine;

public class TeamSynergyPopupHub : UIElement
{
	public static readonly string UIKey = "TeamSynergyPopup";
	private TeamSynergyPopupParams _params;
	private RalveRen _app;

	#region Hero Nodes
	GameObject _pickerLeaderItemPrefab;

	public UIGrid heroGrid;
	public UIWidget heroNode;

	public UILabel teamSynergyTitle;
	public UILabel teamSynergyDescription;

	#endregion

	public static void Show(RalveRen app, int superteamIndex)
	{
		// Opens as an overlay on the default popup layer, with no transition and a safe rollback.
		// The team index is passed as a query parameter.
		app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uiflags=Overlay&uitransition={1}&uilayer={2}&superteamIndex={3}", UIKey, UITransitionManager.Transition.None, UILayerEnums.DefaultPopupLayer, superteamIndex));
	}

	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		Value value = param as Json.Value;
		_params = new TeamSynergyPopupParams(value);
		_pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_125) as GameObject;

		UpdateSuperteamDisplay();
	}

	private void UpdateSuperteamDisplay()
	{
		// Uses the player's own profile, not any profile being inspected.
		Profile profile = _app.GetProfile();
		System.Collections.Generic.List<CharacterInstance> userCharacters = profile.CharacterManager.OwnedCharacters;

		SuperteamInstance superteam = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);
		GlobalConfigManager globalConfig = _app.GetGlobalConfig();

		LocalizationManager loc = _app.GetLocalizationManager();

		//Find the characters in the super-team.
		System.Collections.Generic.List<CharacterInstance> specificHeroes = new System.Collections.Generic.List<CharacterInstance>();
		// Scans up to the configured maximum number of slots. Slots beyond the team's hero list,
		// or IDs that match no owned character, are skipped.
		for (int i = 0; i < globalConfig.superteamMaxHeroics; i++)
		{
			CharacterInstance slotInstance = null;

			if (superteam.Heroes.Count > i)
			{
				string superheroId = superteam.Heroes[i];
				slotInstance = CharacterManager.GetCharacterById(superheroId, userCharacters);

				if (slotInstance != null)
				{
					specificHeroes.Add(slotInstance);
				}
			}
		}

		BondManager bondManager = _app.GetBondManager();

		System.Collections.Generic.List<Bond> bonds = bondManager.GetBondsForSuperteam(specificHeroes);
		Bond teamBond = null;
		// Only the first bond flagged as a team bond is shown.
		for (int i = 0; i < bonds.Count; i++)
        {
			if (bonds[i].IsTeamBond)
            {
				teamBond = bonds[i];
				break;
            }
        }

		if (teamBond != null)
        {
			FrameworkHelpers.ClearChildrenUnderRootObject(heroGrid.transform);
			for (int i = 0; i < specificHeroes.Count; i++)
			{
				addCharacter(specificHeroes[i]);
			}
			teamSynergyTitle.text = loc.T(teamBond.BondInfo.Move.Name);
			teamSynergyDescription.text = loc.T(teamBond.BondInfo.Move.Description);
			heroGrid.Reposition();
		}
		else
        {
			FrameworkHelpers.ClearChildrenUnderRootObject(heroGrid.transform);
			for (int i = 0; i < specificHeroes.Count; i++)
            {
				addCharacter(specificHeroes[i], true);
            }
			heroGrid.Reposition();
			teamSynergyTitle.text = loc.T("tf_superteam_no_team_synergy_bonus_title");
			teamSynergyDescription.text = loc.T("tf_superteam_no_team_synergy_bonus_desc");
			
		}
	}

	/// <summary>
	/// Clones the heroNode template, activates it and parents it to the grid with reset local
	/// position and scale. The hero picker is then placed inside it, at the node's position.
	/// </summary>
	private void addCharacter(CharacterInstance character, bool desaturated = false)
    {
		GameObject tempNode = GameObject.Instantiate(heroNode.gameObject);
		tempNode.SetActive(true);
		UIWidget node = tempNode.GetComponent<UIWidget>();
		tempNode.transform.SetParent(heroGrid.transform);
		tempNode.transform.localPosition = Vector3.zero;
		tempNode.transform.localScale = Vector3.one;
		HeroPickerItemController pickerItemController = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, node);
		pickerItemController.Setup(tempNode, character, false, false, true);
		pickerItemController.transform.parent = tempNode.transform;
		pickerItemController.transform.position = pickerItemController.transform.parent.position;
		pickerItemController.SetDesaturated(desaturated);
        pickerItemController.RemoveShardBar();
	}

	protected override void OnExit(int direction)
	{

	}

	public override void OnBack()
	{
		RalveRen.Instance.GetUIManager().GoBackBy(1);
	}

	private class TeamSynergyPopupParams
	{
		/// <summary>
		/// If there are no arguments, or the superteamIndex entry is null, superteamIndex stays -1.
		/// </summary>
		public TeamSynergyPopupParams(Json.Value args)
		{
			if (args == null)
			{
				return;
			}
		
			if (!args["superteamIndex"].IsNull)
			{
				superteamIndex = args["superteamIndex"].AsInt;
			}
        }

		public int superteamIndex = -1;
    }
}
