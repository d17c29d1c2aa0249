// Stand-in for the Adjust attribution SDK (namespace com.adjust.sdk: Adjust, AdjustConfig,
// AdjustEvent, AdjustEnvironment, AdjustLogLevel). Nothing is sent: start keeps the settings and
// every event tracked while the SDK is started and enabled is kept, in order, in TrackedEvents.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
		Production
	}

	public enum AdjustLogLevel
	{
		Info
	}

	public class AdjustConfig
	{
		public string AppToken { get; private set; }
		public AdjustEnvironment Environment { get; private set; }
		public AdjustLogLevel LogLevel { get; private set; }

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			LogLevel = logLevel;
		}
	}

	public class AdjustEvent
	{
		private readonly Dictionary<string, string> _callbackParameters = new Dictionary<string, string>();

		public string EventToken { get; private set; }
		public double? Revenue { get; private set; }
		public string Currency { get; private set; }
		public IDictionary<string, string> CallbackParameters { get { return _callbackParameters; } }

		public AdjustEvent(string eventToken)
		{
			EventToken = eventToken;
		}

		public void addCallbackParameter(string key, string value)
		{
			_callbackParameters[key] = value;
		}

		public void setRevenue(double amount, string currency)
		{
			Revenue = amount;
			Currency = currency;
		}
	}

	public static class Adjust
	{
		private static bool _enabled = true;

		/// <summary>The settings of the last start, or null before it.</summary>
		public static AdjustConfig Config { get; private set; }

		/// <summary>Events tracked while started and enabled, in order.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		public static void start(AdjustConfig config)
		{
			Config = config;
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			if (Config == null || !_enabled || adjustEvent == null)
			{
				return;
			}
			TrackedEvents.Add(adjustEvent);
		}

		public static bool isEnabled()
		{
			return _enabled;
		}

		public static void setEnabled(bool enabled)
		{
			_enabled = enabled;
		}
	}
}
