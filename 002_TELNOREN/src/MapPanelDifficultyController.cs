/*
 * Drives one difficulty button on the PvE map panel: Setup stores its level, battle id and lock
 * state and shows either the locked or the unlocked sprites, and Select then swaps the normal and
 * selected backgrounds.
 */
using UnityEngine;

public class MapPanelDifficultyController : MonoBehaviour {

	public UISprite difficultySprite;
	public UISprite normalBackground;
	public UISprite lockedBackground;
	public UISprite selectedBackground;
	public UIButton button;

	private MapPanelPvEUIController.DifficultyLevel _level;
	private string _battleId; 
	private bool _isLocked;
	public string BattleId {
		get { return _battleId; }
	}

	public void Setup(RalveRen app, MapPanelPvEUIController.DifficultyLevel level, string battleId, bool isLocked) {
		_level = level;
		_battleId = battleId;
		_isLocked = isLocked;

		// A locked button cannot be clicked and shows only its locked background.
		button.isClickEnabled = !isLocked;

		lockedBackground.gameObject.SetActive(isLocked);
		difficultySprite.gameObject.SetActive(!isLocked);
		normalBackground.gameObject.SetActive(!isLocked);
		selectedBackground.gameObject.SetActive(!isLocked);
	}

	public void Select(MapPanelPvEUIController.DifficultyLevel level) {

		// Locked buttons ignore selection, so their backgrounds stay as Setup left them.
		if (!_isLocked) {
			bool isSelected = (level == _level);
			normalBackground.gameObject.SetActive(!isSelected);
			selectedBackground.gameObject.SetActive(isSelected);
		}
	}
}
