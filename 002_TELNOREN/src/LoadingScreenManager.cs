/*
 * Loads loading-screen config JSON asynchronously. The "Screens" array becomes ScreenParams keyed
 * by ID, and other top-level keys are categories whose arrays list screen IDs to rotate through.
 * The per-category position is stored in OptionsManager. GetAssetInfoForCategory returns the
 * current screen, or "Default" when no valid index is saved, and starts loading the next screen's
 * image. The saved index advances only in that load's callback, so rotation moves one step per
 * completed preload.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreenManager
{
	/// <summary>
	/// Screen ID used when a category has no valid saved index.
	/// </summary>
	private static readonly string DefaultScreen = "Default";
	/// <summary>
	/// Prefixed to the category name to form the OptionsManager key holding that category's index.
	/// </summary>
	private static readonly string INDEX_KEY_PREFIX = "LoadingPopupKey_";

	public class ScreenParams
	{
		[System.Flags]
		public enum LabelOptions
		{
			None = 0,
			ForceUppercase = 1,
		}

		public string ID = string.Empty;
		public string ImageAssetName = string.Empty;
		public string LeftText0 = string.Empty;
		public string LeftText1 = string.Empty;
		public string LeftText2 = string.Empty;
		public string LeftText3 = string.Empty;
		public string LeftText4 = string.Empty;
		public string LeftText5 = string.Empty;
		public string LeftAffinity = string.Empty;
		public string RightText0 = string.Empty;
		public string RightText1 = string.Empty;
		public string RightText2 = string.Empty;	
		public string RightText3 = string.Empty;
		public string RightText4 = string.Empty;
		public string RightText5 = string.Empty;
		public string RightAffinity = string.Empty;
		
		public bool ShowRotatingHints;
		public string SpinnerColor1;
		public string SpinnerColor2;
		public string SpinnerPos = "Left";

		/// <summary>
		/// Overwrites every field, including SpinnerPos's "Left" default.
		/// </summary>
		public void Parse(Json.Value v)
		{
			ID = v["ID"].AsString;
			ImageAssetName = v["ImageAssetName"].AsString;
			
			LeftText0 = v["LeftText0"].AsString;
			LeftText1 = v["LeftText1"].AsString;
			LeftText2 = v["LeftText2"].AsString;
			LeftText3 = v["LeftText3"].AsString;
			LeftText4 = v["LeftText4"].AsString;
			LeftText5 = v["LeftText5"].AsString;
			LeftAffinity = v["LeftAffinity"].AsString;
			
			RightText0 = v["RightText0"].AsString;
			RightText1 = v["RightText1"].AsString;
			RightText2 = v["RightText2"].AsString;
			RightText3 = v["RightText3"].AsString;
			RightText4 = v["RightText4"].AsString;
			RightText5 = v["RightText5"].AsString;
			RightAffinity = v["RightAffinity"].AsString;
			
			ShowRotatingHints = v["ShowRotatingHints"].AsBoolean;
			SpinnerColor1 = v["SpinnerColor1"].AsString;
			SpinnerColor2 = v["SpinnerColor2"].AsString;
			SpinnerPos = v["SpinnerPos"].AsString;
		}

		public void SetLabel(LocalizationManager loc, UILabel l, string text, LabelOptions flags = LabelOptions.None)
		{
			// Empty or null text hides the label; otherwise the text is treated as a localization
			// key and optionally upper-cased after translation.
			if (!string.IsNullOrEmpty(text))
			{
				l.gameObject.SetActive(true);
				string s = loc.T(text);
				if ((flags & LabelOptions.ForceUppercase) == LabelOptions.ForceUppercase)
				{
					s = s.ToUpper();
				}
				l.text = s;
			}
			else
			{
				l.gameObject.SetActive(false);
			}
		}
		
		public void SetSprite(UISprite s, string spriteName)
		{
			// An empty or null sprite name hides the sprite; otherwise the sprite is shown with
			// that name.
			if (!string.IsNullOrEmpty(spriteName))
			{
				s.gameObject.SetActive(true);
				s.spriteName = spriteName;
			}
			else
			{
				s.gameObject.SetActive(false);
			}
		}
	}

	private OptionsManager _opts;
	private AssetManager _assets;
	private Json.Value _data;
	private bool _isLoaded;
	private Dictionary<string, ScreenParams> _screensByName;
	public bool IsLoaded { get { return _isLoaded; } }

	/// <summary>
	/// Config is read through data and images through assets; IsLoaded stays false until
	/// OnDataLoaded parses the file.
	/// </summary>
	public void Setup(OptionsManager opts, AssetManager data, AssetManager assets)
	{
		_isLoaded = false;
		_opts = opts;
		_assets = assets;
		_screensByName = new Dictionary<string, ScreenParams>();

		data.LoadAssetAsync<TextAsset>(Files.LoadingScreenConfigFile, OnDataLoaded);
	}

	private void OnDataLoaded(AssetHandle<TextAsset> handle, object param)
	{
		// A missing handle or asset leaves IsLoaded false with no error. A duplicate screen ID
		// keeps the later entry.
		if (handle != null && handle.asset != null)
		{
			_data = Json.Parser.Parse(handle.asset.text);
			_data["Screens"].ForeachArray((i, v) => {
				var info = new ScreenParams();
				info.Parse(v);
				_screensByName[info.ID] = info; 
			});
			_isLoaded = true;
		}
	}

	public void Teardown()
	{
		_isLoaded = false;
		_opts = null;
		_assets = null;
		// Reset to an empty object rather than null, so later lookups hit the empty-data assert in
		// GetCategoryJson.
		_data = Json.Factory.CreateObject(null);
		if (_screensByName != null)
		{
			_screensByName.Clear();
			_screensByName = null;
		}
	}

	private Json.Value GetCategoryJson(string category)
	{
		// Asserts and returns null when no data is loaded or the category key is missing.
		if (_data == null || _data.IsEmpty)
		{
			DebugUtils.Assert(false, "Empty or null LoadingPopup data!");
			return null;
		}

		Json.Value json = _data[category];
		if (json == null || json.IsNull)
		{
			DebugUtils.Assert(false, "No LoadingScreen data exists for category: ", category);
			return null;
		}

		return json;
	}

	private int GetCurrentScreenIndex(string category)
	{
		var json = GetCategoryJson(category);
		// A missing saved index reads as -1. It is also forced to -1 when the category is absent
		// or the saved index is out of range, for example 4 saved against an array that now has 3
		// entries.
		int curIndex = _opts.GetIntSlow(INDEX_KEY_PREFIX + category, -1);
		if (json == null || json.IsNull || json.IsEmpty || curIndex >= json.Size)
		{
			curIndex = -1;
		}
		return curIndex;
	}

	public int GetNextScreenIndex(string category)
	{
		var json = GetCategoryJson(category);
		if (json == null || json.IsEmpty) { return -1; }
		int curIndex = GetCurrentScreenIndex(category);
		// With no saved index the next index is 0; with 3 entries and 2 saved it wraps to 0.
		return (curIndex + 1) % json.Size;
	}

	public ScreenParams GetAssetInfoForCategory(string category)
	{
		ScreenParams screen = null;

		// Fetch the current screen configuration
		string currentScreenId = DefaultScreen;
		var json = GetCategoryJson(category);
		int curIndex = GetCurrentScreenIndex(category);
		// On a first call there is no saved index, so "Default" is returned and json[0] is
		// preloaded. Once that load completes, 0 is saved, and the next call returns json[0] and
		// preloads json[1].
		if (curIndex != -1)
		{
			currentScreenId = json[curIndex].AsString;
		}
		// The returned screen is null when the ID is not in the Screens list.
		_screensByName.TryGetValue(currentScreenId, out screen);

		// Preload the next screen configuration
		int nextIndex = GetNextScreenIndex(category);
		// With a single-entry category and index 0 saved, next equals current, so nothing is
		// preloaded and the index stays put.
		if (nextIndex != curIndex)
		{
			var nextScreenId = json[nextIndex].AsString;
			ScreenParams nextScreen = null;
			// An unknown next ID skips the load, and the saved index then never advances.
			if (_screensByName.TryGetValue(nextScreenId, out nextScreen))
			{
				_assets.LoadAssetAsync<Texture2D>(nextScreen.ImageAssetName, OnNextDownloaded, category);
			}
		}

		return screen;
	}

	private void OnNextDownloaded(AssetHandle<Texture2D> handle, object p)
	{
		// The next index is recomputed from the stored index when the callback runs. The handle is
		// not examined before the index is saved.
		string category = p as string;
		// No nextIndex here, we already did the % n
		int nextIndex = GetNextScreenIndex(category);

		// Save off the index for next time
		_opts.SetIntSlow(INDEX_KEY_PREFIX + category, nextIndex);
	}
}
