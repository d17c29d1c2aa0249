using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid of hero portraits on the hero library and yearbook screens: the owned heroes first,
/// then the heroes not owned yet, each a HeroPickerItemController that reports taps.
/// </summary>
public class GenericHeroSelectorController : MonoBehaviour
{
	#region Fields

	public UIGrid grid;
	public GameObject pickerPrefab;

	private readonly List<HeroPickerItemController> _items = new List<HeroPickerItemController>();

	#endregion

	/// <summary>Strongest first; equal power keeps the proto id order so the list is stable.</summary>
	public static int SortCharacterByPower(CharacterInstance a, CharacterInstance b)
	{
		int result = b.GetPower().CompareTo(a.GetPower());
		return result != 0 ? result : string.CompareOrdinal(a.ProtoID, b.ProtoID);
	}

	/// <summary>
	/// Builds the portraits: optionalFirstItem (if given) leads the grid, then one portrait per
	/// owned character and one per prototype not owned. Returns the portraits in grid order.
	/// </summary>
	public List<HeroPickerItemController> Setup(IProfile profile, HeroPickerItemController.OnClick onClickAction, List<CharacterPrototype> unownedCharacters, List<CharacterInstance> ownedCharacters, GameObject optionalFirstItem = null)
	{
		Teardown();
		Transform parent = grid != null ? grid.transform : transform;

		if (optionalFirstItem != null)
		{
			optionalFirstItem.transform.SetParent(parent);
			optionalFirstItem.name = "000_" + optionalFirstItem.name;
		}

		int index = 0;
		for (int i = 0; ownedCharacters != null && i < ownedCharacters.Count; i++)
		{
			HeroPickerItemController item = AddItem(parent, index++, onClickAction);
			item.Setup(gameObject, ownedCharacters[i], false, false, profile == RalveRen.Instance.GetProfile());
		}
		for (int i = 0; unownedCharacters != null && i < unownedCharacters.Count; i++)
		{
			HeroPickerItemController item = AddItem(parent, index++, onClickAction);
			item.Setup(gameObject, unownedCharacters[i], false, false, true);
		}

		if (grid != null)
		{
			grid.Reposition();
		}
		return new List<HeroPickerItemController>(_items);
	}

	private HeroPickerItemController AddItem(Transform parent, int index, HeroPickerItemController.OnClick onClickAction)
	{
		HeroPickerItemController item = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(pickerPrefab, parent, false);
		// Grids order children by name, so the index keeps the list order.
		item.gameObject.name = (index + 1).ToString("000") + "_" + item.gameObject.name;
		item.onClickAction = onClickAction;
		_items.Add(item);
		return item;
	}

	public void Teardown()
	{
		for (int i = 0; i < _items.Count; i++)
		{
			if (_items[i] != null)
			{
				_items[i].Teardown();
				Destroy(_items[i].gameObject);
			}
		}
		_items.Clear();
	}
}
