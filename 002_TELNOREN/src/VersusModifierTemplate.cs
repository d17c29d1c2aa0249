/*
 * One modifier row, with a buff or debuff arrow in icon1, the affected hero's icon in icon2, and a
 * label for the description. Setup loads the hero prefab, and UpdateCharacter does nothing without
 * it.
 */
using UnityEngine;

public class VersusModifierTemplate : MonoBehaviour {
	
	GameObject _pickerLeaderItemPrefab;

	public UISprite icon1, icon2;
	public UILabel label;

	public void Setup()
	{
		_pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_70) as GameObject;
	}
	
	public void UpdateCharacter(CharacterInstance character)
	{
		if (_pickerLeaderItemPrefab != null)
		{
			ClearIcons();
			
			HeroPickerItemController initHero = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, icon2, false);
			initHero.Setup(this.gameObject, character);
			
			initHero.transform.parent = icon2.transform;
			initHero.transform.position = initHero.transform.parent.position;
		}
	}

	public void UpdateArrow(CombatAbility.StatusEffectTagType type)
	{
		// Any tag other than Buff or Debuff clears the arrow sprite.
		if (type == CombatAbility.StatusEffectTagType.Buff){
			icon1.spriteName = "icon_positive_versus";
		}else if (type == CombatAbility.StatusEffectTagType.Debuff){
			icon1.spriteName = "icon_negative_versus";
		}else{
			icon1.spriteName = string.Empty;
		}
	}

	public void UpdateLabel(string text)
	{
		label.text = text;

		// The label is disabled when the text is empty, so a row with no description shows no
		// label.
		if (label.text != string.Empty){
			label.enabled = true;
		}else{
			label.enabled = false;
		}
	}
	
	/// <summary>
	/// Both slots are cleared, though only icon2 ever receives a hero.
	/// </summary>
	public void ClearIcons()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(icon1.transform);
		FrameworkHelpers.ClearChildrenUnderRootObject(icon2.transform);
	}
}
