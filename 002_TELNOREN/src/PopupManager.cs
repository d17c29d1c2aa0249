/*
 * Routes popup requests to popup tendrils. Requests go to a PopupsTendril looked up by id in the
 * UI manager's current tendril collection. Requests flagged global, or made when no collection is
 * current, go instead to a global tendril that this class builds on demand, updates and tears
 * down. The class listens for display-status changes and registers itself as an input receiver
 * only while the global tendril is displaying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : IEventListener, UISystem.IInputReceiver
{
	public static readonly string DISMISS_CURRENT_POPUP_EVENT = UISystem.PopupsTendril.DISMISS_CURRENT_POPUP_EVENT;
	public static readonly string FirstPopupShownMessage = UISystem.PopupsTendril.FIRST_POPUP_SHOWN_EVENT;
	public static readonly string LastPopupPoppedMessage = UISystem.PopupsTendril.LAST_POPUP_CLOSED_EVENT;

	private RalveRen _app;

	/// <summary>
	/// Both stay null until GlobalPopups is first read, and TeardownGlobalPopups resets them to
	/// null.
	/// </summary>
	private UISystem.PopupsTendril _globalPopups;
	private UISystem.UIElementsManager _globalPopupsElementsManager;

	public PopupManager(RalveRen app)
	{
		_app = app;
		_app.GetEventManager().AddListener(this, UISystem.PopupsTendril.DISPLAY_STATUS_CHANGED_EVENT);
	}

	private readonly string DefaultTendrilId = "Legacy_Popups";
	private readonly string GlobalPopupsTendrilId = "Global_Popups";

	public bool IsDisplayingPopup
	{
		get
		{
			if (_app != null && _app.GetUIManager() != null && _app.GetUIManager().TendrilManager != null && _app.GetUIManager().TendrilManager.Current != null)
			{
				bool result = false;
				// Each visited tendril overwrites result, so the value returned is that of the
				// last PopupsTendril Foreach visits; the global tendril is not consulted here.
				_app.GetUIManager().TendrilManager.Current.Foreach<UISystem.PopupsTendril>(tendril => result = tendril.IsDisplayingPopup);
				return result;
			}
			return false;
		}
	}

	public void Teardown()
	{
		TeardownGlobalPopups();

		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, UISystem.PopupsTendril.DISPLAY_STATUS_CHANGED_EVENT);
			_app = null;
		}
	}

	public void OnUpdate()
	{
		if (_globalPopups != null)
		{
			_globalPopups.OnUpdate();
		}
	}

	#region Event Listener
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == UISystem.PopupsTendril.DISPLAY_STATUS_CHANGED_EVENT && _app != null)
		{
			var data = evt.GetData() as UISystem.PopupsTendril.DisplayStatusChangedData;
			// Only the global tendril toggles input registration; status changes from other
			// tendrils are ignored, and false is returned for every event.
			if (data != null && data.tendrilId == GlobalPopupsTendrilId)
			{
				if (data.displaying)
				{
					_app.GetUIManager().InputProcessor.RegisterReceiver(this);
				}
				else
				{
					_app.GetUIManager().InputProcessor.UnregisterReceiver(this);
				}
			}
		}

		return false;
	}
	#endregion

	#region External Interface
	public string PrecreatePopup(string prefabKey, IPopupData data, int layer, int importance, Action onClosed = null, bool _permanent = false)
	{
		return _app.GetUIManager().TendrilManager.Current.GetTendril<UISystem.PopupsTendril>(DefaultTendrilId).Precreate(prefabKey, data, layer, importance, onClosed);
	}

	public bool QueuePrecreatedPopup(string popupGuid)
	{
		return _app.GetUIManager().TendrilManager.Current.GetTendril<UISystem.PopupsTendril>(DefaultTendrilId).QueuePrecreated(popupGuid);
	}

	public string QueuePopup(string prefabKey, IPopupData data, int layer = (int)UILayerEnums.DefaultPopupLayer, int importance = 0, Action onClosed = null, bool _permanent = false, string uiGroupIdentifier = null, bool queueGlobally = false)
	{
		var tendrilManager = _app.GetUIManager().TendrilManager;

		// The global tendril is also used whenever TendrilManager.Current is null; otherwise a
		// null or empty uiGroupIdentifier selects Legacy_Popups.
		if (queueGlobally || tendrilManager.Current == null)
		{
			return GlobalPopups.Queue(prefabKey, data, layer, importance, onClosed);
		}

		var tendrilId = string.IsNullOrEmpty(uiGroupIdentifier) ? DefaultTendrilId : uiGroupIdentifier;
		return tendrilManager.Current.GetTendril<UISystem.PopupsTendril>(tendrilId).Queue(prefabKey, data, layer, importance, onClosed);
	}

	public void CancelPopup(string popupGuid)
	{
		// The GlobalPopups getter builds the tendril when it is missing, so this check never skips
		// and a cancel can create the global tendril.
		if (GlobalPopups != null)
		{
			GlobalPopups.Close(popupGuid);
		}

		if (_app != null
			&& _app.GetUIManager() != null
			&& _app.GetUIManager().TendrilManager != null
			&& _app.GetUIManager().TendrilManager.Current != null)
		{
			// The guid is also closed in every PopupsTendril of the current collection, so callers
			// need not know where it was queued.
			_app.GetUIManager().TendrilManager.Current.Foreach<UISystem.PopupsTendril>(t => t.Close(popupGuid));
		}
	}

	public bool IsShowingGlobalPopup
	{
		get
		{
			return GlobalPopups.IsDisplayingPopup;
		}
	}
	#endregion

	#region Internals
	private UISystem.PopupsTendril GlobalPopups
	{
		get
		{
			// Built on first access with its own elements manager and no parent collection; it is
			// set up with RalveRen.Instance rather than _app.
			if (_globalPopups == null)
			{
				if (_globalPopupsElementsManager == null)
				{
					_globalPopupsElementsManager = new UISystem.UIElementsManager(UISystem.TargetPrioritizerType.Naive);
				}

				_globalPopups = new UISystem.PopupsTendril();
				_globalPopups.Setup(GlobalPopupsTendrilId, /* parent */ (UISystem.TendrilCollection)null, RalveRen.Instance, _globalPopupsElementsManager);
			}
			return _globalPopups;
		}
	}

	private void TeardownGlobalPopups()
	{
		// The elements manager is torn down before the tendril; nulling both lets the next
		// GlobalPopups read build fresh ones.
		if (_globalPopupsElementsManager != null)
		{
			_globalPopupsElementsManager.Teardown();
			_globalPopupsElementsManager = null;
		}

		if (_globalPopups != null)
		{
			_globalPopups.Teardown();
			_globalPopups = null;
		}
	}
	#endregion

	public int InputReceiverPriority { get { return 200; } }
	/// <summary>
	/// Back presses received while registered are forwarded to the global tendril.
	/// </summary>
	public void OnBack()
	{
		GlobalPopups.OnBack();
	}

	public static void ClosePopup(PopupBehaviour popup)
	{
		popup.Close();
	}
}
