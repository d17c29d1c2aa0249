/*
 * Fills the header of the find screen with the hero a shard belongs to. Setup maps the shard to a
 * character proto id and then to the player's character instance, and fills the name labels and
 * locked toggle. It then instantiates a hero picker: the large prefab in bigHeroContainer when the
 * character is unlocked, otherwise the small prefab in smallHeroContainer. Afterward the picker's
 * badge is hidden and its buttons are disabled.
 */
using UnityEngine;

public class FindShardHub : MonoBehaviour
{
	public UIWidgetContainer smallHeroContainer;
	public UIWidgetContainer bigHeroContainer;
	public UILabel characterName;
	public UILabel characterSubName;
	public UIScrollView abilityScrollView;
	public UIGrid abilityGrid;
	public UIToggle characterLockedToggle;
	public UIWidget promo;

	/// <summary>
	/// Returns true and shows itself only when the find type is "Shard"; otherwise it hides and
	/// returns false.
	/// </summary>
	public bool Setup(RalveRen app, FindFrameHubParam param)
	{
		if (param.findType == "Shard")
		{
			LocalizationManager locMgr = app.GetLocalizationManager();
			ShardPrototype shardProto = app.GetProtoDB().GetPrototype<ShardPrototype>(param.findId);
			// The shard id is resolved to a character proto id through the attribute index, not
			// through the shard prototype itself.
			string charProtoId = app.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(shardProto.ProtoID);
			CharacterInstance character = app.GetProfile().CharacterManager.GetCharacterByProtoId(charProtoId);
			CharacterPrototype characterProto = character.GetPrototype();
			characterName.text = locMgr.T(characterProto.name);
			characterSubName.text = locMgr.T(characterProto.subname);
			bool unlocked = character.IsUnlocked();
			// The toggle value is the unlocked flag, so it is on for an unlocked character.
			characterLockedToggle.value = unlocked;

			HeroPickerItemController controller;
			if (unlocked)
			{
				controller = SetupOwnedCharacter(app, character);
			}
			else
			{
				controller = SetupUnownedCharacter(app, characterProto);
			}

			// Each part is switched off only when the prefab has it, leaving the portrait as a
			// display with no badge or active buttons.
			if (controller.badge != null)
			{
				controller.badge.gameObject.SetActive(false);
			}
			if (controller.findShardsButton != null)
			{
				controller.findShardsButton.isEnabled = false;
			}
			if (controller.tapToUnlockButton != null)
			{
				controller.tapToUnlockButton.isEnabled = false;
			}
			gameObject.SetActive(true);
			return true;
		}
		gameObject.SetActive(false);
		return false;
	}

	private HeroPickerItemController SetupOwnedCharacter(RalveRen app, CharacterInstance character)
	{
		GameObject elementPrefab = Resources.Load<GameObject>(Files.heroPrefab_200);
		HeroPickerItemController controller = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(elementPrefab, bigHeroContainer, false);
		controller.Setup((GameObject)null, character, false, false, true);
		return controller;
	}

	private HeroPickerItemController SetupUnownedCharacter(RalveRen app, CharacterPrototype characterProto)
	{
		GameObject elementPrefab = Resources.Load<GameObject>(Files.heroPrefab_125);
		HeroPickerItemController controller = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(elementPrefab, smallHeroContainer, false);
		controller.Setup((GameObject)null, characterProto, false, false, false);
		return controller;
	}

	public void Teardown()
	{
	
	}
}
