/*
 * Base for the rewards screens, with static entry points that decide which screen to show.
 * ShowFromBattleResults picks the PvP, survival, victory or defeat screen and passes a
 * RewardsFlowData holding that key, the rewards and the results. ShowFromRewards forwards to the
 * popup hub. Subclasses implement OnGoHome, while the shared handlers replay the last battle or
 * start a PvP battle when targets are found, and OnExit detaches that listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class RewardsV2UIController : UIElement, IEventListener
{
  public enum RewardsFlowType
  {
    Battle,
    Harvest,
    Store,
    Mission,
    AutoComplete
  }

  protected bool _isHandlingPress;

  public static void ShowFromBattleResults(BattleResultData results)
  {
    string uiKey;
    // PvP is checked before survival, and only the remaining battles split on Conquered, so a
    // conquered PvP battle still gets the PvP screen.
    if (results.IsPVP)
    {
      uiKey = PVPRewardScreenHub.UIKey;
    }
    else if (results.IsSurvivalMode)
    {
      uiKey = SurvivalModeRewardScreenHub.UIKey;
    }
    else
    {
      uiKey = results.Conquered ? VictoryScreenHub.UIKey : DefeatScreenHub.UIKey;
    }

    RalveRen.Instance.GetUIManager().Show(uiKey, new RewardsFlowData { uiKey = uiKey, rewards = results.Rewards, type = RewardsFlowType.Battle, battleResults = results });
  }

  public static void ShowFromRewards(List<Reward> rewards, RewardsFlowType flowType, string titleLocKey, string headerLocKey, System.Action onClose = null, string buttonLocText = null)
  {
    RewardsPopupHub.ShowFromRewards(rewards, flowType, titleLocKey, headerLocKey, onClose, null, buttonLocText);
  }

  /// <summary>
  /// The animation controllers read rewards and battleResults from this object.
  /// </summary>
  public class RewardsFlowData
  {
    public string uiKey = string.Empty;
    public string buttonText = string.Empty;
    public List<Reward> rewards;
    public RewardsFlowType type;
    public BattleResultData battleResults;
    public Action onClose;
    public string titleText;
    public string headerText;
    public bool noAnimation;
  }


  public abstract void OnGoHome();

  protected void Hide()
  {
    Close();
  }

  public void OnPlayAgain()
  {
    // The flag is set here and not cleared in this class, so repeat presses on this screen are
    // ignored.
    if (_isHandlingPress) return;
    _isHandlingPress = true;
    // The results come from the battle manager's model, not from the screen's flow data.
    BattleResultData battleResults = RalveRen.Instance.GetBattleManager().BattleModel.BattleResults;
    if (battleResults.IsPVP)
    {
      // Replay PVP battle.
      VersusUIHub.VersusScreenParams versusParams = new VersusUIHub.VersusScreenParams
      {
        isBattle = true,
        pvpBattleInstanceID = battleResults.ScriptedBattleID,
        app = RalveRen.Instance
      };

      VersusUIHub.Show(versusParams);

      return;
    }
    else
    {
      VersusUIHub.VersusScreenParams versusParams = new VersusUIHub.VersusScreenParams
      {
        isBattle = true,
        scriptedBattleID = battleResults.ScriptedBattleID,
        app = RalveRen.Instance
      };

      VersusUIHub.Show(versusParams);

      return;
    }
  }

  public virtual bool HandleEvent(IEvent evt)
  {
    if (evt.GetName() == OutpostManager.PVPTargetsFoundEventName)
    {
      Profile p = RalveRen.Instance.GetProfile();
      OutpostManager outpostManager = p.OutpostManager;
      // The event data is read as a string (null if it is not one), and the battle uses the last
      // used or first valid superteam from the owned characters.
      outpostManager.StartPvPBattle(evt.GetData() as string, p.SuperteamManager.GetLastUsedOrFirstValidSuperteam(p.CharacterManager.OwnedCharacters));
    }

    // Always reports false, whatever the event.
    return false;
  }

  protected override void OnExit(int direction)
  {
    base.OnExit(direction);
    RalveRen.Instance.GetEventManager().DetachListener(this, OutpostManager.PVPTargetsFoundEventName);
  }
}
