using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chat settings read from the ChatConfig data file: whether chat and the chat feed are on, the
/// sizes and timings of the chat hub and ticker, the send sound, a flag sprite per chat language
/// ("LocaleFlags": {"English": "flag_en", ...}) and the room numbers each chat group offers
/// ("RoomNumberRanges": {"global": {"Min": 1, "Max": 50}, ...}). Every value has a default until
/// the file has arrived; the static-data load phase requests the file. A key missing
/// from the file keeps its default.
/// </summary>
public class ChatConfigManager
{
	#region Private fields

	private RalveRen _app;
	private Dictionary<string, string> _localeFlags = new Dictionary<string, string>();
	private Dictionary<string, int[]> _roomRanges = new Dictionary<string, int[]>();
	private bool _chatEnabled;

	#endregion

	#region Properties

	public bool IsLoaded { get; private set; }

	/// <summary>
	/// Chat is on: the ChatConfig switch, and the player's own chat option (OptionsManager.ChatKey,
	/// which the options screen's chat toggle sets).
	/// </summary>
	public bool ChatEnabled
	{
		get { return _chatEnabled && (_app == null || _app.GetOptionsManager().GetBool(OptionsManager.ChatKey, true)); }
		private set { _chatEnabled = value; }
	}

	public bool ChatFeedEnabled { get; private set; }

	/// <summary>
	/// Most lines the chat hub keeps on screen.
	/// </summary>
	public int ChatHubMaxLines { get; private set; }

	/// <summary>
	/// Longest message the chat hub lets the player type.
	/// </summary>
	public int ChatHubLineCharacterCount { get; private set; }

	/// <summary>
	/// Most messages one poll asks for.
	/// </summary>
	public int ChatHubRefreshMessageAmount { get; private set; }

	/// <summary>
	/// UI sound event played when a message is sent.
	/// </summary>
	public string ChatSendSound { get; private set; }

	/// <summary>
	/// Seconds the ticker shows a line.
	/// </summary>
	public float ChatTickerDisplayTime { get; private set; }

	/// <summary>
	/// Characters of a message the ticker shows.
	/// </summary>
	public int ChatTickerLineCharacterCount { get; private set; }

	#endregion

	public ChatConfigManager()
	{
		SetDefaults();
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		IsLoaded = false;
	}

	public void Teardown()
	{
		_app = null;
		SetDefaults();
	}

	/// <summary>
	/// Requests the file from the data manager (the static-data load phase calls it once the data
	/// manager is set up).
	/// </summary>
	public void ReloadData()
	{
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.chatConfigFile, OnConfigLoaded);
	}

	#endregion

	/// <summary>
	/// The flag sprite of a chat language; false (and null) when the language has none.
	/// </summary>
	public bool TryGetLocaleFlag(string locale, out string flagSpriteName)
	{
		flagSpriteName = null;
		return locale != null && _localeFlags.TryGetValue(locale, out flagSpriteName);
	}

	/// <summary>
	/// The room numbers a chat group offers; false for a group with no rooms, which then offers
	/// room 0 only.
	/// </summary>
	public bool TryGetRoomNumberRanges(string groupId, out int minRoom, out int maxRoom)
	{
		int[] range;
		if (groupId != null && _roomRanges.TryGetValue(groupId, out range))
		{
			minRoom = range[0];
			maxRoom = range[1];
			return true;
		}
		minRoom = 0;
		maxRoom = 0;
		return false;
	}

	#region Private methods

	private void SetDefaults()
	{
		ChatEnabled = true;
		ChatFeedEnabled = true;
		ChatHubMaxLines = 100;
		ChatHubLineCharacterCount = 140;
		ChatHubRefreshMessageAmount = 50;
		ChatSendSound = string.Empty;
		ChatTickerDisplayTime = 5f;
		ChatTickerLineCharacterCount = 60;
		_localeFlags.Clear();
		_roomRanges.Clear();
	}

	private void OnConfigLoaded(AssetHandle<TextAsset> handle, object param)
	{
		if (handle == null || handle.asset == null)
		{
			LoggingManager.LogError("Unable to load " + Files.chatConfigFile);
			return;
		}
		try
		{
			Apply(Json.Parser.Parse(handle.asset.text));
			IsLoaded = true;
		}
		catch (Exception ex)
		{
			LoggingManager.LogError("Unable to read " + Files.chatConfigFile + ": " + ex.Message);
		}
		handle.Release();
	}

	private void Apply(Json.Value config)
	{
		ChatEnabled = Json.Converter.AsBoolean(config["ChatEnabled"], ChatEnabled);
		ChatFeedEnabled = Json.Converter.AsBoolean(config["ChatFeedEnabled"], ChatFeedEnabled);
		ChatHubMaxLines = Json.Converter.AsInt(config["ChatHubMaxLines"], ChatHubMaxLines);
		ChatHubLineCharacterCount = Json.Converter.AsInt(config["ChatHubLineCharacterCount"], ChatHubLineCharacterCount);
		ChatHubRefreshMessageAmount = Json.Converter.AsInt(config["ChatHubRefreshMessageAmount"], ChatHubRefreshMessageAmount);
		ChatSendSound = Json.Converter.AsString(config["ChatSendSound"], ChatSendSound);
		ChatTickerDisplayTime = Json.Converter.AsFloat(config["ChatTickerDisplayTime"], ChatTickerDisplayTime);
		ChatTickerLineCharacterCount = Json.Converter.AsInt(config["ChatTickerLineCharacterCount"], ChatTickerLineCharacterCount);

		config["LocaleFlags"].ForeachObject((string locale, Json.Value flag) =>
		{
			_localeFlags[locale] = flag.AsString;
		});
		config["RoomNumberRanges"].ForeachObject((string groupId, Json.Value range) =>
		{
			_roomRanges[groupId] = new int[] { range["Min"].AsInt, range["Max"].AsInt };
		});
	}

	#endregion
}
