/*
 * Shows a scrolling menu of scheduled events for one campaign subtype, with one EventCardHubV2 per
 * event. OnEnter reads the subtype from the URL parameters, registers a liveEvent URL handler and
 * a listener for newly visible events, and builds the cards. Cards are pooled in _items, reused by
 * index and hidden when unused. They are rebuilt when the cached event list goes stale or a live
 * event becomes visible. OnExit stops coroutines and undoes everything OnEnter registered.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EventSelectionMenuUIController : UIElement, IEventListener
{
	private class CampaignCardPair
	{
		public EventCardHubV2 card;
		public ScheduledEvent scheduledEvent;
	}

	private class CampaignCardPairComparer : IComparer<CampaignCardPair>
	{
		/// <summary>
		/// Orders pairs by the events' time ordering, through ScheduledEvent.TimeSortComparer.
		/// </summary>
		public int Compare(CampaignCardPair a, CampaignCardPair b)
		{
			return ScheduledEvent.TimeSortComparer(a.scheduledEvent, b.scheduledEvent);
		}
	}

	[SerializeField] private UIGrid eventsGrid                        = null;
	[SerializeField] private UIScrollView eventsScrollView			  = null;
	[SerializeField] private EventCardHubV2 eventCardTemplate         = null;
	[SerializeField] private UILabel noEventsLabel                    = null;

	private UITopBarHub _topBarHub                                    = null;
	private RalveRen _app                                               = null;
	private URLHandler.URLConfigHandle _urlHandle                     = null;
	private CampaignSubType _subType                                  = CampaignSubType.None;
	private ScheduledEventsList _scheduledEventsList                  = null;
	private List<CampaignCardPair> _items                          = new List<CampaignCardPair>();

	public static readonly string UIKey = "event.selection.menu";

	public static string GetCampaignSubTypeUiUri(CampaignSubType type)
	{
		// The screen opens through the URL handler, so the subtype comes back to OnEnter as the
		// "uisubtype" parameter.
		return string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&uisubtype={3}", UIKey,
			UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.DefaultScreenLayer, type);
	}
	
	public static void Show(CampaignSubType eventSubType = CampaignSubType.None)
	{
		RalveRen.Instance.GetURLHandler().HandleURL(GetCampaignSubTypeUiUri(eventSubType));
	}

	protected override void OnEnter (int direction, object param)
	{
		// Clear out in case it lingers in editor for component selection in prefab
		eventCardTemplate.gameObject.SetActive(false);

		_app = RalveRen.Instance;
		
		// Show this now, in case we are pressing back
		eventsScrollView.panel.alpha = 1.0f;
		

		if (_app != null)
		{
			Json.Value value = param as Json.Value;
			// param is expected to be the Json.Value carrying the URL parameters built by
			// GetCampaignSubTypeUiUri.
			_subType = Json.Converter.AsEnum<CampaignSubType>(value["uisubtype"]);
			_urlHandle = _app.GetURLHandler().AddURLConfig("dccl", "liveEvent", LiveEventURLHandlerCallback);
			RefreshCards(true);
			_app.GetEventManager().AddListener(this, EventScheduleManager.LiveEventBecameVisibleMessage);
		}
	}

	private void SetupTopBar(List<ScheduledEvent> events, CampaignSubType subType)
	{
		// The top bar is built once per visit and kept across refreshes until TeardownTopBar runs.
		// Currencies are deduplicated in first-seen order: events with currencies A, none, A and B
		// give [A, B].
		if (_topBarHub == null)
		{
			List<string> currencies = new List<string>();
			for (int i = 0; i < events.Count; ++i)
			{
				if (!string.IsNullOrEmpty(events[i].Map.CurrencyID))
				{
					if (!currencies.Contains(events[i].Map.CurrencyID))
					{
						currencies.Add(events[i].Map.CurrencyID);
					}
				}
			}

			UITopBarHub.UITopBarParams tbParams = new UITopBarHub.UITopBarParams()
			{
				name = _app.GetLocalizationManager().T("tf_events_" + subType.ToString()),
				includeNativeShare = true,
				currencies = currencies,
			};

			_topBarHub = UITopBarHub.Show(tbParams);
			_topBarHub.gameObject.name = _topBarHub.gameObject.name + " (Event Selection Menu)";
		}
	}

	private void Update()
	{
		if (_scheduledEventsList != null && _scheduledEventsList.IsStale)
		{
			// Clearing the list stops this from firing again before RefreshCards replaces it.
			_scheduledEventsList = null;
			RefreshCards();
		}
	}

	private void RefreshCards(bool firstRun=false)
	{
		if (_app != null)
		{
			_scheduledEventsList = _app.GetCampaignManager().ScheduleManager.GetCachedSortedScheduledEvents(EventUtils.CacheIdForCampaignSubType(_subType), ServerTime.Now, _subType);
			SetupTopBar(_scheduledEventsList.Data, _subType);
			StartCoroutine(SetupEventCards(_scheduledEventsList.Data, firstRun));
		}
	}

	private void SetSortNamesForCards()
	{
		for (int i = 0; i < _items.Count; ++i)
		{
			// Zero-padded indices keep name order the same as list order, for example "Card-00002"
			// before "Card-00010".
			_items[i].card.gameObject.name = "Card-" + i.ToString("00000");
		}
	}

	/// <summary>
	/// This coroutine contains no yield except yield break, so it runs to completion inside
	/// StartCoroutine. Input and the UI pump stay blocked for the whole rebuild and are released at
	/// the end.
	/// </summary>
	private IEnumerator SetupEventCards(List<ScheduledEvent> events, bool firstRun)
	{
		if (_app == null)
		{
			yield break;
		}

		InputBlocker.PushBlock();
		string token = _app.GetUIManager().BlockPump();
		int i = 0;
		if (events != null)
		{
			Transform gridTransform = eventsGrid.transform;
			while (i < events.Count)
			{
				CampaignCardPair pair;
				// Existing cards are reused by position. Only indices past the pool create new
				// cards from the template.
				if (i < _items.Count)
				{
					pair = _items[i];
				}
				else
				{
					pair = new CampaignCardPair()
					{
						card = GameObject.Instantiate<EventCardHubV2>(eventCardTemplate),
						scheduledEvent = events[i]
					};
					_items.Add(pair);
				}
				pair.card.gameObject.SetActive(true);
				pair.card.transform.parent = gridTransform;
				pair.card.transform.localScale = Vector3.one;
				pair.card.Setup(events[i], _app, null, null);

				++i;
			}
		}

		// Cleanup old items
		while (i < _items.Count)
		{
			_items[i].card.gameObject.SetActive(false);
			++i;
		}
		eventsGrid.Reposition();
		eventsScrollView.ResetPosition();
		SetSortNamesForCards();

		// Laid out again after the cards are renamed.
		eventsGrid.Reposition();

		// Right after layout update
		noEventsLabel.gameObject.SetActive(events == null || events.Count == 0);

		InputBlocker.PopBlock();
		token = _app.GetUIManager().UnblockPump(token);
	}

	protected override void OnExit (int direction)
	{
		// Coroutines stop first, so no card setup runs after the cards are destroyed below.
		StopAllCoroutines();
		TeardownTopBar();
		TeardownCards();
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, EventScheduleManager.LiveEventBecameVisibleMessage);
			if (_urlHandle != null)
			{
				_app.GetURLHandler().RemoveURLConfig(_urlHandle);
				_urlHandle = null;
			}
		}
	}

	/// <summary>
	/// Every pooled card is torn down and destroyed, hidden ones included, and the pool is emptied.
	/// </summary>
	private void TeardownCards()
	{
		for (int i = 0; i < _items.Count; ++i)
		{
			if (_items[i].card != null)
			{
				_items[i].card.Teardown();
				GameObject.Destroy(_items[i].card.gameObject);
			}
		}
		_items.Clear();
	}

	private void TeardownTopBar()
	{
		if (_topBarHub != null)
		{
			_topBarHub.Remove();
			_topBarHub = null;
		}
	}

	private IEnumerator InvokeAfterTime(float delay, Action action)
	{
		// A delay of zero or less runs the action at once, without waiting a frame.
		if (delay > 0.0f)
		{
			yield return TimeCache.WaitForSeconds(delay);
		}
		action();
	}

	public bool HandleEvent(IEvent evnt)
	{
		if (evnt.GetName() == EventScheduleManager.LiveEventBecameVisibleMessage)
		{
			RefreshCards();
		}
		// Returns false for every event, including the one handled.
		return false;
	}

	public override void OnBack()
	{
		RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}",
			UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
	}

	void LiveEventURLHandlerCallback(string url, List<KeyValuePair<string, string>> args, out bool shouldSwallowURL)
	{
		// Find returns a default pair when a key is absent, so a missing campaignId or mapId
		// becomes a null string in the room parameters.
		KeyValuePair<string, string> campaignId = args.Find(x => x.Key == "campaignId");
		KeyValuePair<string, string> mapId = args.Find(x => x.Key == "mapId");

		string campaignIdString = campaignId.Value;
		string mapIdString = mapId.Value;

		MapWatchtowerRoomParams roomParams = new MapWatchtowerRoomParams();
		roomParams.campaignProtoId = campaignIdString;
		roomParams.mapProtoId = mapIdString;

		RoomUIController.Show(MapWatchtowerRoom.RoomName, roomParams);

		// Every liveEvent URL is marked as swallowed after the watchtower room is opened.
		shouldSwallowURL = true;
	}
}
