/*
 * Shows the enemy leader as a large hero icon under LeaderIconPosition, with the leader move text
 * beside it. Setup must run first, because it loads the prefab and keeps the versus controller and
 * localization manager. SetLeader does nothing while the prefab is missing.
 */
using UnityEngine;

public class VersusEnemyTeamInfoHub : MonoBehaviour {

	public UILabel LeaderMoveText;
	public UIWidget LeaderIconPosition;

	GameObject _pickerLeaderItemPrefab;
	VersusUIController _versusController;
	LocalizationManager loc;

	public TweenPosition tweenFromRight, tweenFromLeft;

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
		if (_pickerLeaderItemPrefab != null)
		{
			ClearLeader();
			
			HeroPickerItemController initHero = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerLeaderItemPrefab, LeaderIconPosition, false);
			initHero.Setup(this.gameObject, character);
			
			initHero.transform.parent = LeaderIconPosition.transform;
			initHero.transform.position = initHero.transform.parent.position;

			// The shard bar is removed from the leader icon.
			initHero.RemoveShardBar();

			// A leader with a move gets left-aligned move text. One without gets centred no-bonus
			// text and a desaturated icon.
			if (_versusController.hasLeaderMove(character)){
				LeaderMoveText.alignment = NGUIText.Alignment.Left;
				SetLeaderMoveText(_versusController.getLeaderMoveText(character));
			}else{
				LeaderMoveText.alignment = NGUIText.Alignment.Center;
				SetLeaderMoveText(loc.T("tf_versus_leader_info_no_bonus"));
				initHero.SetDesaturated(true);
			}
		}
	}

	/// <summary>
	/// Clears UI element of Leader
	/// </summary>
	public void ClearLeader()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(LeaderIconPosition.transform);
	}
}
