/*
 * Shows a popup with the bond between each pair of hero slots in a superteam, one pair at a time.
 * OnEnter reads the superteam and bond indices from the open arguments. SetupBonds then builds two
 * parallel lists: the hero pairs with their active bond, and an icon name for each pair. ShowBond,
 * the arrow buttons and the tab buttons all read those lists by the same index. _params.bondIndex
 * holds the pair being shown, so SetupBonds must run before ShowBond and SetupTabButtons.
 */
using System.Collections.Generic;
using UnityEngine;

public class BondPopupHub : UIElement
{
	/// <summary>
	/// Holds the two indices parsed from the open arguments; each stays -1 when its key is absent
	/// or the arguments are null.
	/// </summary>
	private class BondPopupParams
	{
		public int superteamIndex = -1;

		public int bondIndex = -1;

		public BondPopupParams(Json.Value args)
		{
			if (args == null)
			{
				return;
			}
			if (!args["superteamIndex"].IsNull)
			{
				superteamIndex = args["superteamIndex"].AsInt;
			}
			if (!args["bondIndex"].IsNull)
			{
				bondIndex = args["bondIndex"].AsInt;
			}
		}
	}

	/// <summary>
	/// One slot pair in display order: the proto IDs of both heroes and their active bond. Either
	/// ID is null when that slot has no hero, and bond is null when there is no active bond.
	/// </summary>
	private class BondPair
	{
		public Bond bond;

		public string char1ProtoID = string.Empty;

		public string char2ProtoID = string.Empty;

		public BondPair(string proto1, string proto2, Bond b)
		{
			char1ProtoID = proto1;
			char2ProtoID = proto2;
			bond = b;
		}
	}

	public UIWidget heroNode1;

	public UISprite bondIcon;

	public UIWidget heroNode2;

	public UILabel bondTitle;

	public UILabel bondDescription;

	public UIButton leftButton;

	public UIButton rightButton;

	public GameObject emptySprite;

	public UIButton[] tabButtons;

	public UISprite[] tabSelectedIcons;

	public GameObject rankRequirementWarning;

	private BondPopupParams _params;

	private RalveRen _app;

	private GameObject _pickerLeaderItemPrefab;

	private List<BondPair> _bondPairList;

	private List<string> _bondIconList;

	public static readonly string UIKey = "BondPopup";

