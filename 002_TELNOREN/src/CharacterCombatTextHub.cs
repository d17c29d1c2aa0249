/*
 * Turns one combatant's health and shield changes and ability results into floating combat text,
 * shown one entry at a time. AttachToCombatant records the starting health and shields, finds the
 * CombatTextPlayer on the model and subscribes to damage, shield, cinematic and ShowTextEffects
 * events. DetachFromCombatant undoes that and expects AttachToCombatant to have run first.
 * HandleEvent filters events by combatant ID and routes them to the Show and On methods, which all
 * end in QueueTextEffect. Entries come from a pool and wait in a first-in, first-out queue. Update
 * releases them spaced by the configured delay and returns each to the pool after display.
 */
using System.Collections.Generic;
using System;



public class CharacterCombatTextHub : UnityEngine.MonoBehaviour, IEventListener, BattleUIController.ICombatHudElement
{
    /// <summary>
    /// Event name for which HandleEvent expects a CharacterCombatTextEventData payload; a payload
    /// of any other type is ignored.
    /// </summary>
    public static readonly string ShowTextEffects = "ShowTextEffects";
    /// <summary>
    /// Payload for ShowTextEffects: the target combatant's ID and the per-target ability results
    /// that ShowTextEffectResults turns into text.
    /// </summary>
    public class CharacterCombatTextEventData
    {
        public String CombatantID;
        public List<CombatantExecutionResultSnapshot> TextEffectData;
    }

    /// <summary>
    /// One queued piece of combat text, recycled through the pool. QueueTextEffect overwrites every
    /// field on reuse, so Clear only needs to drop the string references.
    /// </summary>
    public class TextEffectData
    {
        public string text;
        public string colorConfigName;
        public CombatTextPlayer.CombatTextBehavior behavior;
        public string iconSpriteName;
        public float animationSpeed;
        public float offset;
        public float scale;

        /// <summary>
        /// When true, Update shows this entry in the same pass as the one before it instead of
        /// waiting out the configured delay.
        /// </summary>
        public bool goWithPrevious;

        public void Clear()
        {
            text = null;
            iconSpriteName = null;
        }
    }

    /// <summary>
    /// Set from the model in AttachToCombatant and nulled on detach. While it is null, Update still
    /// drains the queue but shows nothing.
    /// </summary>
    CombatTextPlayer _textPlayer;

    bool _isUsed;
    bool _inCinematic;
    string _combatantID;
    OptionsManager _optionsManager;
    ColorManager _colorManager;
    EventManager _eventManager;
    GlobalConfigManager _config;
    int _combatantHealth;
    int _combatantShields;
    /// <summary>
    /// Time.time of the most recent display; Update spaces entries by
    /// GlobalConfigManager.TextEffectDelay measured from this.
    /// </summary>
    float _lastTextEffectShownAt;

    CombatTextManager _textManager = new CombatTextManager();
    Queue<TextEffectData> _queue = new Queue<TextEffectData>();
    /// <summary>
    /// Pool of TextEffectData, with CreateTextEffect as its factory; Update returns entries to it
    /// after display.
    /// </summary>
    GenericPool<TextEffectData> _effectDataPool = new GenericPool<TextEffectData>(CreateTextEffect);

    /// <summary>
    /// Floater binding returned by AttachToHealthModelNode; -1 means none is bound. It keeps its
    /// value if detach finds no FloatersUIController.
    /// </summary>
    int _floaterID = -1;

