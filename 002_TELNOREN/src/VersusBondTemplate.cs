/*
 * Shows one pair of characters with the bond between them: a hero icon under icon1 and another
 * under icon2, plus a bond icon, title and description. Setup must run first, because it loads the
 * small hero prefab and keeps the app for localization, and both update methods do nothing while
 * that prefab is missing. Each update calls ClearBond before building, so earlier hero icons are
 * destroyed and the default texts are set before the new ones go in.
 */
using UnityEngine;

public class VersusBondTemplate : MonoBehaviour {

	GameObject _pickerLeaderItemPrefab;
	RalveRen _app;
	
	public UISprite icon1, icon2, bondIcon;
	public UILabel bondTitle, bondDescription;

	public void Setup(RalveRen app)
	{
		_pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_70) as GameObject;
		_app = app;
	}

	/// <summary>
	/// Both heroes are always desaturated, and fixed no-bond texts are shown for a pair that has no
	/// active bond.
	/// </summary>
	public void UpdateInactiveBond(CharacterInstance char1, CharacterInstance char2)
	{
		if (_pickerLeaderItemPrefab != null)
		{
			ClearBond();

			HeroPickerItemController initHero = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, icon1, false);
			initHero.Setup(this.gameObject, char1);
			
			initHero.transform.parent = icon1.transform;
			// Placing the hero at its parent's world position centres it on the icon slot after
			// reparenting.
			initHero.transform.position = initHero.transform.parent.position;
			
			initHero.SetDesaturated(true);

			HeroPickerItemController initHero2 = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, icon2, false);
			initHero2.Setup(this.gameObject, char2);
			initHero2.transform.parent = icon2.transform;
			initHero2.transform.position = initHero2.transform.parent.position;
			
			initHero2.SetDesaturated(true);

			bondIcon.spriteName = "battlehud_block";
			bondTitle.text = "No Bonds";
			bondDescription.text = "Try something else";
		}
	}

	public void UpdateBond(Bond bond)
	{
		if (_pickerLeaderItemPrefab != null)
		{
			// The bond must have at least two characters; only the first two are shown.
			CharacterInstance instance1 = bond.Characters[0];
			CharacterInstance instance2 = bond.Characters[1];
			
			// A hero qualifies at rank 2 or higher. If either hero is below that, its icon is
			// desaturated and the move's name is replaced by the no-bond texts, while the move's
			// icon is still shown.
			bool instance1CheckRank = instance1.Rank >= 2;
			bool instance2CheckRank = instance2.Rank >= 2;
			
			ClearBond();

			HeroPickerItemController initHero = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, icon1, false);
			initHero.Setup(this.gameObject, instance1);
		
			initHero.transform.parent = icon1.transform;
			initHero.transform.position = initHero.transform.parent.position;
		
			initHero.SetDesaturated(!instance1CheckRank);
			
			HeroPickerItemController initHero2 = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, icon2, false);
			initHero2.Setup(this.gameObject, instance2);
			
			initHero2.transform.parent = icon2.transform;
			initHero2.transform.position = initHero2.transform.parent.position;
			
			initHero2.SetDesaturated(!instance2CheckRank);

			var loc = _app.GetLocalizationManager();
			bondIcon.spriteName = bond.BondInfo.Move.Icon;

			if (!instance1CheckRank || !instance2CheckRank){
				bondTitle.text = "No Bond";
				bondDescription.text = "Heroes must be rank 3+";
			}else{
				bondTitle.text = loc.T(bond.BondInfo.Move.Name);
				bondDescription.text = loc.T(bond.BondInfo.Move.Description);
			}

		}
	}

	/// <summary>
	/// Removes both hero icons and resets the icon and texts to the no-character state.
	/// </summary>
	public void ClearBond()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(icon1.transform);
		FrameworkHelpers.ClearChildrenUnderRootObject(icon2.transform);

		bondIcon.spriteName = "battlehud_block";
		bondTitle.text = "No Chars";
		bondDescription.text = "Add Chars for Bonds";
	}
}
