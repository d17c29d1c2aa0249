/*
 * Fills one alliance leaderboard row with the alliance name, rank, localized points and emblem.
 */
using UnityEngine;

public class AllianceMissionLeaderBEntryHub : MonoBehaviour
{
    [SerializeField] private UILabel AllianceName;
    [SerializeField] private UILabel AllianceIndex;
    [SerializeField] private UILabel AlliancePoints;
    [SerializeField] private UIWidget AllianceEmblem;
    [SerializeField] private UISprite AllianceBg;
	
	public void Teardown() { }

	public void Setup(LocalizationManager loc, AllianceLeaderboardData data)
	{
		AllianceName.text = data.AllianceName;
		AllianceIndex.text = data.AllianceRank.ToString();
        AlliancePoints.text = loc.T("tf_alliance_mission_leaderboard_points", new string[]{"pts", data.LeaderboardPoints.ToString()});
		Helpers.CreateEmblemUIElement(AllianceEmblem, data.AllianceEmblem);
		// The viewer's own alliance gets the highlighted row background. Every other row gets the
		// plain one.
		AllianceBg.spriteName = data.IsYourAlliance ? "alliance_row_container_selected" : "alliance_row_container";
	}
}