    /// <summary>
    /// Stores the current health and shields as the baselines that ShowHealthChange and
    /// ShowShieldChange subtract later absolute values from, then subscribes to five events.
    /// </summary>
    public void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, UnityEngine.Transform model3D, ColorManager colorManager, float segmentsAverage)
    {
        _isUsed = true;
        _combatantID = combatant.Id;
        _combatantHealth = combatant.CurrentHealth;
        _combatantShields = combatant.Shields;
        _textPlayer = model3D.gameObject.GetComponent<CombatTextPlayer>();
        _colorManager = colorManager;
        _eventManager = eventManager;
        _config = globalConfig;

        _optionsManager = RalveRen.Instance.GetOptionsManager();

        _textManager.Setup();

        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.UpdateHealthEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.UpdateShieldEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
        _eventManager.AddListener(this, CharacterCombatTextHub.ShowTextEffects);

        // Parents this object to the model's health node and returns the floater binding id that
        // DetachFromCombatant releases.
        CombatUtils.AttachToHealthModelNode(model3D, gameObject, out _floaterID);
    }

    /// <summary>
    /// Expects a prior AttachToCombatant, because _eventManager is used without a null check and is
    /// nulled at the end. Text still waiting in the queue is discarded, not shown.
    /// </summary>
    public void DetachFromCombatant()
    {
        _textPlayer = null;
        _textManager.Teardown();
        _queue.Clear();
        _effectDataPool.Drain();

        _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.UpdateHealthEvent);
        _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.UpdateShieldEvent);
        _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
        _eventManager.DetachListener(this, CharacterCombatTextHub.ShowTextEffects);

        _eventManager = null;
        _colorManager = null;

        _isUsed = false;

        // The floater is unbound only if a FloatersUIController exists in the scene.
        if (_floaterID > -1)
        {
            FloatersUIController uicontroller = FindObjectOfType<FloatersUIController>();
            if (uicontroller != null)
            {
                uicontroller.UnbindFloater(_floaterID);
                _floaterID = -1;
            }
        }
    }

    public bool IsUsed()
    {
        return _isUsed;
    }

    public void DestroyThisObject()
    {
        Destroy(gameObject);
    }

    public string GetCombatantId()
    {
        return _combatantID;
    }

    /// <summary>
    /// Damage, shield and text events act only when their payload names this hub's combatant; the
    /// cinematic events apply to every hub. Every path returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        String evtname = evt.GetName();
        if (evtname == ChoreographyNodeApplyDamage.UpdateHealthEvent)
        {
            ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            if (data != null && data.CombatantID == _combatantID)
            {
                ShowHealthChange(data.AttackerCombatantID, data.CombatantID, data.Value);
            }
        }
        else if (evtname == ChoreographyNodeApplyDamage.UpdateShieldEvent)
        {
            ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            if (data != null && data.CombatantID == _combatantID)
            {
                ShowShieldChange(data.Value);
            }
        }
        else if (evtname == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            _inCinematic = true;
            SetVisible(false, true);
        }
        else if (evtname == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            _inCinematic = false;
            SetVisible(true);
        }
        else if (evtname == CharacterCombatTextHub.ShowTextEffects)
        {
            CharacterCombatTextEventData data = evt.GetData() as CharacterCombatTextEventData;
            if (data != null && data.CombatantID == _combatantID)
                ShowTextEffectResults(data.TextEffectData);
        }

        return false;
    }

    void SetVisible(bool visible, bool force = false)
    {
        Helpers.Unused(_inCinematic);
    }

    /// <summary>
    /// Works from the change against the last known health. For example, 100 then 70 gives delta
    /// -30, shown as 30 floating down. Damage is coloured by attacker-defender matchup severity and
    /// gets an extra label; any gain switches to the Heal colour with no label. A repeated value
    /// gives delta 0 and queues nothing.
    /// </summary>
    void ShowHealthChange(String attacker, string defender, int healthValue)
    {
        int delta = healthValue - _combatantHealth;
        // The baseline is updated before the zero check, so the next event compares against this
        // value.
        _combatantHealth = healthValue;

        if (delta != 0)
        {
            String text = UnityEngine.Mathf.Abs(delta).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
            CombatTextPlayer.CombatTextBehavior behavior = (delta > 0) ? CombatTextPlayer.CombatTextBehavior.FloatUp : CombatTextPlayer.CombatTextBehavior.FloatDown;
            string colorConfigName = "HitNormal";

            string additionalText = null;
            CombatUtils.AttackSeverity attSev = CombatUtils.GetMatchupAttackSeverity(attacker, defender);
            switch (attSev)
            {
                case CombatUtils.AttackSeverity.Strong:
                    colorConfigName = "HitStrong";
                    additionalText = "tf_heavy_hit";
                    break;
                case CombatUtils.AttackSeverity.Weak:
                    colorConfigName = "HitWeak";
                    additionalText = "tf_weak_hit";
                    break;
            }

            // Comes after the severity switch so that a heal never carries a strong or weak hit
            // label.
            if (delta > 0)
            {
                colorConfigName = "Heal";
                additionalText = null;
            }

            QueueTextEffect(text, colorConfigName, behavior, 1.0f, null, offset: 0.0f, scale: 1.1f);
            if (!String.IsNullOrEmpty(additionalText))
            {
                // goWithPrevious makes the label appear in the same Update pass as the number,
                // drawn 35 below it at half scale.
                QueueTextEffect(additionalText, "Miss", behavior, 1.0f, null, offset: -35.0f, scale: 0.5f, goWithPrevious: true);
            }
        }
    }

    /// <summary>
    /// Same pattern as ShowHealthChange, without severity. The stored baseline is clamped at zero
    /// but the delta uses the raw value, so 10 then -5 shows 15 floating down and stores 0.
    /// </summary>
    void ShowShieldChange(int shieldValue)
    {
        int delta = shieldValue - _combatantShields;
        _combatantShields = UnityEngine.Mathf.Max(0, shieldValue);

        if (delta != 0)
        {
            String text = UnityEngine.Mathf.Abs(delta).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
            String colorConfigName = (delta > 0) ? "ShieldsUp" : "ShieldsDown";
            CombatTextPlayer.CombatTextBehavior behavior = (delta > 0) ? CombatTextPlayer.CombatTextBehavior.FloatUp : CombatTextPlayer.CombatTextBehavior.FloatDown;

            QueueTextEffect(text, colorConfigName, behavior, 1.0f, null, offset: 0.0f, scale: 1.1f);
        }
    }
    /// <summary>
    /// Only the five listed result types produce text; any other type in the list is skipped.
    /// Entries are queued in list order.
    /// </summary>
    void ShowTextEffectResults(List<CombatantExecutionResultSnapshot> snapshots)
    {
        for (int i=0; i<snapshots.Count; i++)
        {
            CombatantExecutionResultSnapshot snapshot = snapshots[i];

            //  Specialized Message Formats
            switch (snapshot.ExecutionResult)
            {
                case AbilityExecutionResultType.Hit:                    OnHit(snapshot); break;
                case AbilityExecutionResultType.CriticalHit:            OnCriticalHit(snapshot); break;
                case AbilityExecutionResultType.PositiveImmune:         OnPositiveImmune(snapshot); break;
                case AbilityExecutionResultType.NegativeImmune:         OnNegativeImmune(snapshot); break;
                case AbilityExecutionResultType.Miss:                   OnMissed(snapshot); break;
            }
        }
    }

    /// <summary>
    /// A plain hit shows text only when the snapshot supplies choreography text. It uses the
    /// snapshot's own colour and shakes 40 above the number.
    /// </summary>
    void OnHit(CombatantExecutionResultSnapshot snapshot)
    {
        if (!String.IsNullOrEmpty(snapshot.ChoreographyText))
        {
            QueueTextEffect(snapshot.ChoreographyText, snapshot.ChoreographyTextColorConfigName, CombatTextPlayer.CombatTextBehavior.Shake, 1.0f, null, offset: 40.0f, scale: 0.75f);
        }
    }

    /// <summary>
    /// Damage crits float down in the Miss colour and others float up in the Heal colour.
    /// goWithPrevious shows the label together with whichever entry was queued just before it.
    /// </summary>
    void OnCriticalHit(CombatantExecutionResultSnapshot snapshot)
    {
        bool isDamage = snapshot.AbilityType == "DamageCombatAbility";

        CombatTextPlayer.CombatTextBehavior behavior = (isDamage) ? CombatTextPlayer.CombatTextBehavior.FloatDown : CombatTextPlayer.CombatTextBehavior.FloatUp;
        String colorConfigName = (isDamage) ? "Miss" : "Heal";

        QueueTextEffect("tf_critical_hit", colorConfigName, behavior, 1.0f, null, offset: 40.0f, scale: 0.75f, goWithPrevious: true);
    }

    /// <summary>
    /// Miss text appears only for root abilities or damage abilities, using the miss behaviour from
    /// config.
    /// </summary>
    void OnMissed(CombatantExecutionResultSnapshot snapshot)
    {
        bool isDamage = snapshot.AbilityType == "DamageCombatAbility";
        if (snapshot.isRootAbility || isDamage)
        {
            CombatTextPlayer.CombatTextBehavior behavior = _config.missTextBehavior;
            QueueTextEffect("tf_miss", "Miss", behavior, 1.0f, null, offset: 40.0f, scale: 0.75f);
        }
    }

    /// <summary>
    /// Positive and negative immunity share the same text and behaviour and differ only in colour
    /// config name.
    /// </summary>
    void OnPositiveImmune(CombatantExecutionResultSnapshot snapshot)
    {
        CombatTextPlayer.CombatTextBehavior behavior = _config.immuneTextBehavior;
        QueueTextEffect("tf_immune", "PositiveImmune", behavior, 1.0f, null, offset: 40.0f, scale: 0.75f);
    }

    void OnNegativeImmune(CombatantExecutionResultSnapshot snapshot)
    {
        CombatTextPlayer.CombatTextBehavior behavior = _config.immuneTextBehavior;
        QueueTextEffect("tf_immune", "NegativeImmune", behavior, 1.0f, null, offset: 40.0f, scale: 0.75f);
    }

    /// <summary>
    /// Shows the head entry once more than TextEffectDelay seconds have passed since the last
    /// display, then keeps going while the following entries are marked goWithPrevious. Example
    /// with delay 0.3 and last display at 10.0: at 10.2 nothing shows. At 10.4 the head shows, the
    /// timestamp becomes 10.4 and a following ungrouped entry waits. A goWithPrevious entry at the
    /// head shows at once.
    /// </summary>
    void Update()
    {
        if (_queue.Count > 0)
        {
            float timeNow = UnityEngine.Time.time;
            while (_queue.Count > 0 && (_lastTextEffectShownAt + _config.TextEffectDelay < timeNow || _queue.Peek().goWithPrevious))
            {
                _lastTextEffectShownAt = timeNow;
                TextEffectData data = _queue.Dequeue();
                if (_textPlayer != null)
                {
                    // If the stored animation-speed option differs from the normal combat speed,
                    // the fast text multiplier is used. Without options or config the multiplier
                    // stays 1.
                    float speedupMod = 1.0f;
                    if (_optionsManager != null && _config != null)
                    {
                        if (_config.combatAnimationSpeedNormal != _optionsManager.GetFloat(OptionsManager.AnimationSpeedKey, _config.combatAnimationSpeedNormal))
                            speedupMod = _config.combatTextAnimationSpeedFast;
                        else
                            speedupMod = _config.combatTextAnimationSpeedNormal;
                    }

                    _textPlayer.ShowCombatText(_textManager, data.text, data.colorConfigName, _colorManager, data.behavior, false, data.animationSpeed * speedupMod, data.iconSpriteName, data.offset, data.scale);
                }
                // Every dequeued entry returns to the pool whether or not it was shown.
                data.Clear();
                _effectDataPool.PutObject(data);
            }
        }
    }

    /// <summary>
    /// Shared entry point for every Show and On method; callers that omit them get scale 0.45 and
    /// offset 0. It only enqueues the entry; Update does the display.
    /// </summary>
    public void QueueTextEffect(string text, string colorConfigName, CombatTextPlayer.CombatTextBehavior behavior, float animationSpeed, string spriteName, float offset=0.0f, float scale = 0.45f, bool goWithPrevious = false)
    {
        TextEffectData data = _effectDataPool.GetObject();
        data.text = text;
        data.colorConfigName = colorConfigName;
        data.behavior = behavior;
        data.animationSpeed = animationSpeed;
        data.iconSpriteName = spriteName;
        data.offset = offset;
        data.scale = scale;
        data.goWithPrevious = goWithPrevious;
        _queue.Enqueue(data);
    }

    /// <summary>
    /// Factory passed to the pool's constructor.
    /// </summary>
    static TextEffectData CreateTextEffect()
    {
        return new TextEffectData();
    }

}
