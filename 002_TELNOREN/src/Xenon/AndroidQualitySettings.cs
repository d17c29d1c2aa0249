/*
 * Loads the AndroidQualityProfiles text asset through the app's data manager, parses it as JSON
 * and passes the result to QualityDetection, then calls the stored callback once with the stored
 * string.
 */
using UnityEngine;
using Json;

namespace Xenon
{
	public class AndroidQualitySettings
	{
		private const string TRACKING_PLAYER_PREF_STRING = "AndroidQualitySettings::TrackingCall";
		/// <summary>
		/// Static, so a second ReloadData call before the load finishes replaces the first caller's
		/// callback and string.
		/// </summary>
		private static string _callbackString;
		private static System.Action<string> _callback;
	
		public static void ReloadData( BaseApp _app, string str, System.Action<string> onLoadCallback)
		{
			_callback = onLoadCallback;
			_callbackString = str;
			_app.GetDataManager().LoadAssetAsync<TextAsset>("AndroidQualityProfiles", OnQualitySettingsFileLoaded, null, false, false);
		}

		private static void OnQualitySettingsFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
		{
			Json.Value data = Factory.Null;
			try
			{
				//deserialize json
				data = Parser.Parse(assetHandle.asset.text);
				// Each successful load subscribes this handler again.
				QualityDetection.TrackingCallback += TrackingCallback;
				QualityDetection.CacheQualitySettingFromDataBundle( data);

				if (_callback != null)
				{
					_callback(_callbackString);
					_callback = null;
				}
			}
			catch (System.Exception ex)
			{
				// On a parse or processing failure the callback is not called and stays stored.
				Debug.LogError("Unable to load android quality settings file: " + ex.Message);
			}
		}

		private static void TrackingCallback(string description)
		{
			// The event is sent only while the PlayerPrefs key is absent, so at most once until
			// the key is deleted.
			if(!PlayerPrefs.HasKey( TRACKING_PLAYER_PREF_STRING) )
			{
				PlayerPrefs.SetInt( TRACKING_PLAYER_PREF_STRING, 1);
			
				RalveRen.Instance.GetAnalyticsManager().TrackEventCounter("xenon", 0, "qualitydetection", description, string.Empty, string.Empty, string.Empty, string.Empty, 0);
			}
		}
	}
}
