using System;
using System.Collections.Generic;

/// <summary>
/// A small keyed store of per-item states kept in the player's options under one key, as a JSON
/// object. Unknown keys read as the default; a change is saved at once and reported through the
/// change callback. GarbageCollect forgets the keys that are no longer in use.
/// </summary>
public class StatePool<T>
{
	#region Private fields

	private OptionsManager _options;
	private string _prefsKey;
	private T _defaultValue;
	private Func<T, Json.Value> _toJson;
	private Func<Json.Value, T> _fromJson;
	private Action<string, T> _onChanged;
	private Dictionary<string, T> _states = new Dictionary<string, T>();

	#endregion

	public StatePool(OptionsManager options, string prefsKey, T defaultValue, Func<T, Json.Value> toJson, Func<Json.Value, T> fromJson, Action<string, T> onChanged)
	{
		_options = options;
		_prefsKey = prefsKey;
		_defaultValue = defaultValue;
		_toJson = toJson;
		_fromJson = fromJson;
		_onChanged = onChanged;
		Load();
	}

	#region Public methods

	public T Get(string key)
	{
		T state;
		return (key != null && _states.TryGetValue(key, out state)) ? state : _defaultValue;
	}

	public void Set(string key, T state)
	{
		if (key == null)
		{
			return;
		}

		T old = Get(key);
		if (EqualityComparer<T>.Default.Equals(state, _defaultValue))
		{
			_states.Remove(key);
		}
		else
		{
			_states[key] = state;
		}

		if (!EqualityComparer<T>.Default.Equals(old, state))
		{
			Save();
			if (_onChanged != null)
			{
				_onChanged(key, state);
			}
		}
	}

	/// <summary>
	/// Drops the states of every key not in liveKeys.
	/// </summary>
	public void GarbageCollect(string[] liveKeys)
	{
		HashSet<string> live = new HashSet<string>(liveKeys ?? new string[0]);
		List<string> dead = new List<string>();
		foreach (string key in _states.Keys)
		{
			if (!live.Contains(key))
			{
				dead.Add(key);
			}
		}

		if (dead.Count == 0)
		{
			return;
		}
		foreach (string key in dead)
		{
			_states.Remove(key);
		}
		Save();
	}

	#endregion

	#region Private methods

	private void Load()
	{
		_states.Clear();
		string text = _options.GetStringSlow(_prefsKey, null);
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		try
		{
			Json.Parser.Parse(text).ForeachObject((string key, Json.Value v) =>
			{
				_states[key] = _fromJson(v);
			});
		}
		catch (Exception ex)
		{
			LoggingManager.LogWarning("StatePool " + _prefsKey + " unreadable: " + ex.Message);
			_states.Clear();
		}
	}

	private void Save()
	{
		Json.Value root = Json.Factory.CreateObject();
		foreach (KeyValuePair<string, T> pair in _states)
		{
			root[pair.Key] = _toJson(pair.Value);
		}
		_options.SetStringSlow(_prefsKey, Json.Writer.Write(root, false, string.Empty));
	}

	#endregion
}
