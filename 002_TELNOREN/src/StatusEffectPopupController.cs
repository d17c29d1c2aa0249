/*
 * Shows a popup that lists a character's status effects. Show packs the name and the list into
 * StatusEffectPopupData and asks the UI manager to replace layer 151 with this element. OnEnter
 * then rebuilds the grid, with one StatusEffectIconInfoController per effect. A static _active
 * flag is set at the end of OnEnter and cleared in OnExit. Show ignores calls while the flag is
 * set, and Close acts only while it is set.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class StatusEffectPopupData
{
	public StatusEffectPopupData(string charName, List<StatusEffectTimelineData> statusEffectList)
	{
		this.CharacterName = charName;
		this.StatusEffectList = statusEffectList;
	}
	
	public string CharacterName { get; private set; }
	
	public List<StatusEffectTimelineData> StatusEffectList { get; private set; }
}

public class StatusEffectPopupController : UIElement
{
	private static readonly string BuffPrefab = "Prefabs/UI/StatusEffectIconCounter";
	private static readonly string UIKey = "statuseffectpopup";
	public UILabel title;
	public UIWidget descriptionAnchor;
    public UIScrollView StatusEffectScrollView;
	public UIGrid statusEffectGrid;
	/// <summary>
	/// Static, so it is shared by every instance and by the static Show and Close.
	/// </summary>
	private static bool _active;
	private List<StatusEffectIconInfoController> buffList;

	public static void Show(string characterProtoId, string characterName, List<StatusEffectTimelineData> statusEffectList)
	{
		if (!_active) {
			StatusEffectPopupData data = new StatusEffectPopupData(characterName, statusEffectList);
			RalveRen.Instance.GetUIManager().ReplaceLayer(151, UIKey, data);
			
			// Records the proto id and the number of effects, only when a popup was actually
			// requested.
			RalveRen.Instance.GetTrackingManager().TrackStatusEffectInfoClicked(characterProtoId, statusEffectList.Count);
		}
	}

	protected override void OnEnter(int direction, object param)
	{
		// param must be a StatusEffectPopupData; anything else makes data null and the next line
		// throws.
		StatusEffectPopupData data = param as StatusEffectPopupData;
		this.title.text = data.CharacterName;
		
		// Clear out any currently created badges because we are going to create several new ones below
		FrameworkHelpers.ClearChildrenUnderRootObject(this.statusEffectGrid.transform);
		this.statusEffectGrid.Reposition();
		
		//now go through and spawn the status effects
		buffList = new List<StatusEffectIconInfoController>();
		GameObject prefab = Resources.Load(BuffPrefab) as GameObject;
		
		for (int i = 0; i < data.StatusEffectList.Count; i++) {
			StatusEffectTimelineData statusEffect = data.StatusEffectList[i];
			StatusEffectIconInfoController card = FrameworkUIHelpers.InstantiateUIPrefab<StatusEffectIconInfoController>(prefab, this.statusEffectGrid, false);
			
			card.Setup(statusEffect);
			buffList.Add(card);
		}
		
		this.statusEffectGrid.Reposition();
		
		_active = true;
	}

	private bool IsBuff(StatusEffectTimelineData statusEffect) {
		bool isBuff = true;

		return isBuff;
	}
	
	/// <summary>
	/// Tears down each card and empties the list; the card objects stay under the grid until the
	/// next OnEnter clears them.
	/// </summary>
	protected override void OnExit(int direction)
	{
		for (int i = 0; i < buffList.Count; i++) {
			StatusEffectIconInfoController statusEffect = buffList[i];
			statusEffect.Teardown();
		}

		buffList.Clear();
		_active = false;
	}
	
	public static void Close()
	{
        if (_active) {
            RalveRen.Instance.GetUIManager().GetLayer(151).DismissAll(-1);
        }
	}
	
	public void OnClose()
	{
		Close();
	}
}
