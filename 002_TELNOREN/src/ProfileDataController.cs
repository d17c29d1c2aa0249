using System.Collections.Generic;

/// <summary>
/// Feeds the currency views (top bar counters and the like) from the profile. Views attach with
/// AddView and get the recharged amount and soft max of their currency whenever UpdateData runs:
/// on each currency change, after a profile load, and once a second so recharging currencies count
/// up. A screen that plays its own spend animation can pause the ticking and show the amounts less
/// a cost until it unpauses.
/// </summary>
public class ProfileDataController : IEventListener
{
	/// <summary>
	/// Seconds between two updates of the views.
	/// </summary>
	public static readonly float TickSeconds = 1f;

	private Profile _profile;
	private RalveRen _app;
	private List<IProfileDataView> _views = new List<IProfileDataView>();
	private int _tickTask = -1;
	private bool _paused;
	private Dictionary<string, long> _pausedAmounts = new Dictionary<string, long>();

	public ProfileDataController()
	{
	}

	public void SetUp(Profile profile, RalveRen app)
	{
		_profile = profile;
		_app = app;
		_app.GetEventManager().AddListener(this, Profile.CurrencyChangedEventName);
		_tickTask = _app.AddTask(UpdateData, TickSeconds, true);
	}

	public void Teardown()
	{
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, Profile.CurrencyChangedEventName);
			_app.CancelTask(_tickTask);
		}
		_tickTask = -1;
		_views.Clear();
		_pausedAmounts.Clear();
		_paused = false;
		_profile = null;
		_app = null;
	}

	#region Views

	public void AddView(IProfileDataView view)
	{
		if (view != null && !_views.Contains(view))
		{
			_views.Add(view);
		}
	}

	public void RemoveView(IProfileDataView view)
	{
		_views.Remove(view);
	}

	/// <summary>
	/// The amount to show for a currency and its soft max. While paused, a currency with a manual
	/// decrease shows the amount taken at the pause less the decrease.
	/// </summary>
	public void GetDataCurrency(string type, out long currencyValue, out long currencySoftMaxValue)
	{
		currencyValue = 0;
		currencySoftMaxValue = 0;
		if (_profile == null || _profile.ProfileData == null)
		{
			return;
		}

		long paused;
		if (_paused && _pausedAmounts.TryGetValue(type, out paused))
		{
			currencyValue = paused;
		}
		else
		{
			currencyValue = _profile.GetCurrency(type);
		}
		currencySoftMaxValue = _profile.GetCurrencySoftMax(type);
	}

	/// <summary>
	/// Pushes the current amounts to every view. Nothing is pushed while paused.
	/// </summary>
	public void UpdateData()
	{
		if (_paused)
		{
			return;
		}
		PushToViews();
	}

	#endregion Views

	#region Pause

	/// <summary>
	/// Freezes the displayed amounts of the cost's currencies at their current amount less the cost
	/// (never below 0), shows them, and stops ticking until UnpauseAndTickCurrencyUpdate.
	/// </summary>
	public void PauseAndManuallyDecreaseCurrency(List<Currency> costs)
	{
		if (_profile == null)
		{
			return;
		}

		if (!_paused)
		{
			_pausedAmounts.Clear();
		}
		_paused = true;

		if (costs != null)
		{
			for (int i = 0; i < costs.Count; ++i)
			{
				Currency cost = costs[i];
				long current;
				if (!_pausedAmounts.TryGetValue(cost.Type, out current))
				{
					current = _profile.GetCurrency(cost.Type);
				}
				long decreased = current - cost.Value;
				_pausedAmounts[cost.Type] = decreased < 0 ? 0 : decreased;
			}
		}

		PushToViews();
	}

	/// <summary>
	/// Drops the frozen amounts and shows the real ones again.
	/// </summary>
	public void UnpauseAndTickCurrencyUpdate()
	{
		_paused = false;
		_pausedAmounts.Clear();
		UpdateData();
	}

	#endregion Pause

	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == Profile.CurrencyChangedEventName)
		{
			UpdateData();
		}
		return false;
	}

	private void PushToViews()
	{
		// A copy, so a view may detach itself while being updated.
		List<IProfileDataView> views = new List<IProfileDataView>(_views);
		for (int i = 0; i < views.Count; ++i)
		{
			long value;
			long softMax;
			GetDataCurrency(views[i].GetCurrencyType(), out value, out softMax);
			views[i].UpdateView(value, softMax);
		}
	}
}
