using System.Collections.Generic;

/// <summary>
/// Buys card packs for the gacha screen. A purchase goes through the store (StoreManagerV2); while
/// it is under way waitingOnTransaction is true, and when the store reports the outcome Rewards
/// holds what the pack gave (empty when the purchase failed). A pack bought from another screen
/// opens the gacha screen with its rewards; one bought again on the gacha screen only hands the
/// rewards to it.
/// </summary>
public class GachaPurchaseController : IEventListener
{
	#region Private fields

	private RalveRen _app;
	private bool _gachaUIOpen = false;
	private bool _waitingOnIAP = false;

	#endregion

	#region Properties

	/// <summary>
	/// True from a purchase until the store has answered.
	/// </summary>
	public bool waitingOnTransaction { get; set; }

	/// <summary>
	/// What the last purchase gave; null before any.
	/// </summary>
	public List<Reward> Rewards { get; private set; }

	#endregion

	public GachaPurchaseController()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		waitingOnTransaction = false;
		_waitingOnIAP = false;
		_gachaUIOpen = false;
		Rewards = null;
		_app.GetEventManager().AddListener(this, StoreManagerV2.StorePurchasedSuccessful);
		_app.GetEventManager().AddListener(this, StoreManagerV2.FailPurchasedRefreshedOfferEvent);
	}

	public void Teardown()
	{
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, StoreManagerV2.StorePurchasedSuccessful);
			_app.GetEventManager().DetachListener(this, StoreManagerV2.FailPurchasedRefreshedOfferEvent);
		}
		waitingOnTransaction = false;
		_waitingOnIAP = false;
		_gachaUIOpen = false;
		Rewards = null;
		_app = null;
	}

	#endregion

	/// <summary>
	/// Starts buying the pack. Nothing is awaited when the store could not start the purchase, or
	/// when a real-money pack cannot be bought on this device.
	/// </summary>
	public void PurchaseOffer(StoreManagerV2.StoreOffer offer)
	{
		if (_app == null)
		{
			return;
		}
		Rewards = null;
		waitingOnTransaction = true;
		_waitingOnIAP = offer != null && offer.IsIAP();

		bool started = _app.GetStoreManagerV2().PurchaseOffer(offer);
		if (!started || (_waitingOnIAP && !_app.GetPurchaseManager().IsSetup))
		{
			EndTransaction(new List<Reward>());
		}
	}

	/// <summary>
	/// Shows a bought pack's rewards: on the gacha screen when it is open, otherwise by opening it.
	/// </summary>
	public void OpenGachaUI(List<Reward> rewards, string productID)
	{
		if (_gachaUIOpen)
		{
			EndTransaction(rewards);
			return;
		}
		_gachaUIOpen = true;
		EndTransaction(rewards);
		GachaMomentUIHub.Show(rewards, productID);
	}

	public void CloseGachaUI()
	{
		_gachaUIOpen = false;
	}

	/// <summary>
	/// Coming back from the store's payment screen with no purchase left under way (the player
	/// backed out of it) ends the wait.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		if (!paused && waitingOnTransaction && _waitingOnIAP && _app != null && !_app.GetPurchaseManager().IsPurchasePending)
		{
			EndTransaction(new List<Reward>());
		}
	}

	#region IEventListener

	public bool HandleEvent(IEvent evt)
	{
		if (!waitingOnTransaction)
		{
			return false;
		}
		if (evt.GetName() == StoreManagerV2.StorePurchasedSuccessful)
		{
			EndTransaction(evt.GetData() as List<Reward> ?? new List<Reward>());
		}
		else if (evt.GetName() == StoreManagerV2.FailPurchasedRefreshedOfferEvent)
		{
			EndTransaction(new List<Reward>());
		}
		return false;
	}

	#endregion

	private void EndTransaction(List<Reward> rewards)
	{
		Rewards = rewards;
		waitingOnTransaction = false;
		_waitingOnIAP = false;
	}
}
