/*
 * Maps status effect keys to an icon and a description read from a JSON object, and looks entries
 * up by a key built from a type, a subtype and the sign of a value.
 */
using System.Collections.Generic;

public class StatusEffectDetailsData : IStaticData
{
	public class StatusEffectDetailsEntry
	{
		private string _icon;
		private string _description;

		public StatusEffectDetailsEntry(string icon, string description)
		{
			_icon = icon;
			_description = description;
		}

		public string Icon
		{
			get { return _icon; }
		}

		public string Description
		{
			get { return _description; }
		}

		public static StatusEffectDetailsEntry FromJson (Json.Value json)
		{
			string icon = json["Icon"].AsString;
			string description = json["Description"].AsString;
			return new StatusEffectDetailsEntry(icon, description);
		}
	}

	private const string NOT_FOUND_TEXT = "combathud_statusicon_NotFound";

	private Dictionary<string, StatusEffectDetailsEntry> _data;
	
	public void Setup()
	{
		_data = new Dictionary<string, StatusEffectDetailsEntry>();
	}

	public void Teardown()
	{
		_data.Clear();
		_data = null;
	}
	
	public void ReloadData(Json.Value jsonRoot)
	{
		// If ForeachObject yields the same key twice, Dictionary.Add throws ArgumentException.
		_data.Clear();

		jsonRoot.ForeachObject( delegate(string k, Json.Value v) {
			StatusEffectDetailsEntry entry = StatusEffectDetailsEntry.FromJson(v);
			_data.Add(k, entry);
		});
	}

	public StatusEffectDetailsEntry GetStatusEffectDetails(string type, string subtype, float value)
	{
		string key = GenerateKey(type, subtype, value);
		StatusEffectDetailsEntry entry;

		// A missing key yields a new entry with NOT_FOUND_TEXT as both icon and description, so
		// callers never receive null.
		if(!_data.TryGetValue(key, out entry))
		{
			entry = new StatusEffectDetailsEntry(NOT_FOUND_TEXT, NOT_FOUND_TEXT);
		}

		return entry;
	}

	/// <summary>
	/// Concatenates the type, the optional subtype and a sign word: type Burn, subtype Fire and
	/// value 3 give BurnFirePositive; no subtype with value -2 gives BurnNegative; a value of
	/// exactly 0 adds nothing.
	/// </summary>
	string GenerateKey(string type, string subtype, float value)
	{
		string key = type;

		if(!string.IsNullOrEmpty(subtype))
		{
			key += subtype;
		}

		if(value != 0f)
		{
			string sign = value > 0f ? "Positive" : "Negative";
			key += sign;
		}

		return key;
	}
}
