/*
 * Gives typed access over a single string store. Typed getters and setters all pass through
 * GetString and SetString, or their Slow forms, as invariant-culture text. The cached path and the
 * immediate path share _cache and _dirty: Flush writes the dirty keys and saves once, Slow writes
 * update the cache and clear the key's dirty mark, and Slow reads flush first. Because of this,
 * both paths see the same values whatever order they are called in.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The player's settings, kept in PlayerPrefs. The plain Get/Set calls work on a cache that is
/// written out on the next OnUpdate; the *Slow calls go straight to PlayerPrefs and save at once.
/// </summary>
public class OptionsManager
{
	#region Public keys

	public static readonly string LocaleKey = "Options.Locale";
	public static readonly string SoundKey = "Options.Sound";
	public static readonly string SoundVolumeKey = "Options.SoundVolume";
	public static readonly string AnimationSpeedKey = "Options.AnimationSpeed";
	public static readonly string AutoPlayKey = "Options.AutoPlay";
	public static readonly string FastForwardToggledKey = "Options.FastForwardToggled";
	public static readonly string ChatKey = "Options.Chat";
	public static readonly string ChatFeedKey = "Options.ChatFeed";
	public static readonly string ChatCombatFeedKey = "Options.ChatCombatFeed";
	public static readonly string LastUsedSuperteam = "Options.LastUsedSuperteam";

	#endregion

	#region Private fields

	/// <summary>
	/// Values are stored as strings and the typed getters parse them. A null set here is written
	/// out as an empty string.
	/// </summary>
	private Dictionary<string, string> _cache = new Dictionary<string, string>();
	private HashSet<string> _dirty = new HashSet<string>();

	#endregion

	#region Life cycle

	public void Setup()
	{
		// Clears without writing, unlike Teardown, so changes not yet flushed are dropped.
		_cache.Clear();
		_dirty.Clear();
	}

	public void Teardown()
	{
		Flush();
		_cache.Clear();
	}

	/// <summary>
	/// Writes the values changed since the last frame.
	/// </summary>
	public void OnUpdate()
	{
		Flush();
	}

	#endregion

	#region Cached access

	public string GetString(string key, string defaultValue = null)
	{
		string value;
		// A cached value wins over PlayerPrefs. A missing key is not cached, so it is looked up
		// again on each call.
		if (_cache.TryGetValue(key, out value))
		{
			return value;
		}
		if (PlayerPrefs.HasKey(key))
		{
			value = PlayerPrefs.GetString(key, defaultValue);
			_cache[key] = value;
			return value;
		}
		return defaultValue;
	}

	public void SetString(string key, string value)
	{
		_cache[key] = value;
		_dirty.Add(key);
	}

	public int GetInt(string key, int defaultValue = 0)
	{
		int value;
		// No default is passed to GetString, so a missing key gives null and the failed parse
		// returns defaultValue. Stored text such as "1.5" or "abc" also gives the default.
		return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public void SetInt(string key, int value)
	{
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public float GetFloat(string key, float defaultValue = 0f)
	{
		float value;
		return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public void SetFloat(string key, float value)
	{
		// R keeps enough digits for the float to read back unchanged.
		SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
	}

	public bool GetBool(string key, bool defaultValue = false)
	{
		// Any nonzero stored int reads true, so "2" is true; an unreadable value gives
		// defaultValue.
		return GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public void SetBool(string key, bool value)
	{
		SetInt(key, value ? 1 : 0);
	}

	public void Remove(string key)
	{
		_cache.Remove(key);
		// Removing the key from _dirty too stops the next Flush from writing it back.
		_dirty.Remove(key);
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}

	#endregion

	#region Immediate access

	public string GetStringSlow(string key, string defaultValue = null)
	{
		// Flushing first lets pending cached writes reach PlayerPrefs before the read. The cache
		// itself is not consulted.
		Flush();
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key, defaultValue) : defaultValue;
	}

	public void SetStringSlow(string key, string value)
	{
		_cache[key] = value;
		// Dropped from _dirty so the next Flush does not write the same value again.
		_dirty.Remove(key);
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}

	public int GetIntSlow(string key, int defaultValue = 0)
	{
		int value;
		return int.TryParse(GetStringSlow(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public void SetIntSlow(string key, int value)
	{
		SetStringSlow(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public bool GetBoolSlow(string key, bool defaultValue = false)
	{
		return GetIntSlow(key, defaultValue ? 1 : 0) != 0;
	}

	public void SetBoolSlow(string key, bool value)
	{
		SetIntSlow(key, value ? 1 : 0);
	}

	#endregion

	private void Flush()
	{
		if (_dirty.Count == 0)
		{
			return;
		}

		foreach (string key in _dirty)
		{
			string value;
			if (_cache.TryGetValue(key, out value))
			{
				PlayerPrefs.SetString(key, value ?? string.Empty);
			}
		}
		_dirty.Clear();
		PlayerPrefs.Save();
	}
}
