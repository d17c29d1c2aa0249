/*
 * Central UI controller. It loads a map from panel ids to prefab paths, instantiates panels from
 * Resources or asset bundles, and keeps them in depth-banded layers, while stack-style navigation
 * (show, go back by, to or past a panel) is handed to a TendrilManager. Navigation requests come
 * either from direct calls or from deep links in the "ui" protocol, which are parsed into query
 * parameters. TransitionUI wraps each request into an action on a single queue, which OnUpdate
 * pumps one at a time so that an optional out/in transition can bracket the UI switch. Layer edits
 * can also arrive as queued events through the app's event manager, and HandleEvent picks them up.
 * Setup must run before any of this and Teardown reverses it; UpdateUIVisibility shrinks the main
 * camera's far clip plane while a full-screen element is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Json;
using Newtonsoft.Json;
using UISystem;

/// <summary>
/// Lifetime is driven from outside: Setup first, then OnUpdate each frame, then Teardown.
/// HandleEvent receives the four layer events only between Setup and Teardown, because the
/// listeners are added and detached there.
/// </summary>
public class UIManager : IManagedLifespan, IEventListener {
  private const string LOG_PREFIX = "<b><color=#00cccc>UI Manager</color> - </b>";
  //--------------------
  // UI related events

  public static readonly int LayerDepthRange = 2500;
  /// <summary>
  /// Event names registered in Setup and dispatched by HandleEvent; each event carries an object
  /// array, built by the matching Queue method, whose first entry is the layer index.
  /// </summary>
  public static readonly string EventAppendToLayer = "UIAppendToLayer";
  public static readonly string EventReplaceLayer = "UIReplaceLayer";
  public static readonly string EventRemoveFromLayer = "UIRemoveFromLayer";
  public static readonly string EventDismissAllFromLayer = "UIDismissAllFromLayer";

  /// <summary>
  /// Resources folder prefix that InstantiateUIElement joins with each prefab path.
  /// </summary>
  private static readonly string UIPath   = "Prefabs/UI";

  // Frameworks stuff!
  public delegate void BlockCameraLateUpdate(bool shouldBlock);
  /// <summary>
  /// UpdateUIVisibility calls this with true when a full-screen element hides 3D rendering and with
  /// false when none is open; while it is null those calls are skipped.
  /// </summary>
  public BlockCameraLateUpdate blockCamLateUpdate { get; set; }

  /// <summary>
  /// Maps each panel id to a Resources path under UIPath and is filled in Setup from the parsed
  /// prefab-path JSON object; InstantiateUIElement asserts on ids that are missing here.
  /// </summary>
  private Dictionary<string, string> _prefabAssetsByKey =
    new Dictionary<string, string>();

  /// <summary>
  /// GetLayer is the only place layers are added, and it keeps this list sorted by ascending ID.
  /// </summary>
  private List<UILayer> _layers = new List<UILayer>();

  /// <summary>
  /// Far clip distance restored when no full-screen element is open; each UpdateUIVisibility call
  /// refreshes it from the camera unless the camera currently sits at MIN_FAR_CLIPPING_PLANE.
  /// </summary>
  private float _lastRealFarClipPlane = 500f;
  private const float MAX_FAR_CLIPPING_PLANE = 500f;
  /// <summary>
  /// Far clip distance set on the main camera while any full-screen element is open.
  /// </summary>
  private const float MIN_FAR_CLIPPING_PLANE = 2f;

  /// <summary>
  /// Protocol and resource names under which Setup registers the four deep-link handlers.
  /// </summary>
  public const string UI_PROTOCOL = "ui";
  public const string UI_RESOURCE_SHOW = "show";
  public const string UI_RESOURCE_GOBACKBY = "gobackby";
  public const string UI_RESOURCE_GOBACKTO = "gobackto";
  public const string UI_RESOURCE_GOBACKPAST = "gobackpast";
  /// <summary>
  /// Query keys read by the URL handlers; ClearUIValuesFromJson strips all of them except n before
  /// the rest is passed on as panel data.
  /// </summary>
  public const string UI_DATA_KEY = "uikey";
  public const string UI_DATA_ROLLBACK = "uirollback";
  public const string UI_DATA_TC_BOUND = "tcbound";
  public const string UI_DATA_LAYER = "uilayer";
  public const string UI_DATA_UI_FLAGS = "uiflags";
  public const string UI_DATA_TRANSITION = "uitransition";
  public const string UI_DATA_N = "n";
  public const string UI_DATA_COMMAND_MODE = "uicommandmode";
  /// <summary>
  /// Values of the uirollback key; any other value, or none, leaves each handler's default in
  /// place.
  /// </summary>
  public const string UI_ROLLBACK_NONE = "none";
  public const string UI_ROLLBACK_SAFE = "safe";
  public const string UI_ROLLBACK_DESTRUCTIVE = "destructive";
  /// <summary>
  /// Values of the uicommandmode key; only alwaysadd changes anything, by letting the request skip
  /// the busy-queue check.
  /// </summary>
  public const string UI_COMMANDMODE_IGNORE_IF_BUSY = "ignoreifbusy";
  public const string UI_COMMANDMODE_ALWAYS_ADD = "alwaysadd";
  /// <summary>
  /// Parent of every instantiated panel, created or adopted lazily by GetOrCreateUIRootNode.
  /// </summary>
  private Transform _uiRootNode;
  private BaseApp _app;
  private TendrilManager _tendrilManager;
  private InputProcessor _inputProcessor;
  private PopupManager _popupManager;
  private URLHandler _urlHandler;
  /// <summary>
  /// Handles returned by AddURLConfig in Setup, kept so Teardown can unregister them; each is set
  /// to null once removed.
  /// </summary>
  private URLHandler.URLConfigHandle _urlShowConfig;
  private URLHandler.URLConfigHandle _urlGoBackByConfig;
  private URLHandler.URLConfigHandle _urlGoBackToConfig;
  private URLHandler.URLConfigHandle _urlGoBackPastConfig;

  public TendrilManager TendrilManager {
    get { return _tendrilManager; }
  }

  public InputProcessor InputProcessor {
    get { return _inputProcessor; }
  }

  public PopupManager PopupManager {
    get { return _popupManager; }
  }

  /// <summary>
  /// Returns the layer with ID i and creates it on first request, so asking for any new ID, even
  /// from a query, adds a layer.
  /// </summary>
  public UILayer GetLayer(int i) {
    DebugUtils.Assert(i >= 0, "Negative layer supplied to UIManager");

    int l = _layers.FindIndex(x => x.ID == i);
    if (l < 0) {
      l = _layers.Count;
      // Each ID owns the depth band i*LayerDepthRange to (i+1)*LayerDepthRange-1; ID 2 gets 5000
      // to 7499, so bands of different IDs never overlap.
      _layers.Add(new UILayer(i, i * LayerDepthRange,
                                 (i + 1) * LayerDepthRange - 1));

      // Sorting can move the new layer away from the end, so its index is searched again below
      // instead of reusing the Count taken before the add.
      _layers.Sort((x, y) => x.ID.CompareTo(y.ID));
      l = _layers.FindIndex(x => x.ID == i);
    }
    return _layers[l];
  }

  /// <summary>
  /// Must run before any navigation call, since it creates the sub-managers behind TendrilManager,
  /// InputProcessor and PopupManager, which Show and OnUpdate use. The prefab map is read once, and
  /// its text asset is unloaded right after parsing.
  /// </summary>
  public void Setup(BaseApp hostApp) {

    TextAsset uiPrefabData = Resources.Load<TextAsset>(Files.uiPrefabPaths);

    Value uiPrefabs = Parser.Parse(uiPrefabData.text);
    Resources.UnloadAsset(uiPrefabData);

    // The sub-managers are built from the RalveRen singleton rather than from hostApp; hostApp is
    // kept for events, transitions and asset loading.
    RalveRen app = RalveRen.Instance;

    _app = hostApp;
    _inputProcessor = new InputProcessor();
    _tendrilManager = new TendrilManager(app, _inputProcessor);
    _popupManager = new PopupManager(app);

    _urlHandler = app.GetURLHandler();

    // Register a handler for the "show" UI resource so that
    // we can display Screen UIs via deep linking to the "ui://show" resource.

    _urlShowConfig = _urlHandler.AddURLConfig(UI_PROTOCOL, UI_RESOURCE_SHOW, HandleShowUrl);
    _urlGoBackByConfig = _urlHandler.AddURLConfig(UI_PROTOCOL, UI_RESOURCE_GOBACKBY, HandleGoBackByUrl);
    _urlGoBackToConfig = _urlHandler.AddURLConfig(UI_PROTOCOL, UI_RESOURCE_GOBACKTO, HandleGoBackToUrl);
    _urlGoBackPastConfig = _urlHandler.AddURLConfig(UI_PROTOCOL, UI_RESOURCE_GOBACKPAST, HandleGoBackPastUrl);

    // Each top-level JSON entry becomes one panel id to path pair; writing through the indexer
    // means a repeated key keeps the last value.
    uiPrefabs.ForeachObject((key, v) => {
      _prefabAssetsByKey[key] = v.AsString;
    });

    // Print aspect ratio.
    LoggingManager.Log("Screen Ratio: " + AspectRatio.GetAspectRatio().ToString());

    // Set up listeners.
    hostApp.GetEventManager().AddListener(this, UIManager.EventAppendToLayer);
    hostApp.GetEventManager().AddListener(this, UIManager.EventReplaceLayer);
    hostApp.GetEventManager().AddListener(this, UIManager.EventRemoveFromLayer);
    hostApp.GetEventManager().AddListener(this, UIManager.EventDismissAllFromLayer);
  }

  /// <summary>
  /// Undoes Setup. It unregisters the URL handlers and event listeners before dismissing every
  /// layer with terminating set, and tears down the sub-managers last. Each handle and manager is
  /// null-checked, so pieces already removed are skipped.
  /// </summary>
  public void Teardown(BaseApp hostApp) {
    if (_urlShowConfig != null)
    {
      _urlHandler.RemoveURLConfig(_urlShowConfig);
      _urlShowConfig = null;
    }

    if (_urlGoBackByConfig != null)
    {
      _urlHandler.RemoveURLConfig(_urlGoBackByConfig);
      _urlGoBackByConfig = null;
    }

    if (_urlGoBackToConfig != null)
    {
      _urlHandler.RemoveURLConfig(_urlGoBackToConfig);
      _urlGoBackToConfig = null;
    }

    if (_urlGoBackPastConfig != null)
    {
      _urlHandler.RemoveURLConfig(_urlGoBackPastConfig);
      _urlGoBackPastConfig = null;
    }

    hostApp.GetEventManager().DetachListener(this, UIManager.EventAppendToLayer);
    hostApp.GetEventManager().DetachListener(this, UIManager.EventReplaceLayer);
    hostApp.GetEventManager().DetachListener(this, UIManager.EventRemoveFromLayer);
    hostApp.GetEventManager().DetachListener(this, UIManager.EventDismissAllFromLayer);

    // Layers stay in the list; only their elements are dismissed, with terminating passed to each
    // DismissElement call.
    for (int i = 0; i < _layers.Count; ++i) {
      DismissAllFromLayer(_layers[i].ID, true);
    }

    _app = null;
    _urlHandler = null;

    if (_tendrilManager != null)
    {
      _tendrilManager.Teardown();
      _tendrilManager = null;
    }

    if (_inputProcessor != null)
    {
      _inputProcessor.Teardown();
      _inputProcessor = null;
    }

    if (_popupManager != null)
    {
      _popupManager.Teardown();
      _popupManager = null;
    }
  }

  // END Frameworks stuff

  //-------------------------------------------------

  public bool IsTransitioning { get; private set; }

  /// <summary>
  /// Runs only when the action queue is idle, unless allowWhileQueueIsBusy is set; otherwise the
  /// request is logged and dropped, not delayed. The panel is opened inside a queued TransitionUI
  /// action. The in-half of the transition starts once the screen tendril reports a lifecycle
  /// status for the new element, through the callback passed to _Show.
  /// </summary>
  public void Show(string panelId, object param = null, UIGroupStack.ShowFlag legacyShowFlags = UIGroupStack.ShowFlag.None, int layerIndex = (int)UILayerEnums.DefaultScreenLayer, UITransition transition = null, System.Action onComplete = null, string groupIdentifier = null, bool allowWhileQueueIsBusy=false, TendrilFlag tendrilFlags = TendrilFlag.None, Action onClosed = null) {
    if (!QueueIsBusy || allowWhileQueueIsBusy)
    {
      DebugUtils.Assert(!string.IsNullOrEmpty(panelId), "Panel ID cannot be empty or null", true);

      TransitionUI(transition, onSwitchComplete =>
                   {
                     _Show(panelId, param, legacyShowFlags,
                           layerIndex, groupIdentifier, tendrilFlags,
                           onClosed,
                           (status, _resurrectionCount) => SingleUseCallback.Invoke(onSwitchComplete)
                     );
                   }, onComplete);
    }
    else
    {
      LoggingManager.Log("Ignoring Show " + panelId + " because a UI transition is currently in progress.");
    }
  }

  /// <summary>
  /// Maps the legacy Overlay flag onto tendril collections. Example: with Shop as the current
  /// collection, showing Confirm with Overlay opens it inside Shop; without Overlay a collection
  /// named Confirm is pushed, unless Confirm is already current.
  /// </summary>
  private void _Show(string panelId, object param, UIGroupStack.ShowFlag legacyShowFlags, int layerIndex, string groupIdenfifier, TendrilFlag tendrilFlags, Action onClosed, Action<UIScreenTendril.LifecycleStatus, int> onElementLifecycle=null)
  {
    // The (newer tendril based) show method supports overlay/non-overlay behavior.
    // just convert the legacy show flags into the management structures now, since
    // we don't want to use them anymore on a rainy day.
    bool isOverlayFlag = (legacyShowFlags & UIGroupStack.ShowFlag.Overlay) != 0;
    string groupId = isOverlayFlag && TendrilManager.Current != null
      ? TendrilManager.Current.Id
      : panelId;

    var currentCollection = TendrilManager.Current;
    // A collection is pushed only when the current one has a different id, so showing the panel
    // whose id names the current collection reuses that collection.
    if (currentCollection == null || currentCollection.Id != groupId)
      currentCollection = TendrilManager.PushTendrilCollection(groupId, TargetPrioritizerType.Depth);

    // The panel always opens on the collection's tendril named Main, with the layer, flags, close
    // callback and lifecycle callback passed through.
    var screenTendril = currentCollection.GetTendril<UIScreenTendril>("Main");

    screenTendril.Open(panelId, param, layerIndex, onClosed, tendrilFlags, onElementLifecycle);
  }

  /// <summary>
  /// Uses the same busy-queue gate as Show. The pop of n entries runs inside the queued switch, and
  /// the switch completes as soon as TendrilManager.GoBackBy returns, so the in-half of the
  /// transition waits for no element lifecycle event.
  /// </summary>
  public void GoBackBy(int n, UITransition transition = null, System.Action onComplete = null, bool allowWhileQueueIsBusy=false, bool stopAtTCBoundary=false) {
    if (!QueueIsBusy || allowWhileQueueIsBusy)
    {
      TransitionUI(transition, onSwitchComplete =>
                   {
                     TendrilManager.GoBackBy(n, stopAtTCBoundary);
                     if (onSwitchComplete != null) onSwitchComplete.Invoke();
                   }, onComplete);
    }
    else
    {
      LoggingManager.Log("Ignoring GoBackBy " + n + " because a UI transition is currently in progress.");
    }
  }

  /// <summary>
  /// Goes back to the last panelId entry plus extraPops further entries. doNothingIfUIDoesNotExist
  /// is passed straight to TendrilManager.GoBackTo, which decides what happens when the panel is
  /// absent.
  /// </summary>
  public void GoBackToUI(string panelId, int extraPops=0, bool doNothingIfUIDoesNotExist=false, UITransition transition=null, System.Action onComplete = null, bool allowWhileQueueIsBusy=false) {
    if (!QueueIsBusy || allowWhileQueueIsBusy)
    {
      DebugUtils.Assert(!string.IsNullOrEmpty(panelId), "Panel ID cannot be empty or null", true);

      TransitionUI(transition, onSwitchComplete =>
                   {
                     TendrilManager.GoBackTo(panelId, extraPops, doNothingIfUIDoesNotExist);
                     if (onSwitchComplete != null) onSwitchComplete.Invoke();
                   }, onComplete);
    }
    else
    {
      LoggingManager.Log("Ignoring GoBackToUI " + panelId + " because a UI transition is currently in progress.");
    }
  }

  /// <summary>
  /// When newParam is non-null, the data of the last panelId entry is replaced before going back.
  /// After a successful replacement, doNothingIfUIDoesNotExist is forced to false; with a null
  /// newParam or no replacement, the caller's value is used.
  /// </summary>
  public void GoBackToUIWithNewData(string panelId, object newParam, bool doNothingIfUIDoesNotExist=false, UITransition transition=null, System.Action onComplete = null, bool allowWhileQueueIsBusy=false) {
    if (!QueueIsBusy || allowWhileQueueIsBusy)
    {
      DebugUtils.Assert(!string.IsNullOrEmpty(panelId), "Panel ID cannot be empty or null", true);

      TransitionUI(transition, onSwitchComplete =>
                   {
                    bool dataWasReplaced = false;
                    if (newParam != null)
                      dataWasReplaced = TendrilManager.ReplaceDataForLastUIElement(panelId, newParam);
                     TendrilManager.GoBackTo(panelId, 0, dataWasReplaced ? false : doNothingIfUIDoesNotExist);
                     if (onSwitchComplete != null) onSwitchComplete.Invoke();
                   }, onComplete);
    }
    else
    {
      LoggingManager.Log("Ignoring GoBackToUIWithNewData " + panelId + " because a UI transition is currently in progress.");
    }
  }

  /// <summary>
  /// Works like GoBackToUIWithNewData, but GoBackTo reports through its onComplete whether it
  /// reached the panel. If it did not, _Show opens the panel with newParam and the IfCreated
  /// arguments, so the switch completes either right after the return or once the new element
  /// reports a lifecycle status.
  /// </summary>
  public void GoBackToUIWithNewDataOrCreate(string panelId, object newParam, UIGroupStack.ShowFlag legacyShowFlagsIfCreated = UIGroupStack.ShowFlag.None, int layerIndexIfCreated = (int)UILayerEnums.DefaultScreenLayer, bool doNothingIfUIDoesNotExist=false, UITransition transition=null, System.Action onComplete = null, string groupIdentifierIfCreated=null, bool allowWhileQueueIsBusy=false, TendrilFlag tendrilFlagsIfCreated=TendrilFlag.None) {
    if (!QueueIsBusy || allowWhileQueueIsBusy)
    {
      TransitionUI(transition, onSwitchComplete => {
          bool dataWasReplaced = false;
          if (newParam != null)
            dataWasReplaced = TendrilManager.ReplaceDataForLastUIElement(panelId, newParam);

          TendrilManager.GoBackTo(panelId, 0, dataWasReplaced ? false : doNothingIfUIDoesNotExist,
                                  onComplete: new SingleUseCallback<bool>(returnedToPanel => {
                                    if (returnedToPanel)
                                    {
                                      SingleUseCallback.Invoke(onSwitchComplete);
                                    }
                                    else
                                    {
                                      _Show(panelId, newParam, legacyShowFlagsIfCreated, layerIndexIfCreated, groupIdentifierIfCreated, tendrilFlagsIfCreated, null,
                                            (_status, _resurrectionCount) => SingleUseCallback.Invoke(onSwitchComplete)
                                      );
                                    }
                                  }));
        },
        onComplete);
    }
    else
    {
      LoggingManager.Log("Ignoring GoBackToUIWithNewDataOrCreate " + panelId + " because a UI transition is currently in progress.");
    }
  }

  /// <summary>
  /// Unlike the navigation calls, this is always queued, with no busy check and no transition. It
  /// closes the last panelId element, runs onCompleteUIKill, and then releases the queue.
  /// </summary>
  public void KillLastUI(string panelId, System.Action onCompleteUIKill = null, bool _wakePreviousUI = true) {
    QueueUIAction(delegate(System.Action onCompleteExecution) {
      TendrilManager.CloseLastUIElement(panelId);

      if (onCompleteUIKill != null)
        onCompleteUIKill();

      onCompleteExecution();
    });
  }

  /// <summary>
  /// Runs immediately rather than through the queue, so it can change data while queued transitions
  /// are still pending.
  /// </summary>
  public void SetNewDataForLastUI(string panelId, object newParam) {
    TendrilManager.ReplaceDataForLastUIElement(panelId, newParam);
  }

  /// <summary>
  /// Perform the specified asynchronous transition operation, invoking "onCompleteTransition" when
  /// the entire operation is complete and the UI is in its final transitioned state.
  /// </summary>
  private void TransitionUI(UITransition transition, System.Action<SingleUseCallback> switchUIHandler, System.Action onCompleteTransition) {
    QueueUIAction(delegate(System.Action onCompleteExecution) {
      // The caller's completion runs before onCompleteExecution frees the pump for the next queued
      // action.
      var executionFinishedCallback = new System.Action(delegate() {
        if (onCompleteTransition != null)
          onCompleteTransition();

        onCompleteExecution();
      });

      if (transition != null)
      {
        IsTransitioning = true;
        InputBlocker.PushBlock();
        transition.TransitionOut(delegate ()
        {
          switchUIHandler(new SingleUseCallback(delegate () {
            transition.TransitionIn(delegate ()
            {
              IsTransitioning = false;
              InputBlocker.PopBlock();
              executionFinishedCallback();
            });
          }));
        });
      }
      else
      {
        // IsTransitioning is raised even without a transition, which pauses InputProcessor updates
        // in OnUpdate until the switch signals completion.
        IsTransitioning = true;
        switchUIHandler(new SingleUseCallback(delegate () {
          IsTransitioning = false;
          executionFinishedCallback();
        }));
      }
    });
  }

  /// <summary>
  /// Each action receives a completion callback, and the pump starts no later action until that
  /// callback is called.
  /// </summary>
  private void QueueUIAction(System.Action<System.Action> action) {
    queue.Enqueue(action);
  }

  /// <summary>
  /// The queue counts as busy while an action runs, or while actions wait and the pump is free to
  /// start them. With a blocked pump, waiting actions and nothing running, it counts as idle, so
  /// new Show requests are still accepted and queued behind the waiting ones.
  /// </summary>
  public bool QueueIsBusy { get { return currentAction != null || (!IsPumpBlocked && HasQueuedActions); } }
  public bool HasQueuedActions { get { return queue.Count > 0; } }

  public bool IsPumpBlocked { get { return pumpBlockageTokens.Count > 0; } }
  /// <summary>
  /// Returns a fresh GUID token. While any token is held, OnUpdate starts no queued action, though
  /// an action already running carries on.
  /// </summary>
  public string BlockPump()
  {
    string s = Guid.NewGuid().ToString();
    pumpBlockageTokens.Add(s);
    return s;
  }

  /// <summary>
  /// Caller *sets* the provided token to null
  /// </summary>
  public string UnblockPump(string token)
  {
    // A token that is not held, such as one already removed, is returned unchanged and unblocks
    // nothing; null stays null.
    if (token != null && pumpBlockageTokens.Remove(token))
      return null;
    return token;
  }

  /// <summary>
  /// The action the pump has started; only the completion callback handed to it clears this field.
  /// </summary>
  private Action<Action> currentAction;
  private Queue<Action<Action>> queue = new Queue<Action<Action>>();
  private HashSet<string> pumpBlockageTokens = new HashSet<string>();

  /// <summary>
  /// Starts queued actions in order. An action that finishes synchronously clears currentAction
  /// inside its own call, so the loop starts the next one in the same frame. An asynchronous action
  /// leaves currentAction set, and the loop waits for a later frame.
  /// </summary>
  public void OnUpdate()
  {
    while (!IsPumpBlocked && currentAction == null && queue.Count > 0)
    {
      currentAction = queue.Dequeue();
      currentAction(delegate() {
        currentAction = null;
      });
    }

    if (TendrilManager != null)
    {
      TendrilManager.OnUpdate();
    }

    if (PopupManager != null)
    {
      PopupManager.OnUpdate();
    }

    // Input is not processed while a switch is in progress or while RalveRen reports that it is
    // connecting.
    if (InputProcessor != null && !IsTransitioning && !RalveRen.Instance.IsBusyConnecting)
    {
      InputProcessor.OnUpdate();
    }
  }

  /// <summary>
  /// Reads n, transition, tcbound and uicommandmode from the query. Any n below 1, such as 0 or -2,
  /// is raised to 1, so at least one entry is requested. A missing tcbound means false, and only
  /// uicommandmode=alwaysadd bypasses the busy check. The URL is swallowed even when the request is
  /// dropped as busy.
  /// </summary>
  private void HandleGoBackByUrl(string url, List<KeyValuePair<string, string>> paramList, out bool shouldSwallowUrl)
  {
    Json.Value json = StringlyTypedJsonHelper.QueryStringToJsonObject(paramList);
    int backCount = Mathf.Max(1, json[UI_DATA_N].AsInt);

    // transition option
    UITransitionManager.Transition transitionChoice =
      Json.Converter.AsEnum<UITransitionManager.Transition>(json[UI_DATA_TRANSITION]);

    Json.Value tcBoundV = json[UI_DATA_TC_BOUND];
    bool tcBound = tcBoundV.IsNull ? false : tcBoundV.AsBoolean;

    Json.Value cmV = json[UI_DATA_COMMAND_MODE];
    bool alwaysAdd = false;
    if (!cmV.IsNull)
    {
      alwaysAdd = cmV.AsString == UI_COMMANDMODE_ALWAYS_ADD;
    }

    GoBackBy(backCount, UITransitionManager.GetTransition(transitionChoice), allowWhileQueueIsBusy: alwaysAdd, stopAtTCBoundary: tcBound);
    shouldSwallowUrl = true;
  }

  /// <summary>
  /// Requires uikey and logs an error without it. doNothingIfItemIsAbsent defaults to true, and
  /// only uirollback=destructive turns it off. After the control keys are stripped, the leftover
  /// parameters become the panel's new data; when none remain, null is passed and no data is
  /// replaced.
  /// </summary>
  private void HandleGoBackToUrl(string url, List<KeyValuePair<string, string>> paramList, out bool shouldSwallowUrl)
  {
    Json.Value json = StringlyTypedJsonHelper.QueryStringToJsonObject(paramList);
    Json.Value panelId = json[UI_DATA_KEY];
    if (!string.IsNullOrEmpty(panelId.AsString))
    {
      UITransitionManager.Transition transitionChoice =
        Json.Converter.AsEnum<UITransitionManager.Transition>(json[UI_DATA_TRANSITION]);

      Json.Value rollbackValue = json[UI_DATA_ROLLBACK];
      bool doNothingIfItemIsAbsent = true;
      if (!rollbackValue.IsNull)
      {
        doNothingIfItemIsAbsent = rollbackValue.AsString != UI_ROLLBACK_DESTRUCTIVE;
      }

      Json.Value cmV = json[UI_DATA_COMMAND_MODE];
      bool alwaysAdd = false;
      if (!cmV.IsNull)
      {
        alwaysAdd = cmV.AsString == UI_COMMANDMODE_ALWAYS_ADD;
      }

      ClearUIValuesFromJson(json);

      GoBackToUIWithNewData(panelId.AsString,
        json.Size > 0 ? json : null,
        doNothingIfItemIsAbsent, UITransitionManager.GetTransition(transitionChoice), allowWhileQueueIsBusy: alwaysAdd);
    }
    else
    {
      LoggingManager.LogError("UI URI has no UI key: " + url);
    }

    shouldSwallowUrl = true;
  }

  /// <summary>
  /// Works like the gobackto handler, but also passes n, raised to at least 1, as extraPops to
  /// GoBackToUI. The query is neither stripped nor forwarded, because GoBackToUI takes no panel
  /// data.
  /// </summary>
  private void HandleGoBackPastUrl(string url, List<KeyValuePair<string, string>> paramList, out bool shouldSwallowUrl)
  {
    Json.Value json = StringlyTypedJsonHelper.QueryStringToJsonObject(paramList);
    Json.Value panelId = json[UI_DATA_KEY];
    if (!string.IsNullOrEmpty(panelId.AsString))
    {
      int extraInStackPops = Mathf.Max(1, json[UI_DATA_N].AsInt);

      UITransitionManager.Transition transitionChoice =
        Json.Converter.AsEnum<UITransitionManager.Transition>(json[UI_DATA_TRANSITION]);

      Json.Value rollbackValue = json[UI_DATA_ROLLBACK];
      bool doNothingIfItemIsAbsent = true;
      if (!rollbackValue.IsNull)
      {
        doNothingIfItemIsAbsent = rollbackValue.AsString != UI_ROLLBACK_DESTRUCTIVE;
      }

      Json.Value cmV = json[UI_DATA_COMMAND_MODE];
      bool alwaysAdd = false;
      if (!cmV.IsNull)
      {
        alwaysAdd = cmV.AsString == UI_COMMANDMODE_ALWAYS_ADD;
      }

      GoBackToUI(panelId.AsString, extraInStackPops, doNothingIfItemIsAbsent, UITransitionManager.GetTransition(transitionChoice), allowWhileQueueIsBusy: alwaysAdd);
    }
    else
    {
      LoggingManager.LogError("UI URI has no UI key: " + url);
    }

    shouldSwallowUrl = true;
  }

  /// <summary>
  /// Turns the query into one of two calls. With uirollback set to safe or destructive, it uses
  /// GoBackToUIWithNewDataOrCreate; any other value, or none, opens a new panel through Show. Safe
  /// ends up passing true as doNothingIfUIDoesNotExist, while destructive passes false.
  /// </summary>
  private void HandleShowUrl(string url, List<KeyValuePair<string, string>> paramList, out bool shouldSwallowUrl)
  {
    Json.Value json = StringlyTypedJsonHelper.QueryStringToJsonObject(paramList);
    Json.Value panelId = json[UI_DATA_KEY];
    if (!string.IsNullOrEmpty(panelId.AsString))
    {
      bool sameUIHandling = false;
      bool doNothingIfItemIsAbsent = false;
      Json.Value rollbackValue = json[UI_DATA_ROLLBACK];
      if (!rollbackValue.IsNull)
      {
        switch(rollbackValue.AsString)
        {
        case UI_ROLLBACK_SAFE:
          sameUIHandling = true;
          break;
        case UI_ROLLBACK_DESTRUCTIVE:
          sameUIHandling = true;
          doNothingIfItemIsAbsent = true;
          break;
        }
      }

      Json.Value layer = json[UI_DATA_LAYER];
      // Layer used when uilayer is absent; a value that is present is converted to UILayerEnums by
      // the JSON converter and cast to int.
      int layerInt = 60;
      if (!layer.IsNull)
      {
        layerInt = (int)Json.Converter.AsEnum<UILayerEnums>(layer);
      }

      Json.Value uiOperationFlags = json[UI_DATA_UI_FLAGS];
      UIGroupStack.ShowFlag showFlags = UIGroupStack.ShowFlag.None;
      if (!uiOperationFlags.IsNull)
      {
        // Flags are separated by '+', and each token is converted and OR-ed in. For example,
        // uiflags=Overlay sets the Overlay show flag, which _Show turns into joining the current
        // collection.
        var flagStrings = uiOperationFlags.AsString.Split('+');
        for( int i=0; i<flagStrings.Length; ++i)
          showFlags |= Json.Converter.AsEnum<UIGroupStack.ShowFlag>(Json.Factory.CreateString(flagStrings[i]));
      }

      var newUiOperationFlags = uiOperationFlags;
      TendrilFlag newTCFlags = TendrilFlag.None;
      // The same uiflags string is parsed a second time as TendrilFlag, so one list feeds both
      // flag sets.
      if (!newUiOperationFlags.IsNull)
      {
        var flagStrings = newUiOperationFlags.AsString.Split('+');
        for( int i=0; i<flagStrings.Length; ++i)
          newTCFlags |= Json.Converter.AsEnum<TendrilFlag>(Json.Factory.CreateString(flagStrings[i]));
      }

      UITransitionManager.Transition transitionChoice =
        Json.Converter.AsEnum<UITransitionManager.Transition>(json[UI_DATA_TRANSITION]);

      Json.Value cmV = json[UI_DATA_COMMAND_MODE];
      bool alwaysAdd = false;
      if (!cmV.IsNull)
      {
        alwaysAdd = cmV.AsString == UI_COMMANDMODE_ALWAYS_ADD;
      }

      // Here the stripped query is always passed on as panel data, even when no keys remain,
      // unlike in the gobackto handler.
      ClearUIValuesFromJson(json);

      if (sameUIHandling)
      {
        GoBackToUIWithNewDataOrCreate(panelId.AsString, json, showFlags, layerInt, !doNothingIfItemIsAbsent, UITransitionManager.GetTransition(transitionChoice), allowWhileQueueIsBusy: alwaysAdd, tendrilFlagsIfCreated: newTCFlags);
      }
      else
      {
        Show(panelId.AsString, json, showFlags, layerInt, UITransitionManager.GetTransition(transitionChoice), null, null, allowWhileQueueIsBusy: alwaysAdd, tendrilFlags:newTCFlags);
      }
    }
    else
    {
      LoggingManager.LogError("UI URI has no UI key: " + url);
    }

    shouldSwallowUrl = true;
  }

  /// <summary>
  /// Removes the routing keys in place so that only panel parameters remain; n is not one of the
  /// keys removed.
  /// </summary>
  private void ClearUIValuesFromJson(Json.Value json)
  {
    json.Remove(UI_DATA_KEY);
    json.Remove(UI_DATA_ROLLBACK);
    json.Remove(UI_DATA_TC_BOUND);
    json.Remove(UI_DATA_LAYER);
    json.Remove(UI_DATA_UI_FLAGS);
    json.Remove(UI_DATA_TRANSITION);
    json.Remove(UI_DATA_COMMAND_MODE);
  }

  /// <summary>
  /// Dispatches the four layer events by name; the event data is the object array built by the
  /// matching Queue method, with the layer index first. Returns true for these four names and false
  /// for any other.
  /// </summary>
  public bool HandleEvent(IEvent evt) {
    if (evt.GetName() == EventAppendToLayer) {
      object[] e = evt.GetData() as object[];
      AppendToLayer((int)e[0], e[1] as string, e[2]);
      return true;
    } else if (evt.GetName() == EventReplaceLayer) {
      object[] e = evt.GetData() as object[];
      ReplaceLayer((int)e[0], e[1] as string, e[2]);
      return true;
    } else if (evt.GetName() == EventRemoveFromLayer) {
      object[] e = evt.GetData() as object[];
      RemoveFromLayer((int)e[0], e[1] as GameObject);
      return true;
    } else if (evt.GetName() == EventDismissAllFromLayer) {
      object[] e = evt.GetData() as object[];
      DismissAllFromLayer((int)e[0]);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Defers AppendToLayer through the app's event manager; the panel is created only when
  /// HandleEvent receives the event, so nothing is returned here.
  /// </summary>
  public void QueueAppendToLayer(int layerIndex, string panelId, object param = null) {
    IEvent evt = new ObjectEvent(EventAppendToLayer,
                                 new object[] { layerIndex, panelId, param });

    _app.GetEventManager().QueueEvent(evt);
  }

  public void QueueReplaceLayer(int layerIndex, string panelId, object param = null) {
    IEvent evt = new ObjectEvent(EventReplaceLayer,
                                 new object[] { layerIndex, panelId, param });

    _app.GetEventManager().QueueEvent(evt);
  }

  public void QueueRemoveFromLayer(int layerIndex, GameObject target) {
    IEvent evt = new ObjectEvent(EventRemoveFromLayer,
                                 new object[] { layerIndex, target });

    _app.GetEventManager().QueueEvent(evt);
  }

  public void QueueDismissAllFromLayer(int layerIndex) {
    IEvent evt = new ObjectEvent(EventDismissAllFromLayer,
                                 new object[] { layerIndex });

    _app.GetEventManager().QueueEvent(evt);
  }

  // Plow through - the callback style here is gonna get me SO much trouble
  // down the road but I'm *so* close on milestone!
  public void AppendToLayerFromBundleOrResource(int layerIndex, string panelId,
                                                object param = null,
                                                System.Action<UIElement> onSetup = null,
                                                System.Action<bool, GameObject> onInstantiated = null,
                                                bool preferBundled = false,
                                                bool blockInputOnBundleLoad = false) {
    // Loading may finish later. On success, onSetup runs on the UIElement before the element joins
    // the layer, and then any stored highlight is reapplied and camera visibility updated.
    // onInstantiated runs after both success and failure, receiving the success flag and an object
    // that can be null.
    InstantiateUIElementFromBundleOrResource(panelId, GetOrCreateUIRootNode(),
      delegate(bool success, GameObject go) {
        if (success) {
          UIElement uiElement = go.GetComponent<UIElement>();
          if (onSetup != null)
            onSetup(uiElement);
          GetLayer(layerIndex).AddElement(go, 1, layerIndex, param);
          AddHighlightForElement(uiElement);
          UpdateUIVisibility();
        }
        if (onInstantiated != null)
          onInstantiated(success, go);
      }
      , preferBundled, blockInputOnBundleLoad);
  }

  /// <summary>
  /// Synchronous variant that loads only from Resources; onSetup runs before AddElement, as in the
  /// bundle path.
  /// </summary>
  public GameObject AppendToLayer(int layerIndex, string panelId, object param = null, System.Action<UIElement> onSetup = null) {
    UILayer layer = GetLayer(layerIndex);

    Transform parent = GetOrCreateUIRootNode();
    GameObject go = InstantiateUIElement(panelId, parent);
    UIElement uiElement = go.GetComponent<UIElement>();
    if (onSetup != null)
      onSetup(uiElement);

    layer.AddElement(go, 1, layerIndex, param);
    AddHighlightForElement(uiElement);

    UpdateUIVisibility();

    return go;
  }

  /// <summary>
  /// Adopts an existing element: it is reparented under the UI root, and its local position,
  /// rotation and scale are reset before it joins the layer.
  /// </summary>
  public GameObject AppendToLayer(int layerIndex, UIElement element, object param = null) {
    UILayer layer = GetLayer(layerIndex);

    Transform parent = GetOrCreateUIRootNode();

    element.transform.parent = parent;
    element.transform.localPosition = Vector3.zero;
    element.transform.localRotation = Quaternion.identity;
    element.transform.localScale = Vector3.one;

    GameObject go = element.gameObject;
    layer.AddElement(go, 1, layerIndex, param);
    AddHighlightForElement(element.GetComponent<UIElement>());

    UpdateUIVisibility();

    return go;
  }

  /// <summary>
  /// Dismisses every element already on the layer first, and then appends the new panel.
  /// </summary>
  public GameObject ReplaceLayer(int layerIndex, string panelId, object param = null, System.Action<UIElement> onSetup = null) {
    DismissAllFromLayer(layerIndex);
    return AppendToLayer(layerIndex, panelId, param, onSetup);
  }

  /// <summary>
  /// Dismisses without terminating, updates camera visibility, and returns the layer's own result.
  /// </summary>
  public bool RemoveFromLayer(int layerIndex, GameObject target) {
    UILayer layer = GetLayer(layerIndex);
    var retVal = layer.DismissElement(target, terminating:false);

    UpdateUIVisibility();
    return retVal;
  }

  public bool IsLayerEmpty(int layerIndex) {
    UILayer layer = GetLayer(layerIndex);
    return layer.Count == 0;
  }

  /// <summary>
  /// Dismisses the top element until the layer is empty, so the loop ends only if each
  /// DismissElement call removes the element it is given. Returns the count before dismissal, which
  /// is 0 for an empty layer; an unknown ID creates that layer on the way.
  /// </summary>
  public int DismissAllFromLayer(int layerIndex, bool terminating=false) {
    UILayer layer = GetLayer(layerIndex);
    int originalLayerCount = layer.Count;

    while (layer.Count > 0) {
      GameObject go = layer.GetTopElement();
      layer.DismissElement(go, terminating:terminating);
    }

    UpdateUIVisibility();

    return originalLayerCount;
  }

  /// <summary>
  /// Adds up the counts dismissed across all existing layers, with terminating left false.
  /// </summary>
  public int DismissEverything() {
    int response = 0;
    for (int i = 0; i < _layers.Count; ++i) {
      response += DismissAllFromLayer(_layers[i].ID);
    }
    return response;
  }

  /// <summary>
  /// Make this widget whichever depth it needs to be to allow stuff in layerEnum
  /// to interact with it.  The assumption here is that all new UI elements are
  /// added at the end of UI lists, so we want to keep popups at the top of this list.
  /// </summary>
  public void OffsetDepth(GameObject obj, int layerEnum) {
    // Uses the layer's depth band, creating the layer if needed; layer 1 gives 2500 to 4999.
    UILayer layer = GetLayer(layerEnum);

    UILayer.OffsetDepth(obj, layer.MinDepth, layer.MaxDepth);
  }

  /// <summary>
  /// Checks every element of every layer for IsFullScreen. One such element is enough to switch the
  /// main camera to MIN_FAR_CLIPPING_PLANE and call blockCamLateUpdate(true); if there is none, the
  /// saved far clip is restored and the delegate is called with false. Without a main camera
  /// nothing changes.
  /// </summary>
  private void UpdateUIVisibility() {
    bool shouldInvisible = true;

    for (int i = _layers.Count; i > 0; --i) {
      var UIs = _layers[i - 1].GetElementsByType<UIElement>();
      for (int j = UIs.Length; j > 0; --j) {
        if (UIs[j - 1].IsFullScreen) {
          shouldInvisible = false;
        }
      }
    }

    if (Camera.main != null)
    {
      // only save the clipping plane if we're not already invisible
      if (!Mathf.Approximately(Camera.main.farClipPlane, MIN_FAR_CLIPPING_PLANE)) {
        _lastRealFarClipPlane = Camera.main.farClipPlane;
      }

      if (shouldInvisible) {
        Camera.main.farClipPlane = _lastRealFarClipPlane;

        // no UIs are open so we're not pumping anything from the RalveRen
        // frankly we shouldn't be doing this...
        if(blockCamLateUpdate != null)
          blockCamLateUpdate(false);

      } else {
        Camera.main.farClipPlane = MIN_FAR_CLIPPING_PLANE;

        // 3D rendering is disabled, so we pump the rest of the app from the UIManager..
        // this is the worst code.
        if(blockCamLateUpdate != null)
          blockCamLateUpdate(true);

      }
    }
  }

  /// <summary>
  /// Chooses between a Resources prefab and an asset bundle, trying the aspect-ratio-suffixed name
  /// first in both and falling back to the bare name. The Resources copy is used when it exists and
  /// either preferBundled is false or no bundle has the asset. Otherwise a bundle load starts; if
  /// neither source has the asset, the error is logged and onInstantiated gets false and null.
  /// </summary>
  public void InstantiateUIElementFromBundleOrResource(string name,
                                                       Transform parentTransform,
                                                       System.Action<bool, GameObject> onInstantiated,
                                                       bool preferBundled,
                                                       bool blockInputOnBundleLoad = false)
  {
    AssetManager am = _app == null ? null : _app.GetAssetManager();
    string nameActual = name;
    // The suffix is the aspect ratio's string form with every lowercase r removed.
    string aspRatio = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);

    bool existsInResources = _prefabAssetsByKey.ContainsKey(name + aspRatio) || _prefabAssetsByKey.ContainsKey(name);

    bool existsInBundle = am != null && am.AssetExistsInBundle(name + aspRatio);
    if (existsInBundle)
      nameActual = name + aspRatio;
    else
      existsInBundle = am != null && am.AssetExistsInBundle(name);

    if ((existsInResources) && ((!preferBundled) || (!existsInBundle))) {
      // Passes the bare name, because InstantiateUIElement tries the suffixed path itself.
      GameObject go = InstantiateUIElement(name, parentTransform);
      if (onInstantiated != null)
        onInstantiated(go != null, go);
    }
    else if (existsInBundle)
    {
      InstantiateBundledUIElement(nameActual, parentTransform, onInstantiated, blockInputOnBundleLoad);
    }
    else
    {
      LoggingManager.LogError("Cannot find UI element with name '" + name + "' in resources or bundles.");

      if (onInstantiated != null)
        onInstantiated(false, null);
    }
  }

  /// <summary>
  /// Starts an asynchronous bundle load. When blockInput is set, input stays blocked until the load
  /// callback runs, or until the failure branch below when the request could not be made; each of
  /// these two endings pops the block.
  /// </summary>
  public void InstantiateBundledUIElement(string assetName,
                                    Transform parentTransform,
                                    Action<bool, GameObject> onInstantiated,
                                    bool blockInput = false)
  {
    if (blockInput)
      InputBlocker.PushBlock();

    // status is false when there is no app or when LoadAssetAsync returns null, and in that case
    // the branch below reports the failure.
    bool status = _app != null && null != _app.GetAssetManager().LoadAssetAsync<GameObject>(assetName, delegate(AssetHandle<GameObject> handle, object _param) {
      if (blockInput)
        InputBlocker.PopBlock();
      GameObject go = null;
      if (handle.IsLoaded)
      {
        go = GameObject.Instantiate(handle.asset);
        DebugUtils.Assert(go != null, "Cannot instantiate asset ", assetName, " from bundle.");
        SetupInstantiatedUIElement(go, parentTransform);
      }

      if (go == null)
        handle.Release();
      else
      {
        // The asset handle is released when the instance is destroyed, or at once if nothing was
        // instantiated, which ties the loaded asset's lifetime to the GameObject.
        go.AddComponent<DoOnMonoBehaviourCallback>().onDestroy =
          new System.Action(handle.Release);
      }

      if (onInstantiated != null)
        onInstantiated(go != null, go);
    }); // bleh so gross !!

    if (!status)
    {
      if (blockInput)
        InputBlocker.PopBlock();

      if (onInstantiated != null)
        onInstantiated(false, null);
    }
  }

  /// <summary>
  /// Synchronous and Resources-only. It looks up the panel's path and loads it with the
  /// aspect-ratio suffix under UIPath, falling back to the unsuffixed path, so a panel id mapped to
  /// path P tries P plus the suffix first and then P. Missing ids or assets are reported through
  /// assertions.
  /// </summary>
  public GameObject InstantiateUIElement(string panelId, Transform parentTransform) {
    DebugUtils.Assert(_prefabAssetsByKey.ContainsKey(panelId), "Prefab path not specified ", panelId);

    string prefabPath = _prefabAssetsByKey[panelId];

    string file = string.Empty;
    UnityEngine.Object fileLoad = null;

    string aspRatio = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
    file = FileUtils.MakeFilePath(UIPath, prefabPath + aspRatio);

    fileLoad = Resources.Load(file);

    if (fileLoad == null)
    {
      file = FileUtils.MakeFilePath(UIPath, prefabPath);
      fileLoad = Resources.Load(file);
    }

    DebugUtils.Assert(fileLoad != null, "Cannot find asset ", prefabPath);

    GameObject panel = UnityEngine.Object.Instantiate(fileLoad) as GameObject;
    DebugUtils.Assert(panel != null, "Cannot instantiate asset ", prefabPath);

    SetupInstantiatedUIElement(panel, parentTransform);

    return panel;
  }

  /// <summary>
  /// Activates the panel and resets its local transform under the given parent.
  /// </summary>
  private void SetupInstantiatedUIElement(GameObject panel, Transform parentTransform) {
    panel.SetActive(true);
    panel.transform.SetParent(parentTransform);
    panel.transform.localPosition = Vector3.zero;
    panel.transform.localRotation = Quaternion.identity;
    panel.transform.localScale = Vector3.one;

    // If the UI panel is going to be parented to another widget
    // it is likely a popup, so check it's depth and add enough to be
    // in the right range.
    if (parentTransform.GetComponent<UIWidget>() != null) {
      // Example: a parent at depth 40 moves the panel's widgets into depths 41 to 1040.
      int depth = FrameworkUIHelpers.GetWidgetDepth(parentTransform);
      UILayer.OffsetDepth(panel, depth + 1, depth + 1000);
    }
  }

  /// <summary>
  /// A null NextSceneID, or one equal to the active scene's name, counts as an in-scene switch: the
  /// target layer is replaced with the next screen, and the return value says whether a panel was
  /// created. Any other scene is handed to the app and reported as true at once.
  /// </summary>
  public bool Transition(TransitionInfo transition) {
    bool isIntraScene = transition.NextSceneID == null ||
      transition.NextSceneID == SceneManager.GetActiveScene().name;

    if (isIntraScene) {
      return ReplaceLayer(transition.NextUIScreenLayer,
                          transition.NextUIScreenID,
                          transition.NextUIScreenParam) != null;
    } else {
      _app.TriggerTransition(transition);

      return true;
    }
  }

  /// <summary>
  /// Passes index i to the current tendril's prioritized peek and returns that element's PanelId,
  /// or null when there is no element or it has no UIElement.
  /// </summary>
  public string PeekAtStackPanel(int i) {
    UIElementsManager.ElementController element = TendrilManager.PriorityPeekAtCurrentTendril(i);
    return (element != null && element.Element != null) ? element.Element.PanelId : null;
  }

  /// <summary>
  /// Created once and then cached. An existing scene UIRoot is adopted: its UICamera child becomes
  /// the parent node, its current children are registered in layer 0, and the root survives scene
  /// loads. Otherwise a root prefab is instantiated and kept across loads in the same way.
  /// </summary>
  private Transform GetOrCreateUIRootNode() {
    if (_uiRootNode == null) {
      // If there's a UIRoot in the scene, we just need to shed it of its prefab wrapping
      UIRoot sceneRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
      if (sceneRoot != null) {
        _uiRootNode = sceneRoot.transform.GetComponentInChildren<UICamera>().transform;

        // Add the pre-existing top level elements to the base layer.
        foreach (Transform child in _uiRootNode)
          GetLayer(0).AddElement(child.gameObject);

        UnityEngine.Object.DontDestroyOnLoad(sceneRoot);
      } else {
        UnityEngine.Object rootPrefab = Resources.Load(Files.uiRootPrefab);
        GameObject uiRoot = UnityEngine.Object.Instantiate(rootPrefab) as GameObject;
        UnityEngine.Object.DontDestroyOnLoad(uiRoot);
        _uiRootNode = uiRoot.transform.GetComponentInChildren<UICamera>().transform;
      }
    }

    return _uiRootNode;
  }

  /// <summary>
  /// Remembers a highlight by its UIHighlight name so it can be reapplied when an element is
  /// appended again. The constructor reads param.highlight, so that must be non-null at that point.
  /// The stored name lets FindHighlightIfMissing find a replacement among the element's children
  /// once the stored reference compares equal to null, as a destroyed Unity object does.
  /// </summary>
  private class HighlightInfo
  {
    public int layer;
    public string ui;
    public string highlightName;
    public UIHighlightControllerParams param;

    public HighlightInfo(int layer, string ui, UIHighlightControllerParams param)
    {
      DebugUtils.Assert(param != null, "Highlight info created with no param!");
      this.layer = layer;
      this.ui = ui;
      this.highlightName = param.highlight.highlightName;
      this.param = param;
    }

    public void FindHighlightIfMissing(UIElement rootElement)
    {
      if (param.highlight == null)
      {
        param.highlight = Array.Find(rootElement.GetComponentsInChildren<UIHighlight>(), h => h.highlightName == highlightName);
      }
    }
  }

  /// <summary>
  /// Keyed by the GameObject name of the root element, so any element appended later under the same
  /// name picks up the highlight.
  /// </summary>
  private Dictionary<string, HighlightInfo> _highlights = new Dictionary<string, HighlightInfo>();

  /// <summary>
  /// Called on every append. When a stored highlight's key equals the element's GameObject name,
  /// the highlight is applied and recorded as current.
  /// </summary>
  private void AddHighlightForElement(UIElement element) {
    if (element != null)
    {
      HighlightInfo highlightInfo;
      if (_highlights.TryGetValue(element.gameObject.name, out highlightInfo))
      {
        highlightInfo.FindHighlightIfMissing(element);
        element._SetHighlight(highlightInfo.layer, highlightInfo.ui, highlightInfo.param);
        _currentHighlight = highlightInfo.param.highlight;
      }
    }
  }

  /// <summary>
  /// Because highlighting system is currently assuming multi layer ui now, some new ui systems 
  /// (popup) conflict with this system.
  /// In the event of re-highlighting the UI on UI
  /// The UI in the highlight will use the old highlight system with a cutout and highlight
  /// The popups will use new pointer system,
  /// This will make sure highlights on popups will show up over dims
  /// </summary>
  public void MakeHighlightCurrent(int highlightLayer, string highlightUI, UIHighlightControllerParams highlightParams)
  {
    // Finds the highlight's root element under the UI root; when there is none, a UIElement is
    // added to the highlight object itself.
    var element = RootUIElementFor(highlightParams.highlight.transform);
    if(element == null)
    {
      highlightParams.highlight.gameObject.AddComponent<UIElement>();
      element = highlightParams.highlight.gameObject.GetComponent<UIElement>();
    }
    var key = element.gameObject.name;
    _highlights[key] = new HighlightInfo(highlightLayer, highlightUI, highlightParams);
    // The click callback is wrapped so that a click clears the current highlight, drops the stored
    // entry and removes the highlight from the element before the caller's callback runs.
    Action originalCallback = highlightParams.clickCallback;
    highlightParams.clickCallback = () => {
      _currentHighlight = null;
      _highlights.Remove(key);
      element._RemoveHighlight();
      if (originalCallback != null)
        originalCallback();
    };
    // Applied at once here, and again by AddHighlightForElement whenever an element with the same
    // name is appended.
    AddHighlightForElement(element);
  }

  /// <summary>
  /// Walks up the parents until the next one is the UI root node and returns that child's
  /// UIElement; for root/Panel/Group/Button it returns Panel's. Once the root node exists, a
  /// transform outside it walks past the top of the scene and yields null.
  /// </summary>
  public UIElement RootUIElementFor(Transform element)
  {
    Transform parent = element;
    while (parent != null && parent.parent != parent && parent.parent != _uiRootNode) {
      parent = parent.parent;
    }
    return parent == null ? null : parent.GetComponent<UIElement>();
  }

  /// <summary>
  /// Set when a stored highlight is applied, and cleared by the wrapped click callback.
  /// </summary>
  private UIHighlight _currentHighlight;

  public UIHighlight GetHighlighted() {
    return _currentHighlight;
  }
}