	/// <summary>
	/// Opens the popup through the URL handler, passing superteamIndex and bondIndex as query
	/// parameters named the same as the keys BondPopupParams reads.
	/// </summary>
	public static void Show(RalveRen app, int superteamIndex, int bondIndex)
	{
		app.GetURLHandler().HandleURL("ui://show?uikey=" + UIKey + "&uirollback=safe&uiflags=Overlay&uitransition=" + UITransitionManager.Transition.None + "&uilayer=" + UILayerEnums.DefaultPopupLayer + "&superteamIndex=" + superteamIndex + "&bondIndex=" + bondIndex);
	}

	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		Json.Value args = param as Json.Value;
		_params = new BondPopupParams(args);
		_pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_125) as GameObject;
		SetupBonds();
		ShowBond(_params.bondIndex);
		SetupTabButtons();
	}

	/// <summary>
	/// Fills _bondPairList and _bondIconList in step, one entry per unordered pair of slots (i, j)
	/// with i &lt; j. With superteamMaxHeroics of 4 this gives 6 entries in the order (0,1), (0,2),
	/// (0,3), (1,2), (1,3), (2,3). Entry k of both lists therefore describes the same pair, and the
	/// tab buttons and arrows rely on that order.
	/// </summary>
	private void SetupBonds()
	{
		Profile profile = _app.GetProfile();
		List<CharacterInstance> cis = profile.CharacterManager.OwnedCharacters;
		SuperteamInstance superteamInstance = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);
		GlobalConfigManager globalConfig = _app.GetGlobalConfig();
		_bondPairList = new List<BondPair>();
		_bondIconList = new List<string>();
		BondManager bondManager = _app.GetBondManager();
		List<Bond> bondsForSuperteam = bondManager.GetBondsForSuperteam(superteamInstance.GetCharacters(cis));
		for (int i = 0; i < globalConfig.superteamMaxHeroics; i++)
		{
			for (int j = i + 1; j < globalConfig.superteamMaxHeroics; j++)
			{
				string char1ProtoId = null;
				string char2ProtoId = null;
				// Slots past the superteam's hero count leave the proto ID null, so the pair is
				// kept with an empty side instead of being skipped.
				if (superteamInstance.Heroes.Count > i)
				{
					char1ProtoId = CharacterManager.GetCharacterById(superteamInstance.Heroes[i], cis).ProtoID;
				}
				if (superteamInstance.Heroes.Count > j)
				{
					char2ProtoId = CharacterManager.GetCharacterById(superteamInstance.Heroes[j], cis).ProtoID;
				}
				CharacterInstance characterByProtoId = CharacterManager.GetCharacterByProtoId(char1ProtoId, cis);
				CharacterInstance characterByProtoId2 = CharacterManager.GetCharacterByProtoId(char2ProtoId, cis);
				Bond bond;
				// A bond is only looked up when both heroes resolve to owned characters; otherwise
				// the pair has no bond.
				if (characterByProtoId == null || characterByProtoId2 == null)
				{
					bond = null;
				}
				else
				{
					bond = bondManager.GetActiveBond(characterByProtoId, characterByProtoId2, bondsForSuperteam);
				}
				// Falls back to the block icon when there is no bond or its move has no icon, so
				// the icon list always stays the same length as the pair list.
				if (bond != null && bond.BondInfo.Move.Icon != null)
				{
					_bondIconList.Add(bond.BondInfo.Move.Icon);
				}
				else
				{
					_bondIconList.Add("battlehud_block");
				}
				_bondPairList.Add(new BondPair(char1ProtoId, char2ProtoId, bond));
			}
		}
	}

	/// <summary>
	/// Fills the hero nodes, title, description and icon for the pair at bondIndex. It then sets
	/// arrow visibility: index 0 hides the left arrow, the last index hides the right arrow, and
	/// any index in between shows both. Finally it highlights only the tab whose position matches
	/// bondIndex.
	/// </summary>
	private void ShowBond(int bondIndex)
	{
		BondPair bondPair = null;
		if (_bondPairList != null && _bondPairList[bondIndex] != null)
		{
			bondPair = _bondPairList[bondIndex];
		}
		if (bondPair != null)
		{
			// A pair without a bond shows both heroes desaturated with the localized no-bond text,
			// and the rank warning is hidden.
			if (bondPair.bond != null)
			{
				PopulateInfo(bondPair, heroNode1, heroNode2);
			}
			else
			{
				PopulateHeroNode(bondPair.char1ProtoID, heroNode1, true);
				PopulateHeroNode(bondPair.char2ProtoID, heroNode2, true);
				rankRequirementWarning.SetActive(false);
				LocalizationManager localizationManager = _app.GetLocalizationManager();
				bondTitle.text = localizationManager.T("tf_superteam_no_bond_bonus_title");
				bondDescription.text = localizationManager.T("tf_superteam_no_bond_bonus_desc");
			}
			bondIcon.spriteName = _bondIconList[bondIndex];
		}
		if (bondIndex != 0 && bondIndex < _bondPairList.Count - 1)
		{
			leftButton.gameObject.SetActive(true);
			rightButton.gameObject.SetActive(true);
		}
		else if (bondIndex == 0)
		{
			leftButton.gameObject.SetActive(false);
			rightButton.gameObject.SetActive(true);
		}
		else
		{
			leftButton.gameObject.SetActive(true);
			rightButton.gameObject.SetActive(false);
		}
		for (int i = 0; i < tabSelectedIcons.Length; i++)
		{
			if (i == bondIndex)
			{
				tabSelectedIcons[i].gameObject.SetActive(true);
			}
			else
			{
				tabSelectedIcons[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Looks up both heroes inside the bond's own character list by proto ID. A hero with rank
	/// below 2 is drawn desaturated, and the rank warning appears if either hero is below 2. For
	/// example, ranks 3 and 1 desaturate only the second hero and show the warning.
	/// </summary>
	private void PopulateInfo(BondPair bondPair, UIWidget node1, UIWidget node2)
	{
		CharacterInstance character1 = bondPair.bond.Characters.Find((CharacterInstance x) => x.ProtoID == bondPair.char1ProtoID);
		CharacterInstance character2 = bondPair.bond.Characters.Find((CharacterInstance x) => x.ProtoID == bondPair.char2ProtoID);
		bool character1Ranked = character1.Rank >= 2;
		bool character2Ranked = character2.Rank >= 2;
		PopulateHeroNode(bondPair.char1ProtoID, node1, !character1Ranked);
		PopulateHeroNode(bondPair.char2ProtoID, node2, !character2Ranked);
		rankRequirementWarning.SetActive(!character1Ranked || !character2Ranked);
		LocalizationManager localizationManager = _app.GetLocalizationManager();
		bondTitle.text = localizationManager.T(bondPair.bond.BondInfo.Move.Name);
		bondDescription.text = localizationManager.T(bondPair.bond.BondInfo.Move.Description);
	}

	/// <summary>
	/// Replaces the node's content with a picker item for the owned character, or with a copy of
	/// emptySprite when the proto ID is null. If the ID is set but no owned character matches, the
	/// node keeps its earlier content.
	/// </summary>
	private void PopulateHeroNode(string characterProtoID, UIWidget node, bool inactive)
	{
		if (characterProtoID != null)
		{
			Profile profile = _app.GetProfile();
			List<CharacterInstance> ownedCharacters = profile.CharacterManager.OwnedCharacters;
			CharacterInstance characterByProtoId = CharacterManager.GetCharacterByProtoId(characterProtoID, ownedCharacters);
			if (characterByProtoId != null)
			{
				// Clearing first stops repeated ShowBond calls from stacking one hero view on top
				// of another inside the same node.
				FrameworkHelpers.ClearChildrenUnderRootObject(node.transform, null);
				HeroPickerItemController heroPickerItemController = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, node, false);
				heroPickerItemController.Setup(node.gameObject, characterByProtoId, false, false, true);
				heroPickerItemController.transform.parent = node.transform;
				heroPickerItemController.transform.position = heroPickerItemController.transform.parent.position;
				heroPickerItemController.SetDesaturated(inactive);
				heroPickerItemController.RemoveShardBar();
			}
		}
		else
		{
			FrameworkHelpers.ClearChildrenUnderRootObject(node.transform, null);
			GameObject gameObject = Object.Instantiate(emptySprite);
			gameObject.transform.SetParent(node.transform);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			gameObject.gameObject.SetActive(true);
		}
	}

	protected override void OnExit(int direction)
	{
	}

	public override void OnBack()
	{
		RalveRen.Instance.GetUIManager().GoBackBy(1);
	}

	/// <summary>
	/// The pre-decrement stores the new index in _params before showing it, so later arrow and tab
	/// clicks start from the shown pair.
	/// </summary>
	public void OnLeftClicked()
	{
		ShowBond(--_params.bondIndex);
	}

	public void OnRightClicked()
	{
		ShowBond(++_params.bondIndex);
	}

	/// <summary>
	/// Wires each tab to the pair at the same index and gives it that pair's icon. This needs
	/// _bondIconList to have at least as many entries as there are tabs.
	/// </summary>
	private void SetupTabButtons()
	{
		for (int i = 0; i < tabButtons.Length; i++)
		{
			if (tabButtons[i] != null)
			{
				tabButtons[i].onClick.Clear();
				// Copies the loop variable so each delegate captures its own index rather than the
				// shared loop counter.
				int index = i;
				tabButtons[i].onClick.Add(new EventDelegate(delegate
				{
					OnTabClicked(index);
				}));
				tabButtons[i].gameObject.GetComponent<UISprite>().spriteName = _bondIconList[i];
			}
			else
			{
				LoggingManager.LogError("BondPopupHub: (SetupTabButtons) Empty button");
			}
		}
	}
    
    /// <summary>
    /// Ignores a click on the tab already shown; otherwise it stores the new index and redraws.
    /// </summary>
    private void OnTabClicked(int index)
	{
		if (_params.bondIndex != index)
		{
			ShowBond(_params.bondIndex = index);
		}
	}
}
