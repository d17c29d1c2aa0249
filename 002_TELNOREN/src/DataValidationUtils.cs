using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Json;

/// <summary>
/// Helpers shared by the data validation attributes: reading the values an element path names,
/// finding a data source by name, and reporting problems.
/// </summary>
public static class DataValidationUtils
{
	/// <summary>
	/// What a validation run has loaded besides the record being checked: the loot tables that
	/// internal references point at, and the asset manifest that asset names are checked against.
	/// </summary>
	public class InternalData
	{
		public List<Prototype> lootTables = new List<Prototype>();
		public AssetManifest assetManifest;
	}

	private static List<string> _errors = new List<string>();
	private static Dictionary<string, DataSource> _sources;

	/// <summary>
	/// Every problem logged since the last ClearErrors, as "file: [type] message".
	/// </summary>
	public static List<string> Errors { get { return _errors; } }

	public static void ClearErrors()
	{
		_errors.Clear();
	}

	/// <summary>
	/// Records a problem found in a data file and writes it to the error log.
	/// </summary>
	public static void Log(string fileName, string message, ValidationErrorType type)
	{
		string line = fileName + ": [" + type + "] " + message;
		_errors.Add(line);
		Debug.LogError(line);
	}

	/// <summary>
	/// The values an element path names in a record. "/" steps into an object member
	/// ("category/key"), "=>" steps into every element of an array and then into the member after
	/// it ("Encounters=>IntroCameraPrefab"; "=>id" takes "id" of every element of the record itself).
	/// An array found at the end of the path gives its elements. A member that is missing gives one
	/// null value, so the result is never empty for a path without "=>".
	/// </summary>
	public static Json.Value[] GetJsonElements(Json.Value src, string path)
	{
		List<Json.Value> current = new List<Json.Value>();
		current.Add(src);

		string[] steps = path.Split(new string[] { "=>" }, StringSplitOptions.None);
		for (int s = 0; s < steps.Length; ++s)
		{
			if (s > 0)
			{
				current = ExpandArrays(current);
			}

			string step = steps[s];
			if (step.Length == 0)
			{
				continue;
			}

			string[] members = step.Split('/');
			List<Json.Value> next = new List<Json.Value>(current.Count);
			for (int i = 0; i < current.Count; ++i)
			{
				Json.Value value = current[i];
				for (int m = 0; m < members.Length; ++m)
				{
					value = value[members[m]];
				}
				next.Add(value);
			}
			current = next;
		}

		return ExpandArrays(current).ToArray();
	}

	/// <summary>
	/// The data source declared under that name by a [DataSource] attribute on any class of the
	/// game; null when none is.
	/// </summary>
	public static DataSource GetSourceByName(string name)
	{
		if (_sources == null)
		{
			_sources = new Dictionary<string, DataSource>();
			foreach (Type type in typeof(DataValidationUtils).Assembly.GetTypes())
			{
				foreach (DataSource source in type.GetCustomAttributes(typeof(DataSource), false))
				{
					_sources[source.SourceName] = source;
				}
			}
		}

		DataSource found;
		_sources.TryGetValue(name, out found);
		return found;
	}

	private static List<Json.Value> ExpandArrays(List<Json.Value> values)
	{
		List<Json.Value> result = new List<Json.Value>(values.Count);
		for (int i = 0; i < values.Count; ++i)
		{
			Json.Value value = values[i];
			if (value.IsArray)
			{
				value.ForeachArray((int index, Json.Value element) => result.Add(element));
			}
			else
			{
				result.Add(value);
			}
		}
		return result;
	}
}
