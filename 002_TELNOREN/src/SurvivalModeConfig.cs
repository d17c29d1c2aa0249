/*
 * Loads the survival mode rollover offset and threat cap from a JSON text asset asynchronously.
 * Both properties stay at 0 until the callback runs, and the handle is released whenever it is
 * non-null.
 */
using UnityEngine;

public class SurvivalModeConfig
{
	public long RolloverTimeOffset
	{
		get;
		private set;
	}

	public int MaxThreats
	{
		get;
		private set;
	}

	public SurvivalModeConfig()
	{
	}

	public void Setup(AssetManager assetManager)
	{
		assetManager.LoadAssetAsync<TextAsset>(Files.textSurvivalModeConfig, delegate(AssetHandle<TextAsset> handle, object _param)
		{
			if (handle != null && handle.asset != null)
			{
				Json.Value value = Json.Parser.Parse(handle.asset.text);
				RolloverTimeOffset = value["rolloverTimeOffset"].AsLong;
				MaxThreats = value["maxThreats"].AsInt;
			}
			if (handle != null)
			{
				handle.Release();
			}
		});
	}

	public void Teardown()
	{
	}
}
