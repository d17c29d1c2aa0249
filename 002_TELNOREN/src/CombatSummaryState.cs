/*
 * Game state shown after a battle. On entry it lets the device sleep and reads the battle results.
 * When they name a scripted battle, it sends the rating, victory points and rewards to tracking
 * under a source type taken from the campaign. It also tracks survival battles and opens the
 * rewards screen. Events are ignored, and exit does nothing.
 */
using UnityEngine;

public class CombatSummaryState : RALTARIOGameState, IEventListener {
    public static string StateKey = "CombatSummaryState";
    public override string Name { get { return StateKey; } }

    public override void OnStateEntered(object param) {
		App.SetDeviceCanSleep(true);
        BattleResultData data = RalveRen.Instance.GetBattleManager().BattleModel.BattleResults;

        // Everything below, the rewards screen included, runs only when the results carry a
        // scripted battle id; otherwise entering this state shows nothing.
        if (data.ScriptedBattleID != null) {
            ScriptedBattlePrototype scriptedBattle = RalveRen.Instance.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(data.ScriptedBattleID);
            string chapterTitle;
            int campaignIndex;
            CampaignPrototype campaignPrototype;

            Helpers.GetCampaignForScriptedBattle(RalveRen.Instance.GetProtoDB(), RalveRen.Instance.GetCampaignManager(), data.ScriptedBattleID, out campaignPrototype, out campaignIndex, out chapterTitle);
            // Rating, victory point and reward tracking need the campaign type, so they are
            // skipped when no campaign holds the scripted battle. Survival tracking and the
            // rewards screen still run in that case.
            if (campaignPrototype != null) {
                string sourceType = string.Empty;

                // Turns the campaign type into a tracking source label; any type not listed gets a
                // generic label.
                switch (campaignPrototype.Type) {
                    case CampaignType.Normal:
                        sourceType = TrackingManager.st1Pve;
                    break;

                    case CampaignType.PvP:
                        sourceType = TrackingManager.st1Pvp;
                    break;
                    
                    case CampaignType.LiveEvent:
                        sourceType = "live_event"; 
                    break;

                    case CampaignType.SurvivalMode:
                        sourceType = "survival_mode";
                    break;

                    default:
                        sourceType = "unknown_combat_type";
                    break;
                }

                App.GetTrackingManager().TrackCombatRating(sourceType, data.CombatRating, scriptedBattle.ReplacementBattleId);

                if (data.IsPVP) {
                    // Zero gains are not reported. For example, a gain of 25 on one side is
                    // reported under that side's name, and a zero gain on the other side is
                    // skipped.
                    if (data.AttackerVictoryPointGain != 0) {
                        App.GetTrackingManager().AddCurrency(Currency.VictoryPoints, sourceType, data.AttackerName, null, System.Convert.ToInt32(data.AttackerVictoryPointGain));
                    }
                    if (data.DefenderVictoryPointGain != 0) {
                        App.GetTrackingManager().AddCurrency(Currency.VictoryPoints, sourceType, data.DefenderName, null, System.Convert.ToInt32(data.DefenderVictoryPointGain));
                    }
                }

                // Rewards are routed by their type string. Currency, material, shard (tracked as a
                // hero) and XP item each go to their own tracking call, with the amount converted
                // to int. XP and any other type are not tracked.
                for (int index = 0; index < data.Rewards.Count; index++) {
                    Reward entry = data.Rewards[index];
                    if (entry.Type == "Currency") {
                        App.GetTrackingManager().AddCurrency(entry.ID, sourceType, scriptedBattle.ReplacementBattleId, null, System.Convert.ToInt32(entry.Amount));
                    } else if (entry.Type == "Material") {
                        App.GetTrackingManager().AddMaterial(entry.ID, sourceType, (int)entry.Amount, entry.Rank, scriptedBattle.ReplacementBattleId);
                    } else if (entry.Type == "Shard") {
                        App.GetTrackingManager().AddHero(entry.ID, sourceType, (int)entry.Amount, scriptedBattle.ReplacementBattleId);
                    } else if (entry.Type == "XPItem") {
                        App.GetTrackingManager().AddXPItem(entry.ID, sourceType, (int)entry.Amount, scriptedBattle.ReplacementBattleId);
                    } else if (entry.Type == "XP") {
                    }
                }
            }
            
            if (data.IsSurvivalMode) {
                App.GetTrackingManager().TrackSurvivalBattle(data, false);
            }

            RewardsV2UIController.ShowFromBattleResults(data);
        }
    }

    public override void OnStateExited() {
    }

    public bool HandleEvent(IEvent evt) {
        return false;
    }

    private void ConquerOutpost() {
    }
}
