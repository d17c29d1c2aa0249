/*
 * Arrow that floats over one combatant's model and shows how an attack would land on it while that
 * combatant is a valid target. AttachToCombatant subscribes to targeting, death, revive,
 * cinematic-camera and battle-control events and pins the object to the model's health node.
 * DetachFromCombatant, also run from OnDestroy, reverses both. Visibility changes only through
 * these events and depends on whether the indicator is in use, dead, or inside a cinematic.
 */
using UnityEngine;

public class CombatAffinityIndicatorController : MonoBehaviour, IEventListener, BattleUIController.ICombatHudElement
{
    public UISprite arrowSprite;


    public string normalSprite;
    public string weakSprite;
    public string strongSprite;


    private string _id;
    private bool _isUsed;

    private EventManager _eventManager;

    private bool _inCinematic;
    private bool _isDead;

    /// <summary>
    /// Handle from CombatUtils.AttachToHealthModelNode; -1 while no floater is bound.
    /// </summary>
    private int _floaterID = -1;


    public string GetCombatantId()
    {
        return _id;
    }

    public bool IsUsed()
    {
        return _isUsed;
    }

    public void DestroyThisObject()
    {
        GameObject.Destroy(gameObject);
    }

    void Awake()
    {
        // Starts hidden immediately, before any combatant is attached.
        SetVisible(false, true);
    }

    void OnDestroy()
    {
        DetachFromCombatant();
    }

    private void SetVisible(bool visible, bool force = false, bool targetsDead = false)
    {

        if (this != null)
        { // kind of a hacky way to monitor whether we've been destroyed

            // Unforced changes apply only while attached and when _isDead equals targetsDead: a
            // live combatant's arrow responds only to calls with targetsDead false, a dead one's
            // only to calls with targetsDead true. force bypasses both checks.
            if ((_isUsed && _isDead.Equals(targetsDead)) || force) //Check if it's being used and it's more important than the death constraint
            {

                var targetAlpha = visible ? 1 : 0;
                if (arrowSprite != null)
                    TweenAlpha.Begin(arrowSprite.gameObject, force ? -1 : 0.14f, targetAlpha);


            }
        }
    }

    public void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, Transform model3D, ColorManager colormgr, float segmentsAverage)
    {
        _eventManager = eventManager;
        _eventManager.AddListener(this, BattleUIController.ShowValidTargetEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
        _eventManager.AddListener(this, BattleUIController.BattleControlToggleEventName);



        _id = combatant.Id;
        CombatUtils.AttachToHealthModelNode(model3D, this.gameObject, out _floaterID);
        _isDead = false;
        _isUsed = true;

        // Fades to hidden; the arrow appears only on a later valid-target event.
        SetVisible(false);
    }

    public void DetachFromCombatant()
    {
        if (_eventManager != null)
        {
            _eventManager.DetachListener(this, BattleUIController.ShowValidTargetEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
            _eventManager.DetachListener(this, BattleUIController.BattleControlToggleEventName);
            _eventManager = null;
        }

        // The floater is unbound only if a FloatersUIController is found in the scene; otherwise
        // the id is kept.
        if (_floaterID > -1)
        {
            var _floaterUIController = GameObject.FindObjectOfType<FloatersUIController>();
            if (_floaterUIController != null)
            {
                _floaterUIController.UnbindFloater(_floaterID);
                _floaterID = -1;
            }
        }

        // Hidden while _isUsed is still true, so the unforced call passes the gate for a live
        // combatant.
        SetVisible(false);

        _isUsed = false;

    }

    public bool HandleEvent(IEvent evt)
    {
        var name = evt.GetName();
        if (name == BattleUIController.ShowValidTargetEvent)
        {
            var data = evt.GetData() as BattleUIController.ShowValidTargetEventData;
            // Each valid-target event either shows this arrow with a fresh severity or force-hides
            // it when its combatant is not in the list.
            var idx = data.ValidTargetsCombatantList.FindIndex(t => t.Id == _id);
            if (idx != -1)
            {
                var sev = CombatUtils.GetMatchupAttackSeverity(data.attackerCombatant, data.ValidTargetsCombatantList[idx]);
                // A target in the attacker's own faction always shows the strong icon, whatever
                // the matchup.
                if (data.attackerCombatant.FactionID == data.ValidTargetsCombatantList[idx].FactionID)
                    sev = CombatUtils.AttackSeverity.Strong;
                UpdateSeverityIcon(sev);
                SetVisible(true, false, data.targetsDead);
            }
            else
            {
                SetVisible(false, true);
            }
        }
        else if (name == ChoreographyNodeApplyDamage.CharacterDiedEvent)
        {
            var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            if (data.CombatantID == _id)
            {
                // Hides before setting _isDead, so the gate still sees the live state; inside a
                // cinematic the hide is forced.
                SetVisible(false, _inCinematic);
                _isDead = true;
            }
        }
        else if (name == ChoreographyNodeApplyDamage.CharacterRevivedEvent)
        {
            var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            if (data.CombatantID == _id)
            {
                _isDead = false;
                // Outside a cinematic the revived combatant's arrow is force-hidden; during one it
                // was already hidden when the camera started.
                if (!_inCinematic)
                    SetVisible(false, true);
            }
        }
        else if (name == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            _inCinematic = true;
            SetVisible(false, true);
        }
        else if (name == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            // Ending the cinematic does not show the arrow again; it waits for the next
            // valid-target event.
            _inCinematic = false;
        }
        else if (name == BattleUIController.BattleControlToggleEventName)
        {
            BattleUIController.BattleControlEventData parms = (BattleUIController.BattleControlEventData)evt.GetData();
            if (parms != null)
            {
                // Turning auto on force-hides the arrow; turning it off changes nothing.
                if (parms.control == BattleUIController.BattleControl.Auto)
                {
                    if (parms.newState)
                        SetVisible(false, true);
                }
            }
        }

        return false;
    }

    public void UpdateSeverityIcon(CombatUtils.AttackSeverity severity)
    {
        // Values other than the three listed leave the current sprite unchanged.
        switch (severity)
        {
            case CombatUtils.AttackSeverity.Normal:
                arrowSprite.spriteName = normalSprite;
                break;
            case CombatUtils.AttackSeverity.Weak:
                arrowSprite.spriteName = weakSprite;
                break;
            case CombatUtils.AttackSeverity.Strong:
                arrowSprite.spriteName = strongSprite;
                break;
        }
    }
}
