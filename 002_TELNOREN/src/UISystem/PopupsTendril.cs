/*
 * Queues popups by importance and shows one at a time, on a layer through the elements manager.
 * Queue, Close and the dismiss events become actions in a command queue, which OnUpdate drains
 * only while the tendril is active and holds no block tokens. Each popup is a PopupNode whose
 * close callback clears the current popup and schedules Command_Pump to present the next live
 * node. Closed queued nodes stay in the queue as dead entries, counted so they can be skipped, or
 * overwritten by new arrivals once the queue is full. Events mark the first popup shown, the last
 * one closed and each change in whether a popup is displayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UISystem
{
    public class PopupsTendril : Tendril, IEventListener
    {
        private const string LOG_PREFIX = "<b><color=#00ff00>Popup Tendril</color> - </b>";
        private const string COMMAND_PREFIX = "<b><color=#00ff00>Command</color> - </b>";

        public static readonly string DISMISS_CURRENT_POPUP_EVENT = "PopupsTendril_DismissCurrentPopup";
        public static readonly string DISMISS_POPUP_WITH_ID_EVENT = "PopupsTendril_DismissPopupWithId";
        public static readonly string FIRST_POPUP_SHOWN_EVENT = "PopupsTendril_FirstPopupShown";
        public static readonly string LAST_POPUP_CLOSED_EVENT = "PopupsTendril_LastPopupClosed";
        public static readonly string DISPLAY_STATUS_CHANGED_EVENT = "PopupsTendril_DisplayStatusChanged";

        public class DisplayStatusChangedData
        {
            public string tendrilId;
            public bool displaying;
        }

        public bool IsDisplayingPopup { get { return (_currentPopup != null); } }
        /// <summary>
        /// Dead entries still sit in the queue, so they are subtracted: a shown popup plus 4 queued
        /// nodes, 1 of them closed, gives 1 + 4 - 1 = 4.
        /// </summary>
        public override int Count { get { return ((IsDisplayingPopup) ? 1 : 0) + (_popupQueue.Count() - _numDeadPopupsInQueue); } }

        /// <summary>
        /// Nodes in _popupQueue that were closed (IsDead) but not yet removed; Close raises it, and
        /// it drops when Command_Pump discards one or Queue reuses its slot.
        /// </summary>
        int _numDeadPopupsInQueue = 0;

        PriorityQueue<PopupNode> _popupQueue = new PriorityQueue<PopupNode>();
        PopupNode _currentPopup = null;
        /// <summary>
        /// Nodes made by Precreate, keyed by guid; they wait here unpresented until QueuePrecreated
        /// moves them into the queue or Close tears them down.
        /// </summary>
        Dictionary<string, PopupNode> _precreatedPopups = new Dictionary<string, PopupNode>();
        /// <summary>
        /// Display state seen at the previous Process call, so the status event fires only on a
        /// change.
        /// </summary>
        bool _wasShowingPopups;
        /// <summary>
        /// Cap on live and dead entries in _popupQueue; once it is reached, Queue overwrites a slot
        /// instead of adding one. Setup replaces it with the global config value.
        /// </summary>
        int _maximumQueuedPopups = 10;

        // Command pump
        Queue<Action> _commandQueue = new Queue<Action>();
        /// <summary>
        /// Tokens handed out by Block; while any remain, IsBlocked is true and the command queue is
        /// left undrained.
        /// </summary>
        HashSet<string> _commandPumpBlockageTokens = new HashSet<string>();


        #region Tendril Implementation

        public override void Setup(string tendrilId, TendrilCollection tendrilCollection, RalveRen app, UIElementsManager elementsManager)
        {
            base.Setup(tendrilId, tendrilCollection, app, elementsManager);
            SetMaximumQueuedPopups(app.GetGlobalConfig().maximumQueuedPopups);
            // Both dismiss events are handled in HandleEvent; Teardown detaches them again.
            app.GetEventManager().AddListener(this, DISMISS_CURRENT_POPUP_EVENT);
            app.GetEventManager().AddListener(this, DISMISS_POPUP_WITH_ID_EVENT);
        }

        public void SetMaximumQueuedPopups(int maximumQueuedPopups)
        {
            _maximumQueuedPopups = maximumQueuedPopups;
        }

        public override void Teardown()
        {
            if (_app != null)
            {
                _app.GetEventManager().DetachListener(this, DISMISS_CURRENT_POPUP_EVENT);
                _app.GetEventManager().DetachListener(this, DISMISS_POPUP_WITH_ID_EVENT);
            }

            _commandQueue.Clear();

            if (IsDisplayingPopup)
            {
                // Permanent teardown runs each node's close callback, so onClosed handlers of the
                // shown, queued and precreated popups fire here; nodes already closed had their
                // callback cleared and do not fire again.
                _currentPopup.Teardown(_elementsManager, true);
            }

            List<PopupNode> popups = _popupQueue.GetList();
            for (int i = 0; i < popups.Count; i++)
            {
                popups[i].Teardown(_elementsManager, true);
            }

            foreach (PopupNode node in _precreatedPopups.Values)
            {
                node.Teardown(_elementsManager, true);
            }

            _precreatedPopups.Clear();
            _popupQueue.Clear();
            base.Teardown();
        }

        /// <summary>
        /// Searches only the shown popup and the queue, dead entries included; precreated nodes are
        /// not searched.
        /// </summary>
        public override bool HasElementWithId(string prefabId)
        {
            if (IsDisplayingPopup && _currentPopup.PrefabId == prefabId)
            {
                return true;
            }

            var list = _popupQueue.GetList();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].PrefabId == prefabId)
                {
                    return true;
                }
            }

            return false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (IsActive)
            {
                Process();
            }
        }

        public override void OnBack()
        {
            // Back input reaches only the shown popup; queued ones never see it.
            if(IsDisplayingPopup)
            {
                _currentPopup.OnBack();
            }
        }

        #endregion Tendril Implementation

        #region Queueing

        /// <summary>
        /// Builds a node without queueing it and returns its guid, which QueuePrecreated or Close
        /// take later; each call makes a new guid, so each adds a fresh entry.
        /// </summary>
        public string Precreate(string prefabId, IPopupData data, int layerIndex, int importance, Action onClosed = null)
        {
            PopupNode popupNode = new PopupNode(prefabId, data, layerIndex, importance, this.CreateOnClosedPassthru(onClosed));
            _precreatedPopups.Add(popupNode.Guid, popupNode);
            return popupNode.Guid;
        }

        /// <summary>
        /// Returns false and queues nothing when the guid is unknown, for example because it was
        /// already queued or closed.
        /// </summary>
        public bool QueuePrecreated(string popupGuid)
        {
            PopupNode popupNode;
            if (_precreatedPopups.TryGetValue(popupGuid, out popupNode))
            {
                _precreatedPopups.Remove(popupGuid);
                Queue(popupNode);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The guid is returned at once, though the node reaches the queue or the screen only when
        /// Process runs the command.
        /// </summary>
        public string Queue(string prefabId, IPopupData data, int layerIndex, int importance, Action onClosed = null)
        {
            return Queue(new PopupNode(prefabId, data, layerIndex, importance, this.CreateOnClosedPassthru(onClosed)));
        }

        private string Queue(PopupNode popupNode)
        {
            // Placement is deferred into the command queue, so it is decided against the state at
            // drain time, not at the time of the call.
            _commandQueue.Enqueue(() =>
            {
                // Nothing shown and not blocked: the node is presented at once and skips the
                // priority queue. FIRST_POPUP_SHOWN fires only on this path.
                if (IsDisplayingPopup == false && IsBlocked == false)
                {
                    _currentPopup = popupNode.Present(UIManager, this, _elementsManager);
                    _app.GetEventManager().TriggerEvent(new ObjectEvent(PopupsTendril.FIRST_POPUP_SHOWN_EVENT, _currentPopup.Guid));
                }
                else
                {
                    // CompareTo is negative when the new node is more important, e.g. 5 against a
                    // shown 3. The shown node is then torn down without permadeath, so it stays
                    // live and keeps its onClosed, and it becomes the node queued below while the
                    // new one is presented.
                    if (IsDisplayingPopup && popupNode.CompareTo(_currentPopup) < 0)
                    {
                        var temp = popupNode;
                        popupNode = _currentPopup;
                        popupNode.Teardown(_elementsManager, false);
                        _currentPopup = temp.Present(UIManager, this, _elementsManager);
                    }

                    // When the queue holds dead entries or is full, an existing slot is
                    // overwritten rather than the queue growing.
                    if (_numDeadPopupsInQueue > 0 || _popupQueue.Count() >= _maximumQueuedPopups)
                    {
                        PopupNode victimPopupNode = null;

                        var list = _popupQueue.GetList();

                        // A dead entry is reused first, and taking it lowers the dead count.
                        if (_numDeadPopupsInQueue > 0)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i].IsDead)
                                {
                                    victimPopupNode = list[i];
                                    _numDeadPopupsInQueue--;
                                    break;
                                }
                            }
                        }

                        // With no dead entry, the least important of the new node and all queued
                        // nodes loses; a queued node becomes the loser only when strictly less
                        // important, so the new node loses ties. Example: new importance 2, queued
                        // 5, 3, 2: the new node is torn down, its onClosed fires, and copying it
                        // onto itself leaves the queue unchanged.
                        if (victimPopupNode == null)
                        {
                            var losingPopupNode = popupNode;

                            for (int i = 0; i < list.Count; i++)
                            {
                                if (losingPopupNode.CompareTo(list[i]) < 0)
                                {
                                    losingPopupNode = list[i];
                                }
                            }

                            // Permanent teardown marks the loser dead and runs its close callback
                            // before its slot is overwritten.
                            losingPopupNode.Teardown(_elementsManager, true);

                            victimPopupNode = losingPopupNode;
                        }
                        else
                        {
                        }

                        // The slot takes over the new node's guid, data and callback; the queue is
                        // then sorted again, since the slot's importance has changed.
                        victimPopupNode.SetDataFrom(popupNode);
                        _popupQueue.Sort();
                    }
                    else
                    {
                        _popupQueue.Enqueue(popupNode);
                    }
                }
            });
            // Read before the command runs, so this is the new node's guid even if the command
            // later reassigns the captured popupNode.
            return popupNode.Guid;
        }

        public void Close(string popupGuid)
        {
            if(string.IsNullOrEmpty(popupGuid))
            {
                return;
            }

            // Checks the shown popup, then the precreated set, then the queue; the first match is
            // torn down permanently, which runs its close callback. A queued match is only marked
            // dead and counted, staying in place until Command_Pump discards it or Queue reuses
            // its slot; an already dead match is skipped so the count does not rise twice.
            Action command = () =>
            {
                if (_currentPopup != null
                    && _currentPopup.Guid == popupGuid)
                {
                    // The close callback clears _currentPopup and, when unblocked, schedules
                    // Command_Pump to show the next node.
                    _currentPopup.Teardown(_elementsManager, true);
                    return;
                }

                PopupNode precreatedPopup;
                if (_precreatedPopups.TryGetValue(popupGuid, out precreatedPopup))
                {
                    _precreatedPopups.Remove(popupGuid);
                    precreatedPopup.Teardown(_elementsManager, true);
                    return;
                }

                var list = _popupQueue.GetList();

                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Guid == popupGuid && list[i].IsDead == false)
                    {
                        _numDeadPopupsInQueue++;
                        list[i].Teardown(_elementsManager, true);
                        return;
                    }
                }
            };

            // While blocked, the command queue is not drained, so a close is run immediately to
            // keep it from waiting until unblock, and is also queued to catch a node whose queue
            // command has not run yet.
            if (IsBlocked)
            {
                command();
                _commandQueue.Enqueue(command);
            }
            else
            {
                _commandQueue.Enqueue(command);
            }
        }

        /// <summary>
        /// The returned action becomes the node's close callback, run by PopupNode.Teardown only on
        /// permadeath.
        /// </summary>
        private Action<PopupNode> CreateOnClosedPassthru(Action onClosed)
        {
            return (PopupNode popupNode) =>
            {
                // The current slot is cleared when the closing node is the shown one or nothing is
                // shown; a queued or precreated node closing leaves the shown popup alone. While
                // blocked no pump is scheduled, and Unblock schedules it instead.
                if ((!IsDisplayingPopup) || (popupNode.Guid == _currentPopup.Guid))
                {
                    _currentPopup = null;

                    if (!IsBlocked)
                    {
                        _commandQueue.Enqueue(Command_Pump);
                    }
                }

                if (onClosed != null)
                {
                    onClosed();
                }

                // The last-closed event needs no shown popup and an empty queue; dead entries
                // still count as queued, so it is held back while any remain.
                if (!IsDisplayingPopup && _app != null && _popupQueue.Empty)
                {
                    EventManager eventManager = _app.GetEventManager();
                    if (eventManager != null)
                    {
                        eventManager.TriggerEvent(new ObjectEvent(PopupsTendril.LAST_POPUP_CLOSED_EVENT, popupNode.Guid));
                    }
                }
            };
        }

        #endregion Queueing

        #region IEventListener Implementation

        public bool HandleEvent(IEvent evt)
        {
            // Both dismiss paths go through Close, and the method returns false in either case.
            if (evt.GetName() == PopupsTendril.DISMISS_POPUP_WITH_ID_EVENT)
            {
                string popupId = evt.GetData() as string;
                DebugUtils.Assert(string.IsNullOrEmpty(popupId) == false, "Dismiss Popup event sent without a target GUID.");
                Close(popupId);
            }

            if (evt.GetName() == PopupsTendril.DISMISS_CURRENT_POPUP_EVENT)
            {
                string tendrilId = evt.GetData() as string;
                // A null or empty tendril id targets every popup tendril; otherwise only the
                // tendril with that Id responds.
                bool forCurrent = string.IsNullOrEmpty(tendrilId) ? true : (Id == tendrilId);

                if (IsDisplayingPopup && forCurrent)
                {
                    Close(_currentPopup.Guid);
                }
            }

            return false;
        }

        #endregion IEventListener Implementation

        #region Processing

        void Process()
        {
            if (IsBlocked == false)
            {
                // Commands added while draining, such as Command_Pump from a close callback, run
                // in the same pass because the count is checked on every loop.
                while (_commandQueue.Count > 0)
                {
                    _commandQueue.Dequeue()();
                }
            }

            // Checked after draining, so a popup shown and closed within one pass raises no status
            // event.
            bool displayingPopups = IsDisplayingPopup;

            if (_wasShowingPopups != displayingPopups)
            {
                _app.GetEventManager().TriggerEvent(new ObjectEvent(PopupsTendril.DISPLAY_STATUS_CHANGED_EVENT, new PopupsTendril.DisplayStatusChangedData()
                {
                    tendrilId = this.Id,
                    displaying = displayingPopups,
                }));
            }

            _wasShowingPopups = displayingPopups;
        }

        #endregion Processing

        #region Command Pump

        public bool IsBlocked
        {
            get
            {
                // An inactive tendril counts as blocked, so while inactive Queue presents nothing
                // directly and Close runs its command at once.
                return (IsActive == false) || (_commandPumpBlockageTokens.Count > 0);
            }
        }

        /// <summary>
        /// Each call adds a fresh token that must be passed to Unblock; several blocks can be held
        /// at once and every one must be released. With requeueCurrentPopup the shown popup's
        /// element is removed without permadeath, so the node stays current and live for Unblock to
        /// present again.
        /// </summary>
        public string Block(bool requeueCurrentPopup)
        {
            string token = System.Guid.NewGuid().ToString();

            _commandPumpBlockageTokens.Add(token);

            if (requeueCurrentPopup)
            {
                if (IsDisplayingPopup)
                {
                    _currentPopup.Teardown(_elementsManager, false);
                }
            }
            else
            {
            }

            return token;
        }

        /// <summary>
        /// Returns null once the token is released, and the original token when it was empty or
        /// unknown, so callers can store the result back.
        /// </summary>
        public string Unblock(string token)
        {
            if (string.IsNullOrEmpty(token) == false && _commandPumpBlockageTokens.Remove(token))
            {
                token = null;

                // Acts only when this was the last token and the tendril is active: with nothing
                // shown a pump is scheduled, and a current node whose element Block removed is
                // presented again.
                if (IsBlocked == false)
                {
                    if (_currentPopup == null)
                    {
                        _commandQueue.Enqueue(Command_Pump);
                    }
                    else if (_currentPopup.IsInstantiated == false)
                    {
                        _currentPopup.Present(UIManager, this, _elementsManager);
                    }
                    else
                    {
                        // Presently, the current popup system goes through the command pump exclusively
                    }
                }
            }

            return token;
        }

        // Helpers
        void Command_Pump()
        {
            // Dequeues until one live node is presented or the queue is empty; dead nodes are
            // dropped here and their count lowered.
            while (_popupQueue.Empty == false && _currentPopup == null)
            {
                PopupNode popupNode = _popupQueue.Dequeue();

                if (popupNode.IsDead == false)
                {
                    _currentPopup = popupNode.Present(UIManager, this, _elementsManager);
                }
                else
                {
                    _numDeadPopupsInQueue--;
                }
            }
        }

        #endregion Command Pump
    }

    #region PopupNode

    /// <summary>
    /// One popup request: prefab, data, layer and importance, plus the close callback and the
    /// element controller it holds while presented. CompareTo orders higher importance first.
    /// </summary>
    class PopupNode : System.IComparable<PopupNode>
    {
        public PopupNode(string prefabId, IPopupData data, int layerIndex, int importance, Action<PopupNode> onClosed)
        {
            this.Guid = System.Guid.NewGuid().ToString();
            this.IsDead = false;
            _prefabId = prefabId;
            _data = data;
            _layerIndex = layerIndex;
            _importance = importance;
            _onClosed = onClosed;
            
            _element = null;
        }

        public string Guid { get; private set; }
        public bool IsDead { get; private set; }
        public bool IsInstantiated { get { return (_element != null); } }
        public string PrefabId { get { return _prefabId; } }

        /// <summary>
        /// Copies every field, guid included, so this node takes over the other's identity; Queue
        /// uses it to place a new request into a reused queue slot.
        /// </summary>
        public void SetDataFrom(PopupNode popupNode)
        {
            this.Guid = popupNode.Guid;
            this.IsDead = popupNode.IsDead;
            _prefabId = popupNode._prefabId;
            _data = popupNode._data;
            _layerIndex = popupNode._layerIndex;
            _importance = popupNode._importance;
            _element = popupNode._element;
            _onClosed = popupNode._onClosed;
        }

        public void OnBack()
        {
            if(IsInstantiated == true)
            {
                _element.OnBack();
            }
        }

        public PopupNode Present(UIManager uiManager, PopupsTendril tendril, UIElementsManager elementsManager)
        {
            // A controller is added only when none is held and the node is live, so repeated calls
            // make no second element; returning this lets callers assign the result.
            if (_elementControllerId == null && IsDead == false)
            {
                PopupBehaviour.Param arg = new PopupBehaviour.Param()
                {
                    popupData = _data,
                    guid = this.Guid,
                    permanent = false,
                };

                // The controller's callbacks build and remove the element, swap in new popup data
                // unless it is not IPopupData, and on removal tear the node down when the removal
                // is permanent.
                _elementControllerId = elementsManager.AddController(_layerIndex,
                    (onInstantiated) => OnInstantiateElement(uiManager, tendril, elementsManager, arg, onInstantiated),
                    (element) => OnDestroyElement(uiManager, element),
                    (newParam) => { arg.popupData = (newParam as IPopupData) ?? arg.popupData; },
                    (perma) => OnRemovedController(elementsManager, perma));
            }

            return this;
        }

        void OnInstantiateElement(UIManager uiManager, PopupsTendril tendril, UIElementsManager elementsManager, object arg, Action<UIElement> onInstantiated)
        {
            if (IsInstantiated == false)
            {
                uiManager.AppendToLayerFromBundleOrResource(_layerIndex, _prefabId, arg, (element) =>
                {
                    DebugUtils.Assert(element != null, "Looks like prefab ", _prefabId, " doesn't have a UIElement component.");
                    _element = element;
                    // The element's own close path is a permanent teardown of this node.
                    _element.HookToUISystem(_prefabId, TendrilFlag.None, tendril, () =>
                    {
                        Teardown(elementsManager, true);
                    });

                    onInstantiated(_element);
                }, (bool success, GameObject _go) =>
                {
                    // On failure the controller is removed, which also clears _elementControllerId
                    // through OnRemovedController.
                    if (success == false)
                    {
                        elementsManager.RemoveController(_elementControllerId);
                        LoggingManager.LogError("Failed to instantiate '" + _prefabId + "' for popup " + this.Guid);
                    }
                }, false, false);
            }
        }

        void OnDestroyElement(UIManager uiManager, UIElement element)
        {
            if (IsInstantiated == true)
            {
                uiManager.RemoveFromLayer(_layerIndex, _element.gameObject);
                _element = null;
            }
        }

        void OnRemovedController(UIElementsManager elementsManager, bool perma)
        {
            // Removal with perma true, from the controller's Close, tears the node down
            // permanently; either way the id is cleared so a later Present adds a new controller.
            if (perma)
            {
                Teardown(elementsManager, true);
            }
            _elementControllerId = null;
        }

        public void Teardown(UIElementsManager elementsManager, bool permadeath)
        {
            // IsDead never reverts, so a non-permanent teardown keeps a dead node dead. Removing
            // the controller destroys the element, and the close callback is cleared before it
            // runs, so it fires at most once.
            IsDead = IsDead || permadeath;
            elementsManager.RemoveController(_elementControllerId);
            if (permadeath == true && _onClosed != null)
            {
                var temp = _onClosed;
                _onClosed = null;
                temp(this);
            }
        }

        public int CompareTo(PopupNode other)
        {
            // Reversed comparison so higher importance sorts first: importance 5 against 3 gives
            // 3.CompareTo(5) = -1.
            return other._importance.CompareTo(_importance);
        }

        const string LOG_PREFIX = "<b><color=#00ff00>Popup Tendril</color> - <color=#00ff00>Node</color> - </b>";
        const string ELEMENT_PREFIX = "<b><color=#00ff00>Element</color> - </b>";

        string _prefabId;
        IPopupData _data;
        int _layerIndex;
        int _importance;
        Action<PopupNode> _onClosed;

        UIElement _element;
        string _elementControllerId;
    }

    #endregion PopupNode
}
