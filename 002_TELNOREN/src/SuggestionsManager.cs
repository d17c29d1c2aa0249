/*
 * Loads per-screen hint entries from a JSON tuning file and returns a random localized hint for a
 * screen, filtered by the player's Triumph currency. Setup has to run before ReloadData because
 * ReloadData reaches the data manager through the stored app. The load callback rebuilds the
 * dictionary and sets IsLoaded. GetRandomSuggestion reads that dictionary and returns an empty
 * string when the screen has no entries or none of them pass the filter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ValidateLocStringElement("Load Tips", "battle.loadingscreen=>text", false)]
[ValidateLocStringElement("Suggestions", "antfarm.alchemy=>text", false)]
[ValidateLocStringElement("Suggestions", "antfarm.alchemy.detail=>text", false)]
[ValidateLocStringElement("Suggestions", "watchtower.timespace.battlepreview=>text", false)]
[ValidateLocStringElement("Suggestions", "antfarm.research=>text", false)]
[DataSource("Suggestions", "Data/Tuning/ScreenSuggestions.txt", null)]
[ValidateLocStringElement("Load Tips", "antfarm.loadingscreen=>text", false)]
public class SuggestionsManager
{
	private RalveRen _app;
	/// <summary>
	/// Keyed by each top-level JSON property name, with entries kept in array order. Properties
	/// whose value is not an array get no key.
	/// </summary>
	private Dictionary<string, List<SuggestionData>> _suggestionData = new Dictionary<string, List<SuggestionData>>();

	public bool IsLoaded
	{
		get;
		private set;
	}

	public SuggestionsManager()
	{
		IsLoaded = false;
	}

	public void ReloadData()
	{
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.suggestionsFile, OnSuggestionsFileLoaded);
	}

	private void OnSuggestionsFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
	{
		Json.Value jsonObj = Json.Factory.Null;
		try
		{
			jsonObj = Json.Parser.Parse(assetHandle.asset.text);
		}
		catch (Exception ex)
		{
			// If parsing fails, jsonObj stays the Null value, so the previous data and IsLoaded
			// are left as they were. The handle is still released below.
			Debug.LogError("Unable to load watchtower rooms file: " + ex.Message);
		}
		if (!jsonObj.IsNull)
		{
			// Old entries are dropped only after a successful parse, so a bad file never empties
			// the cache.
			_suggestionData.Clear();
			jsonObj.ForeachObject(delegate(string key, Json.Value value)
			{
				if (value.IsArray)
				{
					_suggestionData.Add(key, new List<SuggestionData>());
					value.ForeachArray(delegate(int i, Json.Value v)
					{
						SuggestionData item = new SuggestionData();
						item.Init(v);
						_suggestionData[key].Add(item);
					});
				}
			});
			IsLoaded = true;
		}
		assetHandle.Release();
	}

	public void Setup(RalveRen app)
	{
		_app = app;
		_app.AddManagedContainer<SuggestionsManager>();
	}

	public void Teardown()
	{
		_suggestionData.Clear();
		_app.RemoveManagedContainer<SuggestionsManager>();
		_app = null;
	}

	public string GetRandomSuggestion(string screenName)
	{
		List<SuggestionData> suggestions = null;
		_suggestionData.TryGetValue(screenName, out suggestions);
		if (suggestions == null || suggestions.Count == 0)
		{
			return string.Empty;
		}
		Profile profile = _app.GetProfile();
		List<string> textKeys = new List<string>();
		foreach (SuggestionData item in suggestions)
		{
			// When the profile is not loaded, triumph counts as 0, so only entries with score of 0
			// or less can qualify.
			long triumph = (profile.IsLoaded ? profile.GetCurrency(Currency.Triumph) : 0);
			if (triumph < item.score)
			{
				continue;
			}
			// score is an inclusive lower bound and maxScore an exclusive upper bound, with -1
			// meaning no upper bound. With triumph 50, an entry with score 10 and maxScore 100 is
			// kept, and one with maxScore 50 is skipped.
			if (item.maxScore != -1)
			{
				if (triumph >= item.maxScore)
				{
					continue;
				}
			}
			textKeys.Add(item.text);
		}
		if (textKeys.Count == 0)
		{
			return string.Empty;
		}
		// The int overload of Random.Range excludes its upper bound, so index falls in 0..Count-1.
		int index = UnityEngine.Random.Range(0, textKeys.Count);
		string textKey = textKeys[index];
		return _app.GetLocalizationManager().T(textKey);
	}

	internal class SuggestionData
	{
		public string _text;
		public long _score;
		public long _maxScore;

		public string text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		public long score
		{
			get
			{
				return _score;
			}
			set
			{
				_score = value;
			}
		}

		public long maxScore
		{
			get
			{
				return _maxScore;
			}
			set
			{
				_maxScore = value;
			}
		}

		public SuggestionData()
		{
		}

		public void Init(Json.Value v)
		{
			// Each read passes the field's current value as the third argument; on a fresh
			// instance that is null for text and 0 for both scores.
			text = Helpers.GetJsonValue(v, "text", text);
			score = Helpers.GetJsonValue(v, "score", score);
			maxScore = Helpers.GetJsonValue(v, "maxScore", maxScore);
		}
	}
}
