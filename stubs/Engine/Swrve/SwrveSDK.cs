// Stand-in for the Swrve SDK object (global class SwrveSDK): analytics calls, listeners and the
// started flag. It sends nothing: each call the game makes once the SDK is started is recorded in
// Events, with its arguments, in order. No campaigns or pushes arrive, so the listeners are only held.
using System.Collections.Generic;
using System.Globalization;

public class SwrveSDK
{
	private readonly Dictionary<string, string> _userProperties = new Dictionary<string, string>();

	/// <summary>True once Init has run.</summary>
	public bool Initialised { get; private set; }

	public int AppId { get; private set; }
	public string ApiKey { get; private set; }
	public SwrveConfig Config { get; private set; }

	public SwrveGlobalMessageListener GlobalMessageListener;
	public SwrveGlobalCustomButtonListener GlobalCustomButtonListener;
	public SwrvePushNotificationListener PushNotificationListener;

	/// <summary>What the game sent, one line a call, e.g. "purchase sword hard_currency 5 1".</summary>
	public readonly List<string> Events = new List<string>();

	/// <summary>User properties as last updated.</summary>
	public IDictionary<string, string> UserProperties { get { return _userProperties; } }

	public void Init(int appId, string apiKey, SwrveConfig config)
	{
		AppId = appId;
		ApiKey = apiKey;
		Config = config;
		Initialised = true;
	}

	public void UserUpdate(Dictionary<string, string> attributes)
	{
		if (attributes == null)
		{
			return;
		}
		foreach (KeyValuePair<string, string> pair in attributes)
		{
			_userProperties[pair.Key] = pair.Value;
		}
		Events.Add("user " + string.Join(",", attributes.Keys));
	}

	public void NamedEvent(string name, Dictionary<string, string> payload)
	{
		Events.Add("event " + name + (payload == null ? string.Empty : " " + string.Join(",", payload.Keys)));
	}

	public void Purchase(string item, string currency, int cost, int quantity)
	{
		Events.Add(string.Format(CultureInfo.InvariantCulture, "purchase {0} {1} {2} {3}", item, currency, cost, quantity));
	}

	public void CurrencyGiven(string givenCurrency, double amount)
	{
		Events.Add(string.Format(CultureInfo.InvariantCulture, "currency_given {0} {1}", givenCurrency, amount));
	}

	public void IapGooglePlay(string productId, double productPrice, string currency, string purchaseData, string dataSignature)
	{
		Events.Add(string.Format(CultureInfo.InvariantCulture, "iap {0} {1} {2}", productId, productPrice, currency));
	}
}
