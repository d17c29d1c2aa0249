// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity: FB, InitDelegate). Nothing is
// sent: Init marks the SDK initialised and answers through the init callback; app events,
// activations and purchases are kept, in order, in LoggedEvents.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public static class FB
	{
		/// <summary>The app id Init was given.</summary>
		public static string AppId { get; private set; }

		/// <summary>What the game logged, one line a call, e.g. "event fb_mobile_tutorial_start".</summary>
		public static readonly List<string> LoggedEvents = new List<string>();

		public static bool IsInitialized { get; private set; }

		public static void Init(string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
			string authResponse, string javascriptSdkLocale, Action<bool> onHideUnity, InitDelegate onInitComplete)
		{
			AppId = appId;
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			LoggedEvents.Add("activate");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			string line = "event " + logEvent;
			if (valueToSum.HasValue)
			{
				line += " " + valueToSum.Value.ToString(CultureInfo.InvariantCulture);
			}
			if (parameters != null && parameters.Count > 0)
			{
				line += " " + string.Join(",", parameters.Keys);
			}
			LoggedEvents.Add(line);
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			LoggedEvents.Add("purchase " + logPurchase.ToString(CultureInfo.InvariantCulture) + " " + currency);
		}
	}
}
