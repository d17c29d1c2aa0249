/*
 * Builds the tree of FTUE steps from JSON tuning data and defines what each kind of step does when
 * it runs; the DEBUG symbol is defined for this file only. CreateStep reads an entry's Action
 * value, creates the matching step class and calls Load, which reads the shared fields, builds any
 * Children entries by calling CreateStep again, and then calls OnLoad for the subclass's own keys.
 * At run time PerformStep stores the caller's completion callback, runs the subclass's
 * OnPerformStep (which calls OnFinished to fire that callback, or for cutscenes waits for a close
 * event), and only afterwards records seen flags. Steps link to later steps by queuing
 * TriggerFTUEEvent events that carry a trigger name.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Factory class to create FTUESteps.
/// Holds a list of FTUEAction->FTUEStep.
/// </summary>
public static class FTUEStepFactory
{
    /// <summary>
    /// JSON key that selects the step class in CreateStep; the ValidateEnum attribute on
    /// BaseFTUEStep checks the same key.
    /// </summary>
    const string Field_Action = "Action";

    /// <summary>
    /// Converts the entry's Action value to FTUEAction, news up the class for that case and loads
    /// it, so an entry such as {"Action":"Popup","Title":...} becomes a PopupFTUEStep. The step
    /// classes below are nested without an access modifier, so they are private, and other code
    /// sees them only through FTUEStep.
    /// </summary>
    public static FTUEStep CreateStep(Json.Value v)
    {
        FTUEStep ret = null;
        FTUEAction action = Json.Converter.AsEnum<FTUEAction>(v[Field_Action]);
        switch (action)
        {
            case FTUEAction.Empty:          ret = new EmptyFTUEStep(); break;
            case FTUEAction.Cutscene:       ret = new CutsceneFTUEStep(); break;
            case FTUEAction.Popup:          ret = new PopupFTUEStep(); break;
            case FTUEAction.EnterBattle:    ret = new EnterBattleFTUEStep(); break;
            case FTUEAction.SwitchToState:  ret = new SwitchToStateFTUEStep(); break;
            case FTUEAction.Highlight:      ret = new HighlightFTUEStep(); break;
            case FTUEAction.ImportantPopup: ret = new ImportantPopupFTUEStep(); break;
            case FTUEAction.ImportantFTUEPopup: ret = new ImportantFTUEPopupFTUEStep(); break;
            case FTUEAction.NodeActivated:  ret = new NodeActivatedFTUEStep(); break;
            default: DebugUtils.Assert(false, "Invalid FTUEAction"); break;
        }

        // Load recurses through CreateStep for child entries, so the whole subtree is built before
        // this call returns.
        ret.Load(v);
        return ret;
    }

    #region FTUE Step helpers

    /// <summary>
    /// Base FTUE Step class.
    /// </summary>
    [DataSource("FTUEStep", "Data/Tuning/FTUE.txt", "SeenFlag")]
    [ValidateBoolean("MarkAsSeen", false)]
    [ValidateEnum(typeof(FTUEAction), Field_Action, false)]
    [ValidationJsonFactoryExplicit(typeof(FTUEValidationFactoryWrapper))]
    abstract class BaseFTUEStep : FTUEStep
    {
        #region jsonfields
        /// <summary>
        /// Keys shared by every step kind; the flag lists are single strings split on semicolons in
        /// Load.
        /// </summary>
        const string Field_Trigger = "Trigger";
        const string Field_SeenFlag = "SeenFlag";
        const string Field_TempSeenFlag = "TempSeenFlag";
        const string Field_NotSeenFlag = "NotSeenFlag";
        const string Field_RequiredSeenFlag = "RequiredSeenFlag";
        const string Field_MarkAsSeen = "MarkAsSeen";
        const string Field_Children = "Children";
        #endregion

        string _trigger;
        string _seenFlag;
        string _tempSeenFlag;
        /// <summary>
        /// Stays null when the JSON value is empty; FTUEManager's filter checks for null or zero
        /// length before testing these lists.
        /// </summary>
        string[] _notSeenFlag;
        string[] _requiredSeenFlag;
        /// <summary>
        /// Child steps, or null when the entry has no Children; FTUEManager only looks at them once
        /// this step's seen flag or temp seen flag is set.
        /// </summary>
        List<FTUEStep> _steps;
        /// <summary>
        /// Load reads this with true as the fallback value, and PerformStep records neither seen
        /// flag when it is false.
        /// </summary>
        bool _markAsSeen;
        /// <summary>
        /// Completion callback for the current run; each PerformStep call replaces it, and
        /// OnFinished invokes it.
        /// </summary>
        Action _onCompletion;

        /// <summary>
        /// Each subclass returns the FTUEAction that CreateStep mapped to it.
        /// </summary>
        public abstract FTUEAction Action { get; }

        protected BaseFTUEStep()
        {
        }

        public string Trigger {
            get { return _trigger; }
        }

        public string SeenFlag {
            get { return _seenFlag; }
        }

        public string TempSeenFlag {
            get { return _tempSeenFlag; }
        }
        
        public string[] NotSeenFlag {
            get { return _notSeenFlag; }
        }

        public string[] RequiredSeenFlag
        {
            get { return _requiredSeenFlag; }
        }

        public bool MarkAsSeen {
            get { return _markAsSeen; }
        }

        /// <summary>
        /// In FTUEManager the completion callback removes this step from the active list and
        /// performs the next one. Every step kind except CutsceneFTUEStep calls OnFinished inside
        /// OnPerformStep, so with those the next step runs, nested inside this call, before the
        /// seen flags below are marked.
        /// </summary>
        public void PerformStep(RalveRen app, object param, Action onCompletion)
        {
            _onCompletion = () =>
            {
                onCompletion();
            };

            OnPerformStep(app, param);

            if (_markAsSeen && !string.IsNullOrEmpty(_seenFlag))
            {
                Action<Json.Value> successAction =  (Json.Value successResult) => {
                    PlayerPrefs.SetString(FTUEManager.ResendFTUEFlag, string.Empty);
                };

                // When TryMarkAsSeen returns true, the flag name is saved in PlayerPrefs under
                // ResendFTUEFlag so FTUEManager.TryResendMarkAsSeenFlag can send it again later;
                // the success action clears that saved name.
                if (app.GetProfile().ProfileData.TryMarkAsSeen(_seenFlag, app.GetTrackingManager(), successAction) == true)
                {
                    PlayerPrefs.SetString(FTUEManager.ResendFTUEFlag, _seenFlag);
                }

                // The compare ignores case, so a SeenFlag of "ftueend" in the data also counts.
                // Completion is tracked only when this step actually marks its seen flag.
                if (_seenFlag.Equals(FTUESeenFlags.FTUEEnd, StringComparison.InvariantCultureIgnoreCase))
                {
                    app.GetTrackingManager().TrackFTUEComplete();
                }
            }

            // The temp seen flag is marked with no callbacks and is not saved for resending;
            // FTUEManager still treats a step as seen when either flag is set.
            if (_markAsSeen && !string.IsNullOrEmpty(_tempSeenFlag))
            {
                app.GetProfile().ProfileData.TryMarkAsTempSeen(_tempSeenFlag, app.GetTrackingManager());
            }
        }

        /// <summary>
        /// Keys missing from the entry come back as whatever AsString yields for an absent value,
        /// and string.IsNullOrEmpty handles both null and empty.
        /// </summary>
        public void Load(Json.Value v)
        {
            _trigger = v[Field_Trigger].AsString;
            _seenFlag = v[Field_SeenFlag].AsString;
            _tempSeenFlag = v[Field_TempSeenFlag].AsString;

            string notSeenFlagValue = v[Field_NotSeenFlag].AsString;
            // A value such as "FlagA;FlagB" becomes the two-element array {"FlagA","FlagB"}.
            if (!string.IsNullOrEmpty(notSeenFlagValue))
                _notSeenFlag = notSeenFlagValue.Split(';');

            string requiredSeenFlagValue = v[Field_RequiredSeenFlag].AsString;
            if (!string.IsNullOrEmpty(requiredSeenFlagValue))
                _requiredSeenFlag = requiredSeenFlagValue.Split(';');

            _markAsSeen = Json.Converter.AsBoolean(v[Field_MarkAsSeen], true);

            _steps = null;
            Json.Value childrenValue = v[Field_Children];
            // Each child is a full step entry with its own Action, so children can be any step
            // kind and can nest further.
            if (!childrenValue.IsEmpty)
            {
                _steps = new List<FTUEStep>(childrenValue.Size);
                childrenValue.ForeachArray((index, child) =>
                {
                    _steps.Add(FTUEStepFactory.CreateStep(child));
                });
            }

			// Runs last, so subclass OnLoad code can rely on the shared fields already being set.
			OnLoad(v);
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, or null when there are no children.
        /// </summary>
        public List<FTUEStep> GetChildSteps()
        {
            return _steps;
        }

        /// <summary>
        /// Default match is exact string equality with the Trigger key and ignores param;
        /// NodeActivatedFTUEStep overrides this.
        /// </summary>
        public virtual bool IsTriggered(string trigger, object param)
        {
            return trigger == Trigger;
        }

        protected virtual void OnPerformStep(RalveRen app, object param)
        {
        }

        protected virtual void OnLoad(Json.Value v)
        {
        }

        /// <summary>
        /// Only valid during or after PerformStep; before that _onCompletion is null and invoking
        /// it throws NullReferenceException.
        /// </summary>
        protected virtual void OnFinished()
        {
            _onCompletion();
        }
    }

    /// <summary>
    /// Base FTUE step. Not for serialization
    /// </summary>
    class BasePopupFTUEObject
    {
        #region jsonfields
        /// <summary>
        /// These keys are read from the same JSON object as the owning step, which is how
        /// ImportantFTUEPopupFTUEStep, HighlightFTUEStep and NodeActivatedFTUEStep share popup
        /// settings.
        /// </summary>
        protected const string Field_Description = "Description";
        protected const string Field_AnchorPoint = "AnchorPoint";
        protected const string Field_Layer = "Layer";
        #endregion

        protected string _description;
        /// <summary>
        /// Left at the enum's default (zero) value when AnchorPoint is absent.
        /// </summary>
        protected UIWidget.Pivot _anchor;
        /// <summary>
        /// Used when the entry has no Layer key.
        /// </summary>
        protected UILayerEnums _layer = UILayerEnums.ConfirmationLayer;

        public BasePopupFTUEObject()
        {
        }

        public void OnLoadPopupData(Json.Value v)
        {
            _description = v[Field_Description].AsString;

            string anchor = v[Field_AnchorPoint].AsString;
            if (!string.IsNullOrEmpty(anchor))
            {
                // Enum.Parse is case-sensitive and throws on an unknown name, which aborts loading
                // of this step and of the rest of the file.
                _anchor = (UIWidget.Pivot)Enum.Parse(typeof(UIWidget.Pivot), anchor);
            }

            string layer = v[Field_Layer].AsString;
            if (!string.IsNullOrEmpty(layer))
            {
                _layer = (UILayerEnums)Enum.Parse(typeof(UILayerEnums), layer);
            }
        }

        /// <summary>
        /// Does nothing when Description is empty; otherwise the description is a localization key
        /// translated through T before it is shown.
        /// </summary>
        public void ShowPopup(RalveRen app)
        {
            if (!string.IsNullOrEmpty(_description))
            {
                string localizedDescription = app.GetLocalizationManager().T(_description);
                ImportantFTUEUIController.Show(localizedDescription, _anchor, _layer);
            }
        }
    }

    #endregion

    #region FTUE Step data classes

    /// <summary>
    /// FTUE Empty Step that does nothing, used as a container of other FTUE steps
    /// </summary>
    class EmptyFTUEStep : BaseFTUEStep
    {

        #region jsonfields
        const string Field_FTUEEventOnComplete = "FTUEEventOnComplete";
        #endregion

        string _ftueEventOnComplete;

        public EmptyFTUEStep()
        {
        }

        public override FTUEAction Action  
        {
            get { return FTUEAction.Empty; }
        }

        public string FTUEEventOnComplete
        {
            get { return _ftueEventOnComplete; }
        }
        
        /// <summary>
        /// The completion trigger is put on the event queue rather than handled at once, so
        /// FTUEManager.HandleEvent picks it up later. The close-popup event is fired right away, so
        /// an empty step also clears an open important FTUE popup.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            // queue FTUE event
            if (!string.IsNullOrEmpty(FTUEEventOnComplete))
            {
                app.GetEventManager().QueueEvent(new ObjectEvent(FTUEManager.TriggerFTUEEventName, FTUEEventOnComplete));
            }
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(ImportantFTUEUIController.CloseImportantFTUEPopup, null));
            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {
            _ftueEventOnComplete = v[Field_FTUEEventOnComplete].AsString;
        }
    }

    /// <summary>
    /// FTUE step that displays a cutscene and waits for the cutscene to completely end before proceeding
    /// </summary>
    class CutsceneFTUEStep : BaseFTUEStep, IEventListener
    {
        #region jsonfields
        const string Field_Cutscene = "Cutscene";
        const string Field_FTUEEventOnComplete = "FTUEEventOnComplete";
        #endregion

        string _cutscene;
        string _ftueEventOnComplete;

        /// <summary>
        /// Non-null only while waiting for the cutscene to close; HandleEvent ignores events when
        /// it is null.
        /// </summary>
        RalveRen _app;

        public CutsceneFTUEStep()
        {
        }

        public string Cutscene
        {
            get { return _cutscene; }
        }

        string FTUEEventOnComplete
        {
            get { return _ftueEventOnComplete; }
        }

        public override FTUEAction Action
        {
            get { return FTUEAction.Cutscene; }
        }

        protected override void OnPerformStep(RalveRen app, object param)
        {
            _app = app;
            // The listener is registered before the cutscene starts so a close event raised during
            // playback is caught; the PlayCutscene callback is empty, and the close event alone
            // ends the step.
            _app.GetEventManager().AddListener(this, CutsceneManager.ClosedCutsceneEventName);

            app.GetCutsceneManager().PlayCutscene(_cutscene, () =>
            {
            });
        }

        /// <summary>
        /// Any ClosedCutsceneEventName event while waiting ends the step; the closed cutscene is
        /// not compared with _cutscene. Clearing _app afterwards makes later close events no-ops
        /// until the step runs again.
        /// </summary>
        public bool HandleEvent(IEvent e)
        {
            if (_app != null && e.GetName() == CutsceneManager.ClosedCutsceneEventName)
            {
                if (!string.IsNullOrEmpty(FTUEEventOnComplete))
                {
                    _app.GetEventManager().QueueEvent(new ObjectEvent(FTUEManager.TriggerFTUEEventName, FTUEEventOnComplete));
                }
                OnFinished();
                _app.GetEventManager().DetachListener(this, CutsceneManager.ClosedCutsceneEventName);
                _app = null;
            }
            return false;
        }

        protected override void OnLoad(Json.Value v)
        {
            _cutscene = v[Field_Cutscene].AsString;
            _ftueEventOnComplete = v[Field_FTUEEventOnComplete].AsString; ;
        }
    }


    /// <summary>
    /// FTUE step that displays a popup and continues when the popup is closed
    /// </summary>
    class PopupFTUEStep : BaseFTUEStep
    {
        #region jsonfields
        const string Field_Title = "Title";
        const string Field_Description = "Description";
        #endregion

        string _title;
        string _description;

        public PopupFTUEStep()
        {
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public override FTUEAction Action
        {
            get { return FTUEAction.Popup; }
        }
        
        /// <summary>
        /// Title and description are localization keys. OnFinished is called right after the popup
        /// is queued, so the next active step starts without waiting for the popup to be dismissed.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            string localizedTitle = app.GetLocalizationManager().T(_title);
            string localizedDescription = app.GetLocalizationManager().T(_description);

            Helpers.QueueBasicPopup(localizedTitle, localizedDescription);
            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {
            _title = v[Field_Title].AsString;
            _description = v[Field_Description].AsString;
        }
    }

    /// <summary>
    /// FTUE step that displays an important looking popup which must be manually dismissed
    /// </summary>
    class ImportantPopupFTUEStep : BaseFTUEStep
    {
        #region jsonfields
        const string Field_Title = "Title";
        const string Field_Description = "Description";
        const string Field_OkButton = "OkButton";
        #endregion

        string _title;
        string _description;
        string _okButton;

        public ImportantPopupFTUEStep()
        {
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string OkButton
        {
            get { return _okButton;  }
        }

        public override FTUEAction Action
        {
            get { return FTUEAction.ImportantPopup; }
        }

        /// <summary>
        /// Same flow as PopupFTUEStep with a localized OK button label; the step also finishes as
        /// soon as the popup is queued.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            string localizedTitle = app.GetLocalizationManager().T(_title);
            string localizedDescription = app.GetLocalizationManager().T(_description);
			string localizedOkButton = app.GetLocalizationManager().T(_okButton);
            Helpers.QueueImportantPopup(localizedTitle, localizedDescription, localizedOkButton);
            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {
            _title = v[Field_Title].AsString;
            _description = v[Field_Description].AsString;
            _okButton = v[Field_OkButton].AsString;
        }
    }

    /// <summary>
    /// FTUE Step that displays an important looking popup which must be manually dismissed with an FTUE Event
    /// </summary>
    class ImportantFTUEPopupFTUEStep : BaseFTUEStep
    {
        #region jsonfields
        protected const string Field_FTUEEventOnComplete = "FTUEEventOnComplete";
        #endregion

        string _ftueEventOnComplete;

        BasePopupFTUEObject _popupData;

        public ImportantFTUEPopupFTUEStep()
        {
        }

        public string FTUEEventOnComplete
        {
            get { return _ftueEventOnComplete; }
        }
        
        public override FTUEAction Action
        {
            get { return FTUEAction.ImportantFTUEPopup; }
        }

        /// <summary>
        /// The popup shown here stays up until a CloseImportantFTUEPopup event, which EmptyFTUEStep
        /// and HighlightFTUEStep fire. The completion trigger is queued before OnFinished, so it is
        /// handled after the active list has moved on.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            _popupData.ShowPopup(app);
            if (!string.IsNullOrEmpty(FTUEEventOnComplete))
            {
                app.GetEventManager().QueueEvent(new ObjectEvent(FTUEManager.TriggerFTUEEventName, FTUEEventOnComplete));
            }
            OnFinished();
        }
        protected override void OnLoad(Json.Value v)
        {
            // The popup reads Description, AnchorPoint and Layer from this same entry.
            _popupData = new BasePopupFTUEObject();
            _popupData.OnLoadPopupData(v);
            _ftueEventOnComplete = v[Field_FTUEEventOnComplete].AsString;
        }
    }

    /// <summary>
    /// FTUE step that starts a scripted combat
    /// </summary>
    class EnterBattleFTUEStep : BaseFTUEStep
    {
        #region jsonfields
        const string Field_ScriptedBattle = "ScriptedBattle";
        const string Field_AttackingCharacters = "AttackingCharacters";
        #endregion

        string _scriptedBattle;
        Json.Value _attackingCharacters;

        public EnterBattleFTUEStep()
        {
        }

        public string ScriptedBattle
        {
            get { return _scriptedBattle; }
        }

        public Json.Value AttackingCharacters
        {
            get { return _attackingCharacters; }
        }

        public override FTUEAction Action
        {
            get { return FTUEAction.EnterBattle; }
        }

        /// <summary>
        /// Builds a battle from the scripted battle ID and the attacking characters data and makes
        /// it the outpost manager's current battle. It then prepares the ready state and calls its
        /// start-battle response handler directly before switching to that state with the battle's
        /// ID. The battle must be registered first because the state switch passes only battle.ID.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            BattleInstance battle = BattleInstance.CreateFakeBattleFromScriptedBattle(_attackingCharacters, CharacterControllerType.PlayerCharacterController, CharacterControllerType.AICharacterControllerV2, _scriptedBattle, app.GetProgressionDataManager(), app.GetAssetManager(), app.GetProtoDB(), app.GetGlobalConfig(), app.GetCharacterAttributeIndex());
            app.GetProfile().OutpostManager.AddNewBattleInstance(battle);
            app.GetProfile().OutpostManager.CurrentBattleInstance = battle;

            TurnBasedCombatReadyState readyState = app.GetGameStateManager().GetState<TurnBasedCombatReadyState>(TurnBasedCombatReadyState.StateKey);
            readyState.InitializeState(battle);
            readyState.OnStartBattleServerCallResponse();

            app.SwitchToState(TurnBasedCombatReadyState.StateKey, battle.ID);
            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {
            _scriptedBattle = v[Field_ScriptedBattle].AsString;
            // Keeps the raw JSON node and passes it unchanged to
            // CreateFakeBattleFromScriptedBattle.
            _attackingCharacters = v[Field_AttackingCharacters];

        }
    }

    /// <summary>
    /// FTUE step that switches to a state and continues to the next step
    /// </summary>
    class SwitchToStateFTUEStep : BaseFTUEStep
    {
        #region jsonfields
        const string Field_State = "State";
        #endregion

        string _state;

        public SwitchToStateFTUEStep()
        {
        }

        public string State
        {
            get { return _state; }
        }

        public override FTUEAction Action
        {
            get { return FTUEAction.SwitchToState; }
        }

        protected override void OnPerformStep(RalveRen app, object param)
        {
            app.SwitchToState(_state);
            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {
            _state = v[Field_State].AsString;
            // An entry with no State key switches to EmptyState.
            if (string.IsNullOrEmpty(_state))
            {
                _state = EmptyState.StateKey;
            }
        }
    }



    /// <summary>
    /// FTUE step that highlights an element and proceeds when it is clicked
    /// </summary>
    class HighlightFTUEStep : BaseFTUEStep
    {
        #region jsonfields
        const string Field_Highlight = "Highlight";
        const string Field_FTUEEventOnClose = "FTUEEventOnClose";
        const string FIeld_ArrowOrientation = "ArrowOrientation";
        const string Field_HideWhenShowingPopups = "HideWhenShowingPopups";
        #endregion

        string _highlight;
        string _ftueEventOnClose;
        UIHighlightArrowOrientation _arrowOrientation;
        bool _hideWhenShowingPopups;
        BasePopupFTUEObject _popupData;

        public HighlightFTUEStep()
        {
        }

        public string Highlight
        {
            get { return _highlight; }
        }

        public string FTUEEventOnClose
        {
            get { return _ftueEventOnClose; }
        }

        public UIHighlightArrowOrientation ArrowOrientation
        {
            get { return _arrowOrientation; }
        }

        public bool HideWhenShowingPopups
        {
            get { return _hideWhenShowingPopups; }
        }

        public override FTUEAction Action
        {
            get { return FTUEAction.Highlight; }
        }

        /// <summary>
        /// The target is found by highlightName among the UIHighlight components
        /// Object.FindObjectsOfType returns (active objects only), and Array.Find takes the first
        /// match. OnFinished is called whether or not a target was found, so later progress depends
        /// on the click callback's queued trigger.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            //nuke any potential FTUEPopup, since a new FTUEHighlight Step will hide any FTUE Popups prior to this Step trying to display its own.
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent (ImportantFTUEUIController.CloseImportantFTUEPopup, null));

            _popupData.ShowPopup(app);

            UIHighlight[] actions = UnityEngine.Object.FindObjectsOfType<UIHighlight>();
            UIHighlight target = Array.Find(actions, h => { return h.highlightName == _highlight; });
            if (target != null)
            {
                UIHighlightControllerParams highlightParams = new UIHighlightControllerParams
                {
                    eventManager = app.GetEventManager(),
                    highlight = target,
                    arrowOrientation = ArrowOrientation,
                    clickCallback = new Action(() =>
                    {
                        // Clicking the highlight closes this step's popup and then queues
                        // FTUEEventOnClose, if set, as the next trigger.
                        RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent (ImportantFTUEUIController.CloseImportantFTUEPopup, null));
                        if (!string.IsNullOrEmpty(_ftueEventOnClose))
                        {
                            app.GetEventManager().QueueEvent(new ObjectEvent(FTUEManager.TriggerFTUEEventName, _ftueEventOnClose));
                        }
                    }),
                    hideWhenShowingPopups = HideWhenShowingPopups,
                };

                UIWidget uiWidget = target.GetComponentInChildren<UIWidget>();
                if (uiWidget == null)
                {
                    // Targets without a UIWidget in their children get a fixed 300 by 300
                    // highlight size.
                    highlightParams.size.Set(300, 300);
                }

                app.GetUIManager().MakeHighlightCurrent((int)UILayerEnums.Highlight, UIHighlightController.UIKey, highlightParams);
            }
            else
            {
                DebugUtils.Assert(false, "Unable to find ", _highlight, " to highlight");
            }

            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {

            _popupData = new BasePopupFTUEObject();
            _popupData.OnLoadPopupData(v);

            _highlight = v[Field_Highlight].AsString;
            _ftueEventOnClose = v[Field_FTUEEventOnClose].AsString;
            // Only the exact string "True" (bool.TrueString) enables this, so "true" or a JSON
            // boolean read as another string leaves it false.
            _hideWhenShowingPopups = v[Field_HideWhenShowingPopups].AsString == bool.TrueString ? true : false;
            string arrowOrientation = v[FIeld_ArrowOrientation].AsString;
            if (!string.IsNullOrEmpty(arrowOrientation))
            {
                _arrowOrientation = (UIHighlightArrowOrientation)Enum.Parse(typeof(UIHighlightArrowOrientation), arrowOrientation);
            }
        }
    }

    /// <summary>
    /// FTUE Step waits for a MapNode to become active and then Highlights the node.
    /// When requested, it can also highlight another UI element outside of the Map Panel Canvas (like the Stamina bar at the top).
    /// </summary>
    class NodeActivatedFTUEStep : BaseFTUEStep
    {

        #region jsonfields
        const string Field_FTUEEventOnComplete = "FTUEEventOnComplete";
        const string Field_NodeId = "NodeId";
        const string Field_CampaignId = "CampaignId";
        const string Field_MapId = "MapId";
        const string Field_ShowHighlightTopSection = "ShowHighlightTopSection";
        const string Field_TopSectionHighlight = "HighlightTopSectionPosition";
        #endregion

        string _ftueEventOnComplete;
        string _nodeId;
        string _campaignId;
        string _mapId;
        bool _showHighlightTopSection;
        string _highlightTopSectionTarget;

        BasePopupFTUEObject _popupData;

        public NodeActivatedFTUEStep()
        {
        }

        string FTUEEventOnComplete
        {
            get { return _ftueEventOnComplete; }
        }
        
        public override FTUEAction Action
        {
            get { return FTUEAction.NodeActivated; }
        }

        /// <summary>
        /// Needs an FTUENodeActivationParam with a map manager; without one nothing is highlighted,
        /// but the step still finishes.
        /// </summary>
        protected override void OnPerformStep(RalveRen app, object param)
        {
            FTUENodeActivationParam nodeParam = param as FTUENodeActivationParam;
            if (nodeParam != null && nodeParam.mapManager != null)
            {
                MapNodeItem node = nodeParam.mapManager.FindMapNode(_nodeId);
                Transform staminaFTUETransform = null;

                // Only the target name "RedEnergy" looks up the Stamina currency transform for the
                // secondary highlight; any other value leaves the position null.
                if (_highlightTopSectionTarget == "RedEnergy")
                {
                    WatchtowerUIController.GetActive().TopBarHub.TryGetCurrencyTransform("Stamina", out staminaFTUETransform);
                }
                // Reuses the node's UIHighlight or adds one, and uses a fixed 200 by 200 size.
                // Clicking selects the node on the map and queues FTUEEventOnComplete.
                UIHighlightControllerParams highlightParams = new UIHighlightControllerParams
                {
                    eventManager = app.GetEventManager(),
                    highlight = node.gameObject.GetComponent<UIHighlight>() ?? node.gameObject.AddComponent<UIHighlight>(),
                    size = new Vector2(200, 200),
                    showSecondaryHighlight = _showHighlightTopSection,
                    SecondaryHighlightPosition = staminaFTUETransform,
                    clickCallback = new Action(() =>
                    {
                        nodeParam.mapManager.SelectNode(node);

                        if (!string.IsNullOrEmpty(FTUEEventOnComplete))
                        {
                            app.GetEventManager().QueueEvent(new ObjectEvent(FTUEManager.TriggerFTUEEventName, FTUEEventOnComplete));
                        }
                    })
                };

                app.GetUIManager().MakeHighlightCurrent((int)UILayerEnums.Highlight, UIHighlightController.UIKey, highlightParams);
                _popupData.ShowPopup(app);
            }

            OnFinished();
        }

        protected override void OnLoad(Json.Value v)
        {
            _popupData = new BasePopupFTUEObject();
            _popupData.OnLoadPopupData(v);

            _ftueEventOnComplete = v[Field_FTUEEventOnComplete].AsString;
            _nodeId = v[Field_NodeId].AsString;
            // The campaign and map IDs are used only to match the trigger in IsTriggered.
            _campaignId = v[Field_CampaignId].AsString;
            _mapId = v[Field_MapId].AsString;
            _showHighlightTopSection = v[Field_ShowHighlightTopSection].AsBoolean;
            _highlightTopSectionTarget = v[Field_TopSectionHighlight].AsString;
        }

        /// <summary>
        /// All four values must match. A null or wrong-typed param returns false, and
        /// FTUEManager.HandleEvent calls TriggerEvent without a param, so queued trigger events
        /// never start this step. For example, a matching trigger and NodeId with a different MapId
        /// still returns false.
        /// </summary>
        public override bool IsTriggered(string trigger, object param)
        {
            FTUENodeActivationParam data = param as FTUENodeActivationParam;
            if (data == null)
                return false;

            return (trigger == Trigger) &&
                (data.NodeId == _nodeId) &&
                (data.CampaignId == _campaignId) &&
                (data.MapId == _mapId);
        }
    }

    #endregion
}
