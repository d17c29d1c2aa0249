/*
 * Shows the player's team leader as a large hero icon with its leader move text, and shows an
 * empty state when there is no leader. Setup must run first: it loads the prefab and keeps the
 * versus controller and localization manager, which ClearLeader also needs for its text. SetLeader
 * clears first, which sets the empty text and sprite, then replaces them with the leader's
 * details.
 */
using UnityEngine;

public class VersusTeamLeaderInfoHub : MonoBehaviour {

	public UILabel LeaderMoveText;
	public UIWidget LeaderIconPosition;

	GameObject _pickerLeaderItemPrefab;
	VersusUIController _versusController;
	LocalizationManager loc;

	public UIPanel mainPanel;
	public UISprite EmptySprite;

	public void Setup(RalveRen app)
	{
		_pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_125) as GameObject;
		_versusController = app.GetVersusUIController();
		loc = app.GetLocalizationManager();
	}
	
	public void SetLeaderMoveText(string text)
	{
		LeaderMoveText.text = text;
	}
	
	/// <summary>
	/// Setup view with selected leader's deck
	/// </summary>
	/// <param name="character"></param>
	public void SetLeader(CharacterInstance character)
	{
		// While the prefab is missing, SetLeader changes nothing, so the current view stays as it
		// is.
		if (_pickerLeaderItemPrefab != null)
		{
			ClearLeader();
			
			HeroPickerItemController initHero = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, LeaderIconPosition, false);
			initHero.Setup(this.gameObject, character);
			
			initHero.transform.parent = LeaderIconPosition.transform;
			initHero.transform.position = initHero.transform.parent.position;

			initHero.RemoveShardBar();

			if (_versusController.hasLeaderMove(character)){
				LeaderMoveText.alignment = NGUIText.Alignment.Left;
				SetLeaderMoveText(_versusController.getLeaderMoveText(character));
			}else{
				LeaderMoveText.alignment = NGUIText.Alignment.Center;
				// The two localized strings are joined with nothing between them.
				SetLeaderMoveText(loc.T("tf_versus_leader_info_no_bonus") + loc.T("tf_versus_leader_info_no_bonus_extra"));
				initHero.SetDesaturated(true);
			}
			// Hiding the empty sprite undoes what ClearLeader just turned on.
			EmptySprite.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Clears UI element of Leader
	/// </summary>
	public void ClearLeader()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(LeaderIconPosition.transform);

		LeaderMoveText.alignment = NGUIText.Alignment.Center;
		SetLeaderMoveText(loc.T("tf_versus_leader_info_empty"));
		EmptySprite.gameObject.SetActive(true);
	}
}
