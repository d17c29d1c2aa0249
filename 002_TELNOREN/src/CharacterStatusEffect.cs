/*
 * Shows a combatant's non-passive status effects as a row of icon slots, each with a stack bar,
 * floating above the combatant's model. AttachToCombatant resets the slots, binds the widget to
 * the model through FloatersUIController, hooks tap and hold input and registers for seven events.
 * HandleEvent redraws the slots on each status-set event for this combatant, and also tracks
 * death, cinematics and target validity. Taps are turned into enemy-click or tap-and-hold events
 * carrying the combatant id, so the widget also serves as a touch target for selecting enemies.
 */
using UnityEngine;

public class CharacterStatusEffect : MonoBehaviour, IEventListener, BattleUIController.ICombatHudElement {
    /// <summary>
    /// statusIcons and statusStack are parallel arrays read with the same index, so statusStack
    /// needs at least as many entries as statusIcons.
    /// </summary>
    public UISprite[] statusIcons;
    public UIProgressBar[] statusStack;
    public string greenStack;
    public string redStack;
    /// <summary>
    /// Amount added to a slot's stack bar each time a further effect with the same icon is shown.
    /// </summary>
    public float ProgressBarSteps;
    public UISprite statusExtra;

    private int _floaterID = -1;
    private string _combatantId;
    private bool _isUserTeam;
    private EventManager _eventManager;
    private bool _isUsed;
    private FloatersUIController FloatersUI;
    private ColorManager _colorManager;
    /// <summary>
    /// Set by ShowValidTargetEvent and cleared when auto mode turns on; OnClickStatusEffect only
    /// sends a click while it is true.
    /// </summary>
    private bool _isValidTarget;
    bool _inCinematic = false;
    bool _isDead = false;

    public string GetCombatantId() {
        return _combatantId;
    }

    public bool IsUsed() {
        return _isUsed;
    }

    public void DestroyThisObject() {
        Destroy(gameObject);
    }

    void Awake()
    {
        SetVisible(false, true);
    }

    void OnDestroy()
    {
        DetachFromCombatant();
    }

    /// <summary>
    /// Unlike the speed bar, this version ignores _inCinematic when choosing the alpha, so callers
    /// handle cinematics themselves.
    /// </summary>
    private void SetVisible(bool visible, bool force = false)
    {
        //Verify if we are supposed to update first
        if ((_isUsed && !_isDead) || force)
        {
            float toValue = visible ? 1.0f : 0.0f;
            TweenAlpha.Begin(gameObject, force ? -1 : 0.14f, toValue);
        }
    }

