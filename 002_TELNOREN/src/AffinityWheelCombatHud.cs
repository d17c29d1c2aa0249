/*
 * Battle HUD overlay that points an affinity wheel at the damage type of each combatant whose turn
 * begins, and shows either a survival node count or a wave counter in WaveCount. OnEnter
 * subscribes to turn and cinematic-camera events, HandleEvent sends each event to the wheel, the
 * label or a fade, and OnExit detaches the listeners and cancels any popup opened by
 * OnAffinityClick. _app is set in OnEnter and cleared in OnExit.
 */
using UnityEngine;

public class AffinityWheelCombatHud : UIElement, IEventListener
{
    public AffinityWheelHub AffinityWheel;
    public UILabel WaveCount;

    private RalveRen _app;

    public static readonly string UIKey = "rpg.affinitywheelbattleHud";

    public static void Show()
    {
        // Shown in the overlay group and allowed while the UI manager's queue is busy.
        RalveRen.Instance.GetUIManager().Show(UIKey, null, UIGroupStack.ShowFlag.Overlay, 30, allowWhileQueueIsBusy: true);
    }

    protected override void OnEnter(int direction, object param)
    {
        _app = RalveRen.Instance;

        var events = _app.GetEventManager();
        events.AddListener(this, BattleManager.CombatantBeginsTurnEventName);
        events.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        events.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);

        if (WaveCount != null)
        {
            var profile = _app.GetProfile();
            // Each link is checked because the profile, its outpost manager or the battle instance
            // can be absent; any null falls through to the wave-counter branch.
            if (profile != null && profile.OutpostManager != null && profile.OutpostManager.CurrentBattleInstance != null && profile.OutpostManager.CurrentBattleInstance.IsSurvivalMode)
            {
                // NumNodesCleared counts finished nodes, so the label shows the node being fought:
                // with 2 cleared it shows 3.
                int node = _app.GetSurvivalModeManager().NumNodesCleared + 1;
                WaveCount.text = _app.GetLocalizationManager().T("tf_survival_battle_node_count", new string[] { "0", node.ToString() });
            }
            else
            {
                // Outside survival mode the label starts empty and is filled only when a
                // show-wave-counter event arrives.
                WaveCount.text = string.Empty;
                events.AddListener(this, BattleUIController.ShowWaveCounterEvent);
                events.AddListener(this, BattleUIController.HideWaveCounterEvent);
            }
        }
    }

    private void OnCharacterBecameActive(CombatantInstance combatant)
    {
        if (combatant != null && !combatant.IsDead)   //have to do a very weird check cuz of 2 different state objects using the same HUD element :/
        {
            AffinityWheel.SetupDamageType(combatant.DamageType);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name == BattleManager.CombatantBeginsTurnEventName)
        {
            var combatant = evt.GetData() as CombatantInstance;
            OnCharacterBecameActive(combatant);
        }
        else if (name == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            SetVisible(false, true);
        }
        else if (name == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            SetVisible(true);
        }
        else if (name.Equals(BattleUIController.ShowWaveCounterEvent))
        {
            // The payload is read as an int array of zero-based wave index then wave total; {0, 3}
            // is shown as wave 1 of 3.
            var parms = evt.GetData() as int[];
            WaveCount.text = _app.GetLocalizationManager().T("tf_wave_counter", new string[] { "wave", (parms[0] + 1).ToString(), "numWaves", parms[1].ToString() });
        }
        else if (name.Equals(BattleUIController.HideWaveCounterEvent))
        {
            WaveCount.text = string.Empty;
        }

        return false;
    }

    private void SetVisible(bool visible, bool force = false)
    {
        var targetAlpha = visible ? 1 : 0;
        // Forced changes pass -1 as the duration in place of the 0.14 fade; the cinematic-start
        // event hides the HUD this way, while the end event fades it back in.
        TweenAlpha.Begin(gameObject, force ? -1 : 0.14f, targetAlpha);
    }

    protected override void OnExit(int direction)
    {
        if (_app != null)
        {
            var events = _app.GetEventManager();
            events.DetachListener(this, BattleManager.CombatantBeginsTurnEventName);
            events.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
            events.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);

            if (WaveCount != null)
            {
                events.DetachListener(this, BattleUIController.ShowWaveCounterEvent);
                events.DetachListener(this, BattleUIController.HideWaveCounterEvent);
            }

            // Cancels the affinity popup opened from this HUD so it is not left open after the HUD
            // exits.
            if (!string.IsNullOrEmpty(popupId))
            {
                _app.GetPopupManager().CancelPopup(popupId);
                popupId = null;
            }

            _app = null;
        }
    }

    public void OnAffinityClick()
    {
        popupId = AffinityWheelPopup.Show();
    }

    public override void OnBack()
    {
        WatchtowerUIController.ShowQuitDialog();
    }

    public static void Dimiss()
    {

    }

    /// <summary>
    /// Id from the popup manager, set by OnAffinityClick and cleared in OnExit after cancelling.
    /// </summary>
    private string popupId;
}
