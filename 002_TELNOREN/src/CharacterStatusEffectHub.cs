/*
 * A single shared panel listing the passive effects of whichever combatant begins its turn, with a
 * popup describing an effect on tap and hold. Setup stores the managers and registers for eight
 * events, and it must run before any turn starts, since AttachToCombatant and ClearStatusEffects
 * use the config, battle model, localization and skill controller it stores. On each turn start,
 * AttachToCombatant builds a MoveExecutionInfo for the combatant, asks it for its passive list and
 * fills icon slots up to statusIcons.Length. Teardown reverses Setup and hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;


public class CharacterStatusEffectHub : MonoBehaviour , IEventListener {
    public UIButton[] statusIcons;
    public string greenStack;
    public string redStack;
    public float ProgressBarSteps;
    public UISprite statusExtra;
    public bool IsPassive;

    private EventManager _eventManager;
    private BattleModel _battleModel;
    private GlobalConfigManager _config;
    private LocalizationManager _loc;
    
    private string _combatantId;
    private bool _inCinematic = false;
    private bool _isDead = false;
    private HeroSkillTreeController _skillController;

    public UIWidget Popup;
    public UILabel PopupTitle;
    public UILabel PopupDescription;
    

    public string CombatantId { get { return _combatantId; } } 

    protected void Awake() {
        SetVisible (false, true);
    }
    

    /// <summary>
    /// Only the dead check applies here; there is no used flag, so any unforced call on a living
    /// combatant fades the panel.
    /// </summary>
    protected void SetVisible(bool visible, bool force = false) {
        if (!_isDead || force) {
            float toValue = visible ? 1.0f : 0.0f;
            TweenAlpha.Begin(gameObject, force ? -1 : 0.14f, toValue);
        }
    }

    /// <summary>
    /// Borrows the move-history and combatant lists from CombatUtils and hands both back with the
    /// matching Put calls once the passive list has been read. The combatant fills the roles of
    /// actor, instigator, owner and priority target, and the target list is filled with the current
    /// combatants.
    /// </summary>
    public void AttachToCombatant(CombatantInstance combatant) {
        _combatantId = combatant.Id;

        ClearStatusEffects();

        // Get status effects
        List<MoveHistory> history = CombatUtils.GetMoveHistoryList();
        List<CombatantInstance> combatantList = CombatUtils.GetCombatantList();
        _battleModel.GetCurrentCombatants(combatantList);

        MoveExecutionInfo info = new MoveExecutionInfo();

        info.actor = combatant;
        info.executionType = MoveExecutionType.None;
        info.history = history;
        info.instigator = combatant;
        info.owner = combatant;
        info.priorityTarget = combatant;
        info.targetList = combatantList;

        SetStatusEffects(combatant.GetPassiveList(info), combatant);

        CombatUtils.PutMoveHistoryList(history);
        CombatUtils.PutCombatantList(combatantList);

        _isDead = false;
        SetVisible (true);
    }

    public void Setup(EventManager eventManager, BattleModel battleModel, GlobalConfigManager globalConfig, LocalizationManager loc, HeroSkillTreeController skillController) {
        _battleModel = battleModel;

        _eventManager = eventManager;
        _eventManager.AddListener(this, BattleManager.CombatStatusSetEvent);
        _eventManager.AddListener(this, BattleManager.CombatantBeginsTurnEventName);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
        _eventManager.AddListener (this, BattleManager.ValidSelectionEvent);
        _eventManager.AddListener (this, BattleManager.InvalidSelectionEvent);

        _config = globalConfig;
        _loc = loc;
        _skillController = skillController;

        ClearStatusEffects();
    }

    public void Teardown() {
        _battleModel = null;

        if(_eventManager != null)
        {
            _eventManager.DetachListener(this, BattleManager.CombatStatusSetEvent);
            _eventManager.DetachListener(this, BattleManager.CombatantBeginsTurnEventName);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
            _eventManager.DetachListener (this, BattleManager.ValidSelectionEvent);
            _eventManager.DetachListener (this, BattleManager.InvalidSelectionEvent);
            _eventManager = null;
        }
        ClearStatusEffects();

        SetVisible(false, true);
    }
    
    public bool HandleEvent(IEvent evt) {
        string EName = evt.GetName();
        // The turn-start event carries no id filter: every new turn re-points the panel at the
        // acting combatant and hides any open popup.
        if (EName == BattleManager.CombatantBeginsTurnEventName)
        {
            CombatantInstance combatant = evt.GetData () as CombatantInstance;
            Popup.gameObject.SetActive( false );
            AttachToCombatant (combatant);
            SetVisible (true);
        }
        else if(EName == ChoreographyNodeApplyDamage.CharacterDiedEvent) {

            var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;

            if(data.CombatantID == _combatantId) {

                SetVisible(false, _inCinematic);

                Popup.gameObject.SetActive( false );
                
                _isDead = true;
            }
        }
        else if(EName == ChoreographyNodeApplyDamage.CharacterRevivedEvent) {

            var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;

            if(data.CombatantID == _combatantId) {
                _isDead = false;
                if (!_inCinematic) {
                    SetVisible (true);
                }
            }
        }
        else if (EName == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            _inCinematic = true;
            SetVisible(false, true);
            Popup.gameObject.SetActive( false );
        }
        else if(EName == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            // Ending a cinematic does not show the panel again; it reappears at the next turn
            // start or invalid selection.
            _inCinematic = false;
        }
        else if (evt.GetName() == BattleManager.ValidSelectionEvent) {
            // A valid selection hides the panel, and an invalid one shows it again, subject to the
            // dead check.
            SetVisible(false);
        }
        else if (evt.GetName() == BattleManager.InvalidSelectionEvent) {
            SetVisible(true);
        }
        
        return false;
    }
    
    void ClearStatusEffects()
    {
        for(int i = 0, cnt = statusIcons.Length; i < cnt; ++i) {
            UIButton icon = statusIcons[i];
            
            icon.GetComponent<SmartUITexture>().SetTextureName(null);
            icon.gameObject.SetActive(false);

            // Remove tap and hold
            HoldButtonElement tapAndHold = icon.GetComponent<HoldButtonElement>();
            if (tapAndHold != null)
            {
                // Re-registers the hold element with every callback null, so the closures that
                // captured the previous effect's name and description are dropped.
                tapAndHold.RegisterHoldCallback(_config.touchHoldTime, null, null, null, null);
            }
        }

        if (statusExtra != null)
        {
            statusExtra.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Walks the list backwards, and slotIndex only advances for effects that are shown. For
    /// example, with 3 slots and 5 displayable effects, the first 3 fill the slots and the 4th
    /// turns on statusExtra and ends the loop, so the 5th is never examined.
    /// </summary>
    void SetStatusEffects(List<MoveInstance> statusEffects, CombatantInstance combatant)
    {
        int slotIndex = 0;
        for(int i = 0, cnt = statusEffects.Count; i < cnt; ++i)
        {
            MoveInstance effect = statusEffects[statusEffects.Count - i - 1];

            // Skip effects that don't display an icon
            if(!effect.ShouldDisplayStatusEffectIcon())
                continue;
          
            string icon = effect.Icon;
            if(string.IsNullOrEmpty(icon))
            {
                LoggingManager.LogError("CharacterStatusEffectHub: No icon specified for the  " + effect.GetName());
                continue;
            }

			if (slotIndex < statusIcons.Length) {
                statusIcons[slotIndex].GetComponent<SmartUITexture>().SetTextureName(icon);
                statusIcons[slotIndex].gameObject.SetActive(true);

                // The description is built from the effect's move data for this combatant, and the
                // name is passed through localization before being captured by the popup
                // callbacks.
                string statusEffectDesc = _skillController.GetPanelDescription (_loc, combatant, effect.MoveData);
                UpdateTapAndHoldButton(statusIcons[slotIndex].gameObject, _loc.T(effect.GetName()), statusEffectDesc);
			} else {
				if (statusExtra != null) {
					statusExtra.gameObject.SetActive (true);
				}
				break;
			}

            slotIndex++;
        }
    }

    void UpdateTapAndHoldButton(GameObject statusEffectGob, string statusEffectName, string statusEffectDescription)
    {
        // Adds a hold element if the icon has none, so each icon can open the popup.
        HoldButtonElement holdButtonElement = NGUITools.AddMissingComponent<HoldButtonElement>(statusEffectGob);
        if (holdButtonElement != null)
        {
            HoldButtonElement.HoldCallback handleTapAndHold = (object p) => 
            {
                Popup.gameObject.SetActive(true);
                PopupTitle.text = statusEffectName;
                PopupDescription.text = statusEffectDescription;
            };

            HoldButtonElement.HoldCallback handleTap = (object p) => Popup.gameObject.SetActive(false);

            // Passes a hold time of 0; the hold callback fills and shows the popup, and both later
            // callback slots hide it.
            holdButtonElement.RegisterHoldCallback(0, null, handleTapAndHold, handleTap, handleTap);
        }
    } 
}