    public void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, Transform model3D, ColorManager colorManager, float segmentsAverage) {
        // Attach to event manager
        _eventManager = eventManager;
        _eventManager.AddListener(this, BattleManager.CombatStatusSetEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
        _eventManager.AddListener(this, BattleUIController.ShowValidTargetEvent);
        _eventManager.AddListener(this, BattleManager.ChangeAutoModeEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);



        _combatantId = combatant.Id;
        _isUserTeam = combatant.IsUserTeam;
        _colorManager = colorManager;
        

        // Empties every slot before any status event arrives, so the widget starts from a clean
        // row.
        for(int i = 0; i < statusIcons.Length; ++i)
        {
            statusIcons[i].spriteName = string.Empty;
            statusStack[i].value = 0;
        }

        FloatersUI = FindObjectOfType<FloatersUIController>();
        Transform topNode = model3D.FindChild("EnemyHealthBarNode");
        // Binds above the model's "EnemyHealthBarNode" child when that child exists, and above the
        // model root otherwise.
        FloatersUI.BindFloaterToObject(topNode ?? model3D, gameObject, 4, out _floaterID, false);

        statusExtra.gameObject.SetActive(false);

        HoldButtonElement holdButtonElement = GetComponent<HoldButtonElement>();
        if (holdButtonElement != null)
        {
            // A tap is routed to the enemy-click path and a hold to the tap-and-hold path; the
            // hold threshold comes from the global config.
            HoldButtonElement.HoldCallback handleTapAndHold = (object p) => OnTapAndHold();
            HoldButtonElement.HoldCallback handleTap = (object p) => OnClickStatusEffect();

            holdButtonElement.RegisterHoldCallback(RalveRen.Instance.GetGlobalConfig().touchHoldTime, null, handleTapAndHold, null, handleTap);
        }


        _isDead = false;
        // Only enemy widgets enable their collider, since they are the ones that can be tapped as
        // targets; the collider on user-team widgets is left as it is.
        if (!_isUserTeam) {
            BoxCollider collider = gameObject.GetComponent<BoxCollider>();
            collider.enabled = true;
        }
        // _isUsed has to be true before SetVisible, because unforced calls are ignored for unused
        // widgets.
        _isUsed = true;
        SetVisible(true);
    }

    /// <summary>
    /// Can run twice (explicit detach, then OnDestroy): the manager is nulled and the floater id
    /// reset, so the second pass skips both blocks. The fade runs before _isUsed is cleared so that
    /// it is not skipped.
    /// </summary>
    public void DetachFromCombatant() {
        // Detach from the event manager
        if(_eventManager != null)
        {
            _eventManager.DetachListener(this, BattleManager.CombatStatusSetEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
            _eventManager.DetachListener(this, BattleUIController.ShowValidTargetEvent);
            _eventManager.DetachListener(this, BattleManager.ChangeAutoModeEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
            _eventManager = null;
        }
        
        // Unbind from floater
        if(_floaterID > -1)
        {
            FloatersUIController floaterUI = FindObjectOfType<FloatersUIController>();
            
            if(floaterUI != null)
            {
                floaterUI.UnbindFloater(_floaterID);
                _floaterID = -1;
            }
        }
        
        SetVisible(false);
        _isUsed = false;
    }

    public bool HandleEvent(IEvent evt) {
        string EName = evt.GetName();
        if (EName == BattleManager.CombatStatusSetEvent)
        {
            BattleManager.SetStatusEffectEventData data = evt.GetData() as BattleManager.SetStatusEffectEventData;
            // Status updates are ignored while the widget is unattached, even if the id matches.
            if(_isUsed && data.combatantId == _combatantId)
            {
                SetStatusEffects(data);
            }
        }
        else if(EName == ChoreographyNodeApplyDamage.CharacterDiedEvent) {
            
            var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            
            if(data.CombatantID == _combatantId) {
                
                // Hides before setting _isDead, because SetVisible skips unforced calls for dead
                // combatants; the call is forced only during a cinematic.
                SetVisible(false, _inCinematic);
                
                _isDead = true;
                
                // Disable collider on the object in order to avoid weird
                // behaviors such as: enemies that are dying, but still valid targets
                if (!_isUserTeam) {
                    BoxCollider collider = gameObject.GetComponent<BoxCollider>();
                    collider.enabled = false;
                }
            }
        }
        else if(EName == ChoreographyNodeApplyDamage.CharacterRevivedEvent) {
            
            var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            
            if(data.CombatantID == _combatantId) {

                _isDead = false;
                if (!_inCinematic) {
                    SetVisible (true);
                }


                if (!_isUserTeam) {
                    BoxCollider collider = gameObject.GetComponent<BoxCollider>();
                    collider.enabled = true;
                }
            }
        }else if(EName == BattleManager.ChangeAutoModeEvent)
        {
            // Turning auto mode on clears target validity; turning it off leaves the flag
            // unchanged until the next valid-target event.
            bool autoMode = (bool)evt.GetData();
            if(autoMode)
            {
                _isValidTarget = false;

            }
        }
        else if(EName == BattleUIController.ShowValidTargetEvent)
        {
            BattleUIController.ShowValidTargetEventData data = evt.GetData() as BattleUIController.ShowValidTargetEventData;
            // Every widget checks whether its own id is in the shared list of valid targets, so
            // one event updates all widgets at once.
            int foundIndex = (data.ValidTargetsCombatantList.FindIndex(t => t.Id == _combatantId));
            
            _isValidTarget = foundIndex != -1;
        }
        else if (EName == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            _inCinematic = true;
            SetVisible(false, true);
        }
        else if(EName == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            _inCinematic = false;
            SetVisible(true);
        }
        return false;
    }


    /// <summary>
    /// Rebuilds the row from scratch, walking the effect list backwards. Passive effects, effects
    /// that hide their icon and effects with no icon are skipped, the last with a logged error.
    /// Each remaining effect takes the first empty slot or stacks onto a slot with the same icon.
    /// Because slots are filled in order from index 0, a slot with a matching icon always comes
    /// before the first empty one.
    /// </summary>
    void SetStatusEffects(BattleManager.SetStatusEffectEventData data)
    {
        ClearStatusEffects();
        bool addExtra = false;
        int maxStatus = 0;
        for(int i = 0, cnt = data.statusEffects.Count; i < cnt; ++i)
        {
            IStatusEffect effect = data.statusEffects[data.statusEffects.Count - i - 1];
            
            // Don't display any info about passive status effects
            if(effect.IsPassive())
                continue;

            if (!effect.ShouldDisplayStatusEffectIcon ())
                continue;
            
            string icon = effect.GetIcon();
            if(string.IsNullOrEmpty(icon))
            {
                LoggingManager.LogError("CharacterStatusEffect: No icon specified for the  " + effect.GetName());
                continue;
            }

            // Counts effects that qualify for display, whether or not a slot is found for them.
            maxStatus++;
            
            // Find next (empty) slot
            for(int slotIndex = 0, slotsCnt = statusIcons.Length; slotIndex < slotsCnt; ++slotIndex) {
                UISprite slot = statusIcons[slotIndex];

                UIProgressBar stack = statusStack[slotIndex];

                if(string.IsNullOrEmpty(slot.spriteName))
                {
                    slot.spriteName =  icon;
                    stack.value = 0;
                    addExtra = true;

                    UISprite sprite = stack.foregroundWidget.GetComponent<UISprite>();
                    // The stack bar's colour is looked up by the icon name; a green MainColor
                    // selects the greenStack sprite, and any other colour selects redStack. If no
                    // colour is found, the icon is placed but the bar sprite is left unchanged.
                    ColorConfig statusColorconf = _colorManager.GetColorByName(icon);
                    if(statusColorconf == null)
                    {
                        LoggingManager.LogError("CharacterStatusEffect: No color found for the status effect " + icon);
                        break;
                    }

                    bool isGreenStack = statusColorconf.MainColor == Color.green;
                    sprite.spriteName = isGreenStack ? greenStack : redStack;
                    break;
                }
                
                if(slot.spriteName == icon)
                {
                    // For example, with ProgressBarSteps 0.25, three shown effects with the same
                    // icon fill one slot and raise its bar from 0 to 0.5.
                    stack.value =  stack.value + ProgressBarSteps;
                    addExtra = true;
                    break;
                }
                
            }
        }
        // The extra marker shows only when at least one effect qualified but none was placed or
        // stacked into a slot.
        statusExtra.gameObject.SetActive (maxStatus > 0 && !addExtra);
    }
    
    void ClearStatusEffects()
    {
        for(int i = 0, cnt = statusIcons.Length; i < cnt; ++i) {
            UISprite slot = statusIcons[i];
            UIProgressBar stack = statusStack[i];
            
            slot.spriteName =  string.Empty;
            stack.value = 0;
        }
        statusExtra.gameObject.SetActive (false);
    }

    public void OnClickStatusEffect()
    {
        // if the status is valid target
        if (_isUsed && _isValidTarget) {
            // send the onEnemyClick event; we pass the id of the target as param
            _eventManager.TriggerEvent(new ObjectEvent(BattleUIController.EnemyClickEventName, _combatantId));
        }
    }
    
    /// <summary>
    /// Unlike a tap, a hold is sent whenever the widget is attached, whether or not the combatant
    /// is currently a valid target.
    /// </summary>
    public void OnTapAndHold()
    {
        if (_isUsed) {
            _eventManager.TriggerEvent(new ObjectEvent(BattleUIController.EnemyTapAndHoldEventName, _combatantId));
        }
    }
}
