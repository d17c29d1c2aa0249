/*
 * Mission detail screen opened with a mission prototype id: it fills in the title, the description
 * and an objective line with done/needed progress, then adds one reward element per reward under
 * the rewards grid. Back and close both go back one screen through the URL handler.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionInfoHub : UIElement {
	[SerializeField]
	private UILabel TitleLabel = null;

	[SerializeField]
	private UILabel ObjectiveLabel = null;

	[SerializeField]
	private UILabel DescriptionLabel = null;

	[SerializeField]
	private UIGrid RewardsGrid = null;

	public static readonly string UIKey = "watchtower.missions.missionInfo";

	protected override void OnEnter(int direction, object param) {
		// param is the mission prototype id, and the prototype, the instance and the reward list
		// are all looked up by it.
		string protoID = param as string;
		RalveRen app = RalveRen.Instance;
		LocalizationManager loc = app.GetLocalizationManager();
		ProtoDBManager protoDB = app.GetProtoDB();

		MissionPrototype proto = protoDB.GetPrototype<MissionPrototype>(protoID);
		MissionInstance instance = app.GetProfile().MissionManager.GetMissionByProtoID(protoID);
		List<Reward> rewards = app.GetMissionsController().GetRewardsForMission(protoID);

		long allNeeded = 0;
		long totalDone = 0;
		instance.GetGoalProgress(protoDB, out totalDone, out allNeeded);
		TitleLabel.text = loc.T(proto.Name);
		// An empty LongDescription gives a blank description instead of a localization lookup.
		DescriptionLabel.text = string.IsNullOrEmpty(proto.LongDescription) ? string.Empty : loc.T(proto.LongDescription);
		ObjectiveLabel.text = loc.T(proto.Description) + "[00FF00] (" + totalDone + "/" + allNeeded + ")";

		for (int i = 0; i < rewards.Count; ++i) {
			Reward reward = rewards[i];
			// Each reward gets its own object under the grid, reset to zero position and unit
			// scale, which holds the element for that reward.
			GameObject item = new GameObject("Reward_" + reward.ID);
			UIWidgetContainer container = item.AddComponent<UIWidgetContainer>();
			item.transform.parent = RewardsGrid.transform;
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;
			Helpers.CreateItemUIElementForReward(app, reward, container, container);
		}
	}

	protected override void OnExit(int direction) {

	}

	public override void OnBack() {
		RalveRen.Instance.GetURLHandler().HandleURL("ui://gobackby?n=1");
	}

	public void OnClose() {
		OnBack();
	}
}
