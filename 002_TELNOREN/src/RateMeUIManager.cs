/*
 * Picks which rate-me popup screen to show for a category and rotates through that category's
 * screens across sessions. Setup starts an async load of a JSON config; OnDataLoaded parses its
 * Screens array into ScreenParams keyed by ID, while other top-level keys are categories listing
 * screen IDs. GetAssetInfoForCategory returns the next screen and starts loading its image, and
 * the new index is saved in OptionsManager only when that load calls back.
 */
using System.Collections.Generic;
using System;

public class RateMeUIManager
{
	public class ScreenParams
	{
		public string ID = String.Empty;
		public string ImageAssetName = String.Empty;

		public string InitialHeaderText;
		public string InitialDescriptionText;
		public string InitialFeedbackButtonText;
		public string InitialRateButtonText;

		public string PositiveHeaderText;
		public string PositiveDescriptionText;
		public string PositiveFeedbackButtonText;
		public string PositiveRateButtonText;

		public string NegativeHeaderText;
		public string NegativeDescriptionText;
		public string NegativeFeedbackButtonText;
		public string NegativeRateButtonText;

		public LocalizationManager localizationManager;

		public ScreenParams() { }

		/// <summary>
		/// Reads the text for the initial, positive and negative states; localizationManager is
		/// left as it was.
		/// </summary>
		public void Parse(Json.Value v)
		{
			ID = v["ID"].AsString;
			ImageAssetName = v["ImageAssetName"].AsString;

			InitialHeaderText = v["InitialHeaderText"].AsString;
			InitialDescriptionText = v["InitialDescriptionText"].AsString;
			InitialFeedbackButtonText = v["InitialFeedbackButtonText"].AsString;
			InitialRateButtonText = v["InitialRateButtonText"].AsString;

			PositiveHeaderText = v["PositiveHeaderText"].AsString;
			PositiveDescriptionText = v["PositiveDescriptionText"].AsString;
			PositiveFeedbackButtonText = v["PositiveFeedbackButtonText"].AsString;
			PositiveRateButtonText = v["PositiveRateButtonText"].AsString;

			NegativeHeaderText = v["NegativeHeaderText"].AsString;
			NegativeDescriptionText = v["NegativeDescriptionText"].AsString;
			NegativeFeedbackButtonText = v["NegativeFeedbackButtonText"].AsString;
			NegativeRateButtonText = v["NegativeRateButtonText"].AsString;
		}
	}

	// Category keys in file
	private static readonly string DefaultScreen = "Default";
	/// <summary>
	/// Followed by the category name, this forms the options key holding that category's last shown
	/// index.
	/// </summary>
	private static readonly string INDEX_KEY_PREFIX = "RateMePopupKey_";

	// Private Fields
	private OptionsManager _opts;
	private AssetManager _assets;
	private Json.Value _data;
	private bool _isLoaded;

	private Dictionary<string, ScreenParams> _screensByName;

	// Public Properties
	public bool IsLoaded { get { return _isLoaded; } }

#region Setup / Teardown

	public void Setup(OptionsManager opts, AssetManager assets)
	{
		_isLoaded = false;
		_opts = opts;
		_assets = assets;

		_screensByName = new Dictionary<string, RateMeUIManager.ScreenParams>();

		_assets.LoadAssetAsync<UnityEngine.TextAsset>(Files.RateMeConfigFile, OnDataLoaded, null, false, false);
	}

	private void OnDataLoaded(AssetHandle<UnityEngine.TextAsset> handle, object param)
	{
		if (handle != null && handle.asset != null)
		{
			_data = Json.Parser.Parse(handle.asset.text);

			_data["Screens"].ForeachArray((int i, Json.Value v) => {
				ScreenParams screen = new ScreenParams();
				screen.Parse(v);
				// A later screen with the same ID overwrites an earlier one.
				_screensByName[screen.ID] = screen;
			});

			// If the load fails, IsLoaded stays false and _data stays null, so later lookups
			// assert and return null.
			_isLoaded = true;
		}
	}

	public void Teardown()
	{
		_isLoaded = false;

		_opts = null;

		_assets = null;

		// Set to an empty object rather than null; GetCategoryJson treats both as no data.
		_data = Json.Factory.CreateObject(null);

		if (_screensByName != null)
		{
			_screensByName.Clear();
			_screensByName = null;
		}
	}

#endregion

	private Json.Value GetCategoryJson(string category)
	{
		if (_data == null || _data.IsEmpty)
		{
			DebugUtils.Assert(false, "Empty or null RateMe data!");
			return null;
		}

		Json.Value json = _data[category];

		if (json == null || json.IsNull)
		{
			DebugUtils.Assert(false, "No RateMe data exists for category: ", category);
			return null;
		}

		return json;
	}

	private int GetCurrentScreenIndex(string category)
	{
		Json.Value json = GetCategoryJson(category);
		// Defaults to -1 when nothing is saved, so the first screen shown is index 0.
		int currentScreenIndex = _opts.GetIntSlow(INDEX_KEY_PREFIX + category, -1);
		
		// A saved index past the end, such as 4 after the list shrank to 3 entries, resets to -1;
		// callers must already have checked json for null.
		if (json.IsNull || json.IsEmpty || currentScreenIndex >= json.Size)
		{
			currentScreenIndex = -1;
		}

		return currentScreenIndex;
	}

	public int GetNextScreenIndex(string category)
	{
		Json.Value json = GetCategoryJson(category);

		if (json == null || json.IsEmpty)
		{
			return -1;
		}

		// Get the next screen index
		int currentScreenIndex = GetCurrentScreenIndex(category);
		// Wraps around: with 3 screens and saved index 2, (2 + 1) % 3 gives 0.
		int nextScreenIndex = (currentScreenIndex + 1) % json.Size;

		return nextScreenIndex;
	}

	public ScreenParams GetAssetInfoForCategory(string category)
	{
		LoggingManager.Log( "Getting asset info from category: " + category );

		ScreenParams res = null;
		string nextScreenName = DefaultScreen;

		// Get category data
		Json.Value json = GetCategoryJson(category);

		// Get next screen
		int nextScreenIndex = GetNextScreenIndex(category);
		// Null when data isn't loaded or the category is missing or empty; also null further down
		// when the named screen isn't in the Screens array.
		if (json == null || nextScreenIndex < 0)
		{
			return res;
		}

		// Get screen name
		nextScreenName = json[nextScreenIndex].AsString;
		LoggingManager.Log( "next screen name: " + nextScreenName );

		// Kick off the asset load. PopupManager will pick this up asap
		ScreenParams screenData = null;
		if (_screensByName.TryGetValue(nextScreenName, out screenData))
		{
			LoggingManager.Log( "Load successful: " + nextScreenName );
			// The category is passed as the load parameter so OnNextDownloaded advances the right
			// rotation.
			_assets.LoadAssetAsync<UnityEngine.Texture2D>(screenData.ImageAssetName, OnNextDownloaded, category, false, false);
			return screenData;
		}

		return res;
	}

	private void OnNextDownloaded(AssetHandle<UnityEngine.Texture2D> handle, object p)
	{
		// Recomputes the next index from the saved one and stores it, making the returned screen
		// current; until this runs, repeated calls return the same screen.
		string category = p as string;

		// Get the next screen index
		int nextScreenIndex = GetNextScreenIndex(category);

		// Save it locally
		_opts.SetIntSlow(INDEX_KEY_PREFIX + category, nextScreenIndex);
	}
}
