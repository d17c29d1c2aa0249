using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Named colours for text and widgets, read from the "Colors" data file (an array, or an object, of
/// colour entries as ColorConfig parses them). The file is requested from the data manager the first
/// time a colour is asked for after the data manager is set up; until it arrives, and for names it
/// lacks, a plain white colour stands in.
/// </summary>
public class ColorManager
{
	#region Private fields

	private Dictionary<string, ColorConfig> _colors = new Dictionary<string, ColorConfig>();
	private bool _requested = false;

	#endregion

	public ColorManager()
	{
	}

	#region Public methods

	/// <summary>
	/// Looks the name up without regard to case.
	/// </summary>
	public ColorConfig GetColorByName(string name)
	{
		RequestColors();

		ColorConfig config;
		if (name != null && _colors.TryGetValue(name.ToLower(), out config))
		{
			return config;
		}

		config = new ColorConfig();
		config.Name = name ?? string.Empty;
		config.NameLower = config.Name.ToLower();
		config.Gradient = false;
		config.MainColor = Color.white;
		config.SubColor = Color.white;
		return config;
	}

	#endregion

	#region Private methods

	private void RequestColors()
	{
		if (_requested)
		{
			return;
		}

		RalveRen app = RalveRen.Instance;
		AssetManager dataManager = app != null ? app.GetDataManager() : null;
		if (dataManager == null || !dataManager.IsSetup)
		{
			return;
		}

		_requested = true;
		dataManager.LoadAssetAsync<TextAsset>(Files.textColorConfig, OnColorsLoaded);
	}

	private void OnColorsLoaded(AssetHandle<TextAsset> handle, object param)
	{
		if (handle == null || handle.asset == null)
		{
			LoggingManager.LogWarning("ColorManager: no colour data");
			return;
		}

		try
		{
			Json.Value root = Json.Parser.Parse(handle.asset.text);
			if (root.IsArray)
			{
				root.ForeachArray((int i, Json.Value v) => Add(v));
			}
			else
			{
				root.ForeachObject((string key, Json.Value v) => Add(v));
			}
		}
		catch (System.Exception ex)
		{
			LoggingManager.LogError("ColorManager: unable to read colours: " + ex.Message);
		}
		handle.Release();
	}

	private void Add(Json.Value v)
	{
		ColorConfig config = new ColorConfig();
		config.Parse(v);
		_colors[config.NameLower] = config;
	}

	#endregion
}
