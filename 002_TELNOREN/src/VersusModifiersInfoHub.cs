/*
 * Lists the modifiers that affect each team member in one battle. Setup stores the app and battle
 * id, and UpdateModifiers rebuilds the rows from scratch, one per modifier per non-null member.
 * The rows come from the profile's OutpostManager for that battle id.
 */
using UnityEngine;
using System.Collections.Generic;

public class VersusModifiersInfoHub : MonoBehaviour {

	[SerializeField]
	private GameObject rowTemplate;

	[SerializeField]
	private UIGrid rowGrid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UILabel emptyLabel;

	private RalveRen _app;
	string battleId;

	public void Setup(RalveRen app, string id)
	{
		_app = app;
		battleId = id;
	}

	/// <summary>
	/// Clones the row template under the grid and activates it, then passes the effect's tag, the
	/// character and the localized effect description to the row.
	/// </summary>
	public void SetupRow(CharacterInstance character, IStatusEffect effect)
	{
		GameObject row = Instantiate(rowTemplate);
		row.SetActive(true);
		row.transform.SetParent(rowGrid.transform);
		row.transform.localPosition = Vector3.zero;
		row.transform.localScale = Vector3.one;
		VersusModifierTemplate template = row.GetComponent<VersusModifierTemplate>();
		template.Setup();

		template.UpdateArrow(effect.GetTag());
		template.UpdateCharacter(character);
		template.UpdateLabel(_app.GetLocalizationManager().T(effect.GetDescription()));
	}

	public void UpdateModifiers(CharacterInstance[] currentSuperteam)
	{
		ClearRows();
		int count = 0;
		for (int i = 0; i < currentSuperteam.Length; i++)
		{
			if (currentSuperteam[i] != null)
			{
				List<IStatusEffect> mods = _app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(currentSuperteam[i], battleId);
				for (int j = 0; j < mods.Count; j++)
				{
					SetupRow(currentSuperteam[i], mods[j]);
					count++;
				}
			}
		}

		// The grid is repositioned once, after all rows exist.
		rowGrid.Reposition();

		// The empty label shows only when no member has any modifier, including when every slot is
		// null.
		if (count == 0){
			emptyLabel.gameObject.SetActive(true);
		}else{
			emptyLabel.gameObject.SetActive(false);
		}
	}

	public void ClearRows()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(rowGrid.transform);
	}
}
