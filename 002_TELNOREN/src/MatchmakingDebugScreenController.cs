/*
 * Debug screen that writes a PvP battle's matchmaking band, battle id, defender id and name,
 * modification key and conquest id into labels, or clears them all when given null.
 */
using UnityEngine;

public class MatchmakingDebugScreenController : MonoBehaviour {

	static public readonly string UIKey = "matchmakingDebugScreen";


	public UILabel matchmakingBandLabel;
	public UILabel battleIdLabel;
	public UILabel defenderIdLabel;
	public UILabel defenderNameLabel;
	public UILabel interruptKeyLabel;
	public UILabel conquestIdLabel;

	public void Populate(BattleInstance battle) {
		if (battle != null) {
			matchmakingBandLabel.text = battle.MatchmakingBand;
			battleIdLabel.text = battle.ID;
			defenderIdLabel.text = battle.DefenderUserID;
			defenderNameLabel.text = battle.DefenderUserName;
			interruptKeyLabel.text = battle.ModificationKey;
			conquestIdLabel.text = battle.ConquestStateId;
		} else {
			matchmakingBandLabel.text = string.Empty;
			battleIdLabel.text = string.Empty;
			defenderIdLabel.text = string.Empty;
			defenderNameLabel.text = string.Empty;
			interruptKeyLabel.text = string.Empty;
			conquestIdLabel.text = string.Empty;
		}
	}
}
