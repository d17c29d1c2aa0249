using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Which animation states to load dynamically in which context ("Cutscene", "Watchtower", ...),
/// read from the AnimationStatesByContext data file: { "context": ["state", ...], ... }. The file is
/// requested the first time a context is asked for once the data manager is set up; until it has
/// arrived a context has no extra states.
/// </summary>
public class AnimationStatesByContextManager
{
	#region Private fields

	private RalveRen _app;
	private Dictionary<string, string[]> _statesByContext = new Dictionary<string, string[]>();
	private bool _requested = false;

	#endregion

	public AnimationStatesByContextManager()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		_statesByContext.Clear();
		_requested = false;
	}

	public void Teardown()
	{
		_statesByContext.Clear();
		_app = null;
	}

	#endregion

	public string[] GetStatesFor(string context)
	{
		Request();

		string[] states;
		return (context != null && _statesByContext.TryGetValue(context, out states)) ? states : new string[0];
	}

	private void Request()
	{
		if (_requested || _app == null || !_app.GetDataManager().IsSetup)
		{
			return;
		}

		_requested = true;
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.animationStatesByContextFile, (AssetHandle<TextAsset> handle, object param) =>
		{
			if (handle == null || handle.asset == null)
			{
				return;
			}
			try
			{
				Json.Value root = Json.Parser.Parse(handle.asset.text);
				root.ForeachObject((string context, Json.Value states) =>
				{
					List<string> list = new List<string>();
					states.ForeachArray((int i, Json.Value s) => list.Add(s.AsString));
					_statesByContext[context] = list.ToArray();
				});
			}
			catch (System.Exception ex)
			{
				LoggingManager.LogError("Unable to load " + Files.animationStatesByContextFile + ": " + ex.Message);
			}
			handle.Release();
		});
	}
}
