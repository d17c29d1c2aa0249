using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Helpers shared by the screens and managers: queueing the standard popups, reading optional
/// JSON fields, building item and hero icons, battle costs and campaign look-ups, and number and
/// time text.
/// </summary>
public static class Helpers
{
	/// <summary>
	/// The sizes (in UI pixels) the item and hero icon prefabs come in.
	/// </summary>
	public enum ElementFragmentSize
	{
		_52,
		_70,
		_95,
		_125,
		_200,
	}

	#region Popups

	/// <summary>
	/// Queues the basic message popup. Its button (buttonLabel) closes the popup when
	/// closeOnAccept is set and then runs onAccept; with confirmButtonOnly the popup has no close
	/// or X button besides it. Returns the popup's id.
	/// </summary>
	public static string QueueBasicPopup(string title, string content, string buttonLabel = null, Action onAccept = null, bool closeOnAccept = true, int importance = 10, bool confirmButtonOnly = true, string uiGroupIdentifier = null, UILayerEnums layer = UILayerEnums.ConfirmationLayer, float displaceZ = 0f)
	{
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		BasicPopupData data = new BasicPopupData
		{
			title = title ?? string.Empty,
			content = content ?? string.Empty,
			buttonLabel = string.IsNullOrEmpty(buttonLabel) && loc != null ? loc.T("tf_okay") : buttonLabel,
			onClickButton = (PopupBehaviour popup) =>
			{
				if (closeOnAccept && popup != null)
				{
					popup.Close();
				}
				if (onAccept != null)
				{
					onAccept();
				}
			},
			hideCloseButton = confirmButtonOnly,
			showXButton = !confirmButtonOnly,
			displaceZ = displaceZ,
		};
		return RalveRen.Instance.GetPopupManager().QueuePopup(BasicPopupHub.UIKey, data, (int)layer, importance, null, false, uiGroupIdentifier);
	}

	/// <summary>
	/// Queues the confirmation popup with an OK button and, when given, a cancel button. Returns
	/// the popup's id.
	/// </summary>
	public static string QueueConfirmPopup(string title, string description, Action<PopupBehaviour> okCallback, string okText = null, Action<PopupBehaviour> cancelCallback = null, string cancelText = null, bool xButtonEnabled = true, bool cancelButtonEnabled = true, int importance = 10, Action onClosed = null, string uiGroupIdentifier = null)
	{
		return GenericConfirmController.ShowPopup(title, description, okCallback, okText, cancelCallback, cancelText, xButtonEnabled, UILayerEnums.ConfirmationLayer, cancelButtonEnabled && cancelCallback != null, importance, onClosed, false, uiGroupIdentifier);
	}

	/// <summary>Queues the error popup (above the confirmations). Returns the popup's id.</summary>
	public static string QueueErrorPopup(string title, string description, Action<PopupBehaviour> okCallback, string okText = null, Action<PopupBehaviour> cancelCallback = null, string cancelText = null, int importance = 200, Action onClosed = null, string uiGroupIdentifier = null)
	{
		return GenericConfirmController.ShowErrorPopup(title, description, okCallback, okText, cancelCallback, cancelText, importance, onClosed, uiGroupIdentifier);
	}

	/// <summary>The ids of the important popups queued with dedupe and not closed yet, by title and body.</summary>
	private static readonly Dictionary<string, string> _importantPopups = new Dictionary<string, string>();

	/// <summary>
	/// Queues a popup that must be seen whatever screen is up: it goes to the global popups, on
	/// the server message layer, before every other popup. Its one button closes it and runs
	/// onButton. With dedupe, a popup with the same title and body that is still waiting is not
	/// queued again. Returns the popup's id.
	/// </summary>
	public static string QueueImportantPopup(string title, string body, string buttonText, Action onButton = null, bool dedupe = false)
	{
		string key = title + "\n" + body;
		string existing;
		if (dedupe && _importantPopups.TryGetValue(key, out existing))
		{
			return existing;
		}

		GenericConfirmData data = new GenericConfirmData(title, body, (PopupBehaviour popup) =>
		{
			popup.Close();
			if (onButton != null)
			{
				onButton();
			}
		}, buttonText, null, null, false, false);

		string id = RalveRen.Instance.GetPopupManager().QueuePopup(GenericConfirmController.UIKey, data, (int)UILayerEnums.ServerMessageLayer, int.MaxValue, () => _importantPopups.Remove(key), false, null, true);
		if (dedupe)
		{
			_importantPopups[key] = id;
		}
		return id;
	}

	/// <summary>
	/// Queues the invisible action popup, which runs action once it is its turn among the popups
	/// (so the action waits for the popups before it). blockInput stops taps while it is up.
	/// </summary>
	public static string QueueActionPopup(Action<PopupBehaviour> action, bool blockInput = false, int importance = 10, Action onClosed = null, string uiGroupIdentifier = null)
	{
		CallbackActionPopupData data = new CallbackActionPopupData
		{
			blockInput = blockInput,
			actionCallback = action,
		};
		return RalveRen.Instance.GetPopupManager().QueuePopup(ActionPopupHub.UIKey, data, (int)UILayerEnums.ConfirmationLayer, importance, onClosed, false, uiGroupIdentifier);
	}

	/// <summary>
	/// Tells the player a request failed (messageKey) and offers to try again; with allowCancel
	/// the popup can also be dismissed without retrying.
	/// </summary>
	public static string ShowRetryErrorPopup(string messageKey, Action retry, bool allowCancel = false)
	{
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		return QueueConfirmPopup(loc.T("tf_retry_error_title"), loc.T(messageKey), (PopupBehaviour popup) =>
		{
			popup.Close();
			if (retry != null)
			{
				retry();
			}
		}, loc.T("tf_retry_error_button"),
		allowCancel ? (Action<PopupBehaviour>)((PopupBehaviour popup) => popup.Close()) : null,
		allowCancel ? loc.T("tf_cancel") : null,
		false, allowCancel, 100);
	}

	/// <summary>
	/// The client and server disagree ("out of sync"): tells the player and restarts the game
	/// from the server's state. Shown once however many errors report it.
	/// </summary>
	public static string ShowOOSPopup(string error = null)
	{
		if (!string.IsNullOrEmpty(error))
		{
			LoggingManager.LogWarning("Out of sync: " + error);
		}
		RalveRen app = RalveRen.Instance;
		LocalizationManager loc = app.GetLocalizationManager();
		return QueueImportantPopup(loc.T("tf_retry_error_title"), loc.T("tf_oos_description"), loc.T("tf_oos_button"), () => app.Relaunch(), true);
	}

	#endregion

	#region JSON

	/// <summary>
	/// The field key of v as the type of defaultValue (a string, number, bool or enum name), or
	/// defaultValue when v has no such field.
	/// </summary>
	public static T GetJsonValue<T>(Json.Value v, string key, T defaultValue)
	{
		if (v == null || !v.IsObject)
		{
			return defaultValue;
		}
		Json.Value field = v[key];
		if (field == null || field.IsNull)
		{
			return defaultValue;
		}

		Type type = typeof(T);
		object result;
		if (type == typeof(string))
		{
			result = field.AsString ?? field.ToString();
		}
		else if (type == typeof(int))
		{
			result = field.IsFloat ? (int)Math.Round(field.AsFloat) : field.AsInt;
		}
		else if (type == typeof(long))
		{
			result = field.IsFloat ? (long)Math.Round(field.AsFloat) : field.AsLong;
		}
		else if (type == typeof(float))
		{
			result = field.IsInteger ? (float)field.AsLong : field.AsFloat;
		}
		else if (type == typeof(double))
		{
			result = field.IsInteger ? (double)field.AsLong : (double)field.AsFloat;
		}
		else if (type == typeof(bool))
		{
			result = field.IsBoolean ? field.AsBoolean : (field.IsInteger ? field.AsLong != 0 : defaultValue);
		}
		else if (type.IsEnum)
		{
			result = Json.Converter.AsEnum<T>(field, defaultValue);
		}
		else if (typeof(Json.Value).IsAssignableFrom(type))
		{
			result = field;
		}
		else
		{
			return defaultValue;
		}
		return (T)result;
	}

	#endregion

	#region Numbers and text

	/// <summary>Rounds to the nearest whole number, halves away from zero (2.5 to 3, -2.5 to -3).</summary>
	public static int RoundToInt(double value)
	{
		return (int)Math.Round(value, MidpointRounding.AwayFromZero);
	}

	/// <summary>Compares value with target by op (value op target); None always holds.</summary>
	public static bool CheckConditionalValue(float value, float target, CombatAbility.ConditionalOperationType op)
	{
		switch (op)
		{
			case CombatAbility.ConditionalOperationType.Equal: return Mathf.Approximately(value, target);
			case CombatAbility.ConditionalOperationType.NotEqual: return !Mathf.Approximately(value, target);
			case CombatAbility.ConditionalOperationType.Higher: return value > target;
			case CombatAbility.ConditionalOperationType.Lower: return value < target;
			case CombatAbility.ConditionalOperationType.HigherOrEqual: return value >= target;
			case CombatAbility.ConditionalOperationType.LowerOrEqual: return value <= target;
			default: return true;
		}
	}

	/// <summary>
	/// A number shortened with K, M or B and at most one decimal (999 as "999", 1234 as "1.2K",
	/// 2500000 as "2.5M").
	/// </summary>
	public static string GetNumberWithAbbreviation(double value)
	{
		CultureInfo culture = LocalizationManager.currentCulture ?? CultureInfo.CurrentCulture;
		double magnitude = Math.Abs(value);
		if (magnitude >= 1e9)
		{
			return Shorten(value / 1e9, culture) + "B";
		}
		if (magnitude >= 1e6)
		{
			return Shorten(value / 1e6, culture) + "M";
		}
		if (magnitude >= 1e4)
		{
			return Shorten(value / 1e3, culture) + "K";
		}
		return Math.Round(value).ToString(Files.StandardNumberFormat, culture);
	}

	private static string Shorten(double value, CultureInfo culture)
	{
		// One decimal, cut rather than rounded up, so 1999 reads 1.9K and never 2K before it is.
		double cut = Math.Truncate(value * 10.0) / 10.0;
		return cut.ToString("0.#", culture);
	}

	/// <summary>
	/// A length of time as "1d 2h 03m 04s", with only the units asked for; the largest unit shown
	/// takes the time of the units above it that are left out (no days: 26h).
	/// </summary>
	public static string PrettyPrintTimeString(long seconds, bool showDays = false, bool showHours = true, bool showMinutes = true, bool showSeconds = false)
	{
		long left = Math.Max(0L, seconds);
		StringBuilder text = new StringBuilder();
		if (showDays)
		{
			long days = left / TimeHelpers.day;
			left -= days * TimeHelpers.day;
			if (days > 0)
			{
				text.Append(days).Append("d");
			}
		}
		if (showHours)
		{
			long hours = left / TimeHelpers.hour;
			left -= hours * TimeHelpers.hour;
			if (hours > 0 || text.Length > 0)
			{
				AppendUnit(text, hours, "h");
			}
		}
		if (showMinutes)
		{
			long minutes = left / TimeHelpers.minute;
			left -= minutes * TimeHelpers.minute;
			AppendUnit(text, minutes, "m");
		}
		if (showSeconds)
		{
			AppendUnit(text, left, "s");
		}
		return text.ToString();
	}

	private static void AppendUnit(StringBuilder text, long amount, string unit)
	{
		if (text.Length > 0)
		{
			text.Append(" ").Append(amount.ToString("00"));
		}
		else
		{
			text.Append(amount);
		}
		text.Append(unit);
	}

	/// <summary>The localization key of a stat's full name ("tf_stats_strength").</summary>
	public static string GetFullLocStringForStat(HeroStat stat)
	{
		if (stat == HeroStat.HP)
		{
			return "tf_stats_hitpoints";
		}
		return "tf_stats_" + stat.ToString().ToLowerInvariant();
	}

	/// <summary>The localized text of key, coloured as a title.</summary>
	public static string GetLocalizationColor(string key, LocalizationManager loc)
	{
		IntRGBColor c = UIStyleguide.TitleColor;
		return string.Format("[{0:X2}{1:X2}{2:X2}]{3}[-]", c.r, c.g, c.b, loc.T(key));
	}

	private static readonly Regex _emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

	/// <summary>True for text of the form name@domain.tld (no spaces, one @).</summary>
	public static bool IsValidEmail(string email)
	{
		return !string.IsNullOrEmpty(email) && _emailPattern.IsMatch(email.Trim());
	}

	/// <summary>Marks a value as deliberately unread.</summary>
	public static void Unused<T>(T value)
	{
	}

	private static readonly string[] _debugEnvironments = { "local", "dev", "development", "qa", "test", "staging" };

	/// <summary>True for the build environments where debug features may run (not production).</summary>
	public static bool ValidDebugEnvironment(string environment)
	{
		return !string.IsNullOrEmpty(environment) && Array.IndexOf(_debugEnvironments, environment.Trim().ToLowerInvariant()) >= 0;
	}

	/// <summary>The player's triumph as a share of the universe, in percent (by the config's triumph per percent).</summary>
	public static float TriumphToUniversePercent(long triumph)
	{
		int perPercent = Mathf.Max(1, RalveRen.Instance.GetGlobalConfig().universeToPercentValue);
		return (float)triumph / perPercent;
	}

	public static readonly string FirstRunKey = "BatsFirstRun";

	/// <summary>
	/// Records, for automated test runs, whether this is the first run of the game on the device:
	/// the key reads 1 on the first run and 0 after.
	/// </summary>
	public static void BatsSetFirstRun()
	{
		PlayerPrefs.SetInt(FirstRunKey, PlayerPrefs.HasKey(FirstRunKey) ? 0 : 1);
		PlayerPrefs.Save();
	}

	/// <summary>Badges show on the hero screens once the tutorial is over.</summary>
	public static bool ShowHeroProfileBadges()
	{
		RalveRen app = RalveRen.Instance;
		return app != null && app.GetProfile() != null && app.GetProfile().ProfileData != null
			&& app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEEnd);
	}

	#endregion

	#region Time

	/// <summary>When the current day ends (the next 00:00 UTC), as a server time.</summary>
	public static long GetEndOfDayTime(RalveRen app)
	{
		return TimeHelpers.GetMidnightFor(ServerTime.Now) + TimeHelpers.day;
	}

	/// <summary>Seconds until the current day ends.</summary>
	public static long GetEndOfDayTimeLeft(RalveRen app)
	{
		return GetEndOfDayTime(app) - ServerTime.Now;
	}

	#endregion

	#region Battles and campaigns

	/// <summary>What a battle costs to start, from its cost entry.</summary>
	public static List<Currency> GetBattleCost(ScriptedBattlePrototype battle, BattleInstance instance = null)
	{
		return GetCost(battle == null ? null : battle.Cost);
	}

	/// <summary>A PvP battle costs stamina.</summary>
	public static List<Currency> GetBattleCost(PvPBattlePrototype battle, BattleInstance instance = null)
	{
		List<Currency> costs = new List<Currency>();
		if (battle != null)
		{
			costs.Add(new Currency(Currency.Stamina, battle.BattleCostStamina));
		}
		return costs;
	}

	/// <summary>What it costs to auto-resolve a battle instead of playing it.</summary>
	public static List<Currency> GetBattleAutoResolveCost(ScriptedBattlePrototype battle, BattleInstance instance = null)
	{
		return GetCost(battle == null ? null : battle.AutoResolveCost);
	}

	private static List<Currency> GetCost(string costId)
	{
		List<Currency> costs = new List<Currency>();
		if (!string.IsNullOrEmpty(costId))
		{
			RalveRen.Instance.GetCostManager().GetCost(costId, costs);
		}
		return costs;
	}

	/// <summary>
	/// Finds the campaign map (normal or hard) that holds a scripted battle: the campaign, the
	/// index of the map in it and the map's id. False when no campaign has it.
	/// </summary>
	public static bool GetCampaignForScriptedBattle(ProtoDBManager protoDB, CampaignManager campaignManager, string scriptedBattleId, out CampaignPrototype campaign, out int mapIndex, out string mapId)
	{
		campaign = null;
		mapIndex = -1;
		mapId = null;
		if (protoDB == null || string.IsNullOrEmpty(scriptedBattleId))
		{
			return false;
		}

		// Full category lists are off while the game runs; the campaign manager lists the campaigns.
		List<CampaignPrototype> campaigns = campaignManager != null ? campaignManager.AvailableCampaigns : protoDB.GetAllPrototypesForCategory<CampaignPrototype>();
		for (int c = 0; campaigns != null && c < campaigns.Count; c++)
		{
			CampaignMap[] maps = campaigns[c].Maps;
			for (int m = 0; maps != null && m < maps.Length; m++)
			{
				string[] ids = { maps[m].NormalMapID, maps[m].HardMapID };
				for (int i = 0; i < ids.Length; i++)
				{
					if (string.IsNullOrEmpty(ids[i]))
					{
						continue;
					}
					MapPrototype map = protoDB.GetPrototype<MapPrototype>(ids[i]);
					if (MapStateManager.IsBattleOnMap(map, scriptedBattleId))
					{
						campaign = campaigns[c];
						mapIndex = m;
						mapId = ids[i];
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>The campaign that has the map.</summary>
	public static CampaignPrototype GetCampaignForMapId(ProtoDBManager protoDB, CampaignManager campaignManager, string mapId)
	{
		return campaignManager == null ? null : campaignManager.GetCampaignForMap(mapId);
	}

	/// <summary>
	/// Finds the node of a map that has a battle; a node lists one battle per difficulty, so the
	/// battle's place in the list is its difficulty. False when the map does not have the battle.
	/// </summary>
	public static bool GetNodeAndBattleIdsFromScriptedBattle(MapPrototype map, string scriptedBattleId, out string nodeId, out MapPanelPvEUIController.DifficultyLevel difficulty)
	{
		nodeId = null;
		difficulty = MapPanelPvEUIController.DifficultyLevel.Easy;
		if (map == null || map.Nodes == null)
		{
			return false;
		}
		foreach (KeyValuePair<string, MapNode> node in map.Nodes)
		{
			int index = (node.Value == null || node.Value.Battles == null) ? -1 : Array.IndexOf(node.Value.Battles, scriptedBattleId);
			if (index >= 0)
			{
				nodeId = node.Key;
				difficulty = (MapPanelPvEUIController.DifficultyLevel)index;
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Characters and shards

	/// <summary>
	/// A character built from its prototype alone (rank given, level 1), for showing heroes the
	/// player does not own.
	/// </summary>
	public static CharacterInstance GenerateCharacterInstance(RalveRen app, string id, string protoId, int rank)
	{
		Json.Builder data = new Json.Builder();
		data["ID"] = id ?? string.Empty;
		data["ProtoID"] = protoId;
		data["Rank"] = rank;
		data["Level"] = 1;
		data["XP"] = 0L;

		CharacterInstance character = new CharacterInstance();
		character.Load(app.GetCharacterAttributeIndex(), data, app.GetProgressionDataManager());
		character.Setup(app.GetAssetManager(), app.GetProtoDB(), app.GetGlobalConfig());
		return character;
	}

	/// <summary>The character a shard belongs to.</summary>
	public static CharacterPrototype GetCharacterProtoByShardName(CharacterAttributeIndex index, ProtoDBManager protoDB, string shardId)
	{
		string protoId = index.GetCharacterProtoIDByShardID(shardId);
		return string.IsNullOrEmpty(protoId) ? null : protoDB.GetPrototype<CharacterPrototype>(protoId);
	}

	/// <summary>The id of the owned character a shard belongs to, or null when the player does not own it.</summary>
	public static string GetCharacterIdByShardName(string shardId, List<CharacterInstance> ownedCharacters)
	{
		string protoId = RalveRen.Instance.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(shardId);
		CharacterInstance character = string.IsNullOrEmpty(protoId) ? null : CharacterManager.GetCharacterByProtoId(protoId, ownedCharacters);
		return character == null ? null : character.ID;
	}

	/// <summary>A shard's sprite: the ascended one once its character is ranked past the heroic ranks.</summary>
	public static string GetActualShardSpriteName(ShardPrototype shard, CharacterManager characterManager, GlobalConfigManager configs)
	{
		string protoId = RalveRen.Instance.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(shard.ProtoID);
		CharacterInstance character = (characterManager == null || string.IsNullOrEmpty(protoId)) ? null : characterManager.GetCharacterByProtoId(protoId);
		bool ascended = character != null && character.Rank > configs.maximumHeroicRank;
		return (ascended && !string.IsNullOrEmpty(shard.AscendedSpriteName)) ? shard.AscendedSpriteName : shard.SpriteName;
	}

	/// <summary>The localization key of the name of a reward of the given type and id.</summary>
	public static string GetRewardName(RalveRen app, string type, string id)
	{
		ProtoDBManager protoDB = app.GetProtoDB();
		switch (type)
		{
			case "Currency":
				CurrencyPrototype currency = protoDB.GetPrototype<CurrencyPrototype>(id);
				return currency != null ? currency.DisplayName : id;
			case "Hero":
				CharacterPrototype hero = protoDB.GetPrototype<CharacterPrototype>(id);
				return hero != null ? hero.name : id;
			case "Shard":
				ShardPrototype shard = protoDB.GetPrototype<ShardPrototype>(id);
				return shard != null ? shard.Name : id;
			case "Material":
				MaterialPrototype material = protoDB.GetPrototype<MaterialPrototype>(id);
				return material != null ? material.Name : id;
			case "XPItem":
				XPItemPrototype xpItem = protoDB.GetPrototype<XPItemPrototype>(id);
				return xpItem != null ? xpItem.Name : id;
			default:
				return id;
		}
	}

	#endregion

	#region Icons

	/// <summary>
	/// The icon of a reward, under the parent for its kind: currencies under currencyParent,
	/// everything else (heroes, shards, materials, XP items) under cardParent. With
	/// addItemIconHubInspect a tap on the icon shows what the item is; styleAsNew marks the icon as newly gained.
	/// </summary>
	public static ItemRewardIconHub CreateItemUIElementForReward(RalveRen app, Reward reward, UnityEngine.Object currencyParent, UnityEngine.Object cardParent, ElementFragmentSize size = ElementFragmentSize._95, bool includeSpecialGlow = false, bool addItemIconHubInspect = true, ItemRewardIconHub.DecoratorDisplayMask overrideDecorator = ItemRewardIconHub.DecoratorDisplayMask.ALL, bool styleAsNew = false)
	{
		UnityEngine.Object parent = reward.Type == "Currency" ? currencyParent : cardParent;
		ItemRewardIconHub icon = AddItemUItoComponent(app.GetProtoDB(), parent, reward.Type, reward.ID, size, true, reward.Amount, reward.Rank);
		if (icon == null)
		{
			return null;
		}
		icon.SetDecoratorMask(overrideDecorator);
		icon.SelectItem(styleAsNew);
		if (includeSpecialGlow)
		{
			icon.TriggerFlashAnimation("ItemGlow", icon.gameObject);
		}
		if (addItemIconHubInspect)
		{
			Reward shown = reward;
			icon.onClick = () => QueueBasicPopup(app.GetLocalizationManager().T(GetRewardName(app, shown.Type, shown.ID)), GetNumberWithAbbreviation(shown.Amount));
		}
		return icon;
	}

	/// <summary>
	/// The icon of an item of a reward type under parent: its sprite from the item's prototype and,
	/// with showCount, the amount. Returns null for an unknown type or item.
	/// </summary>
	public static ItemRewardIconHub AddItemUItoComponent(ProtoDBManager protoDB, UnityEngine.Object parent, string type, string id, ElementFragmentSize size, bool showCount, long amount = 0L, int rank = 0)
	{
		string prefab;
		string sprite;
		switch (type)
		{
			case "Currency":
				CurrencyPrototype currency = protoDB.GetPrototype<CurrencyPrototype>(id);
				prefab = Files.currencyPrefab_95;
				sprite = currency == null ? null : currency.SpriteName;
				break;
			case "Shard":
				ShardPrototype shard = protoDB.GetPrototype<ShardPrototype>(id);
				prefab = size == ElementFragmentSize._52 ? Files.heroShardPrefab_52 : Files.heroShardPrefab_95;
				sprite = shard == null ? null : shard.SpriteName;
				break;
			case "Material":
				MaterialPrototype material = protoDB.GetPrototype<MaterialPrototype>(id);
				prefab = size == ElementFragmentSize._200 ? Files.matPrefab_200 : Files.matPrefab_95;
				sprite = material == null ? null : material.Icon;
				break;
			case "XPItem":
				XPItemPrototype xpItem = protoDB.GetPrototype<XPItemPrototype>(id);
				prefab = Files.xpPrefab_95;
				sprite = xpItem == null ? null : xpItem.Icon;
				break;
			case "Hero":
				CharacterPrototype hero = protoDB.GetPrototype<CharacterPrototype>(id);
				prefab = Files.heroCharacterPrefab_95;
				sprite = hero == null ? null : hero.ProtoID;
				break;
			default:
				LoggingManager.LogError("No item icon for reward type '" + type + "'");
				return null;
		}
		if (sprite == null)
		{
			LoggingManager.LogError("No " + type + " prototype '" + id + "' for an item icon");
			return null;
		}
		return CreateIcon(parent, prefab, id, sprite, showCount ? amount : 0L, rank);
	}

	/// <summary>The icon of an XP item with the count owned.</summary>
	public static ItemRewardIconHub CreateXPItemUIElement(RalveRen app, UnityEngine.Object parent, XPItemPrototype xpItem, long count, ElementFragmentSize size, bool showZeroCount = false)
	{
		ItemRewardIconHub icon = CreateIcon(parent, Files.xpPrefab_95, xpItem.ProtoID, xpItem.Icon, count, xpItem.Rank);
		if (icon != null && count == 0 && showZeroCount)
		{
			icon.GetItemCountLabel().text = "0";
		}
		if (icon != null)
		{
			// The icon's counter (XpItemHub) hears the cart's events from its setup on, before Start.
			NGUITools.AddMissingComponent<XpItemHub>(icon.gameObject);
			icon.SendMessage("OnDataSet", icon, SendMessageOptions.DontRequireReceiver);
		}
		return icon;
	}

	/// <summary>The icon of a gear material of a rank; onWidget gets the icon's texture widget once it is built.</summary>
	public static ItemRewardIconHub CreateMaterialItemUIElement(RalveRen app, UnityEngine.Object parent, MaterialPrototype material, long count, int rank, ElementFragmentSize size, bool addInspect = false, Action<UIWidget> onWidget = null, ItemRewardIconHub.DecoratorDisplayMask displayMask = ItemRewardIconHub.DecoratorDisplayMask.ALL)
	{
		ItemRewardIconHub icon = CreateIcon(parent, size == ElementFragmentSize._200 ? Files.matPrefab_200 : Files.matPrefab_95, material.ProtoID, material.Icon, count, rank);
		return FinishIcon(app, icon, "Material", addInspect, onWidget, displayMask);
	}

	/// <summary>The icon of a character's shard.</summary>
	public static ItemRewardIconHub CreateShardItemUIElement(RalveRen app, UnityEngine.Object parent, ShardPrototype shard, long count, ElementFragmentSize size, bool addInspect = false, Action<UIWidget> onWidget = null, ItemRewardIconHub.DecoratorDisplayMask displayMask = ItemRewardIconHub.DecoratorDisplayMask.ALL)
	{
		string sprite = GetActualShardSpriteName(shard, app.GetProfile() == null ? null : app.GetProfile().CharacterManager, app.GetGlobalConfig());
		ItemRewardIconHub icon = CreateIcon(parent, size == ElementFragmentSize._52 ? Files.heroShardPrefab_52 : Files.heroShardPrefab_95, shard.ProtoID, sprite, count, 0);
		if (icon != null)
		{
			icon.ShowShardCount = count > 0;
		}
		return FinishIcon(app, icon, "Shard", addInspect, onWidget, displayMask);
	}

	/// <summary>The icon of a character's piece of gear at a level.</summary>
	public static ItemRewardIconHub CreateGearItemUIElement(RalveRen app, UnityEngine.Object parent, GearPrototype gear, string characterProtoId, long count, int gearLevel, ElementFragmentSize size, bool addInspect = false, Action<UIWidget> onWidget = null, ItemRewardIconHub.DecoratorDisplayMask displayMask = ItemRewardIconHub.DecoratorDisplayMask.ALL)
	{
		ItemRewardIconHub icon = CreateIcon(parent, size == ElementFragmentSize._200 ? Files.gearPrefab_200 : Files.gearPrefab_95, gear.ProtoID, gear.ProtoID, count, gearLevel);
		return FinishIcon(app, icon, "Gear", addInspect, onWidget, displayMask);
	}

	/// <summary>The icon of a character's ascension points.</summary>
	public static ItemRewardIconHub CreateAscensionPointItemUIElement(RalveRen app, UnityEngine.Object parent, CharacterPrototype character, long points, ElementFragmentSize size, bool addInspect = false, Action<UIWidget> onWidget = null, ItemRewardIconHub.DecoratorDisplayMask displayMask = ItemRewardIconHub.DecoratorDisplayMask.ALL)
	{
		ItemRewardIconHub icon = CreateIcon(parent, Files.ascensionPrefab_95, character.ProtoID, character.ProtoID, points, 0);
		return FinishIcon(app, icon, "AscensionPoint", addInspect, onWidget, displayMask);
	}

	private static ItemRewardIconHub CreateIcon(UnityEngine.Object parent, string prefabPath, string protoId, string sprite, long count, int rank)
	{
		GameObject prefab = Resources.Load(prefabPath) as GameObject;
		GameObject go = FrameworkUIHelpers.InstantiateUIPrefabObject(prefab, ParentTransform(parent));
		if (go == null)
		{
			return null;
		}
		ItemRewardIconHub icon = NGUITools.AddMissingComponent<ItemRewardIconHub>(go);
		icon.ProtoID = protoId;
		UISprite iconSprite = icon.GetIcon();
		if (iconSprite != null)
		{
			iconSprite.spriteName = sprite;
		}
		UILabel countLabel = icon.GetItemCountLabel();
		if (countLabel != null)
		{
			countLabel.text = count > 0 ? "x" + GetNumberWithAbbreviation(count) : string.Empty;
		}
		return icon;
	}

	private static ItemRewardIconHub FinishIcon(RalveRen app, ItemRewardIconHub icon, string type, bool addInspect, Action<UIWidget> onWidget, ItemRewardIconHub.DecoratorDisplayMask displayMask)
	{
		if (icon == null)
		{
			return null;
		}
		icon.SetDecoratorMask(displayMask);
		if (addInspect)
		{
			string protoId = icon.ProtoID;
			icon.onClick = () => QueueBasicPopup(app.GetLocalizationManager().T(GetRewardName(app, type, protoId)), string.Empty);
		}
		if (onWidget != null)
		{
			onWidget(icon.GetTexture());
		}
		return icon;
	}

	/// <summary>
	/// A hero portrait under parent: the owned copy from characters when there is one (its level,
	/// gear and rank), else the hero's prototype. Returns the portrait's object.
	/// </summary>
	public static GameObject AddCharacterUItoComponent(List<CharacterInstance> characters, ProtoDBManager protoDB, UnityEngine.Object parent, string protoId, int rank, bool isLocked = false, bool isNew = false, ElementFragmentSize size = ElementFragmentSize._95, bool offsetDepth = true)
	{
		HeroPickerItemController picker = CreateHeroPicker(parent, size, offsetDepth);
		if (picker == null)
		{
			return null;
		}
		CharacterInstance character = characters == null ? null : CharacterManager.GetCharacterByProtoId(protoId, characters);
		if (character != null)
		{
			picker.Setup((GameObject)null, character, false, false, false);
		}
		else
		{
			picker.Setup((GameObject)null, protoDB.GetPrototype<CharacterPrototype>(protoId), false, false, true);
		}
		picker.SetDesaturated(isLocked);
		return picker.gameObject;
	}

	/// <summary>A hero portrait from the short form of a character that other players' lists carry.</summary>
	public static GameObject AddSimpleCharacterUItoComponent(List<CharacterInstance.SimpleCharacterInstance> characters, ProtoDBManager protoDB, UnityEngine.Object parent, string protoId, int rank, bool isLocked = false, ElementFragmentSize size = ElementFragmentSize._95)
	{
		HeroPickerItemController picker = CreateHeroPicker(parent, size, true);
		if (picker == null)
		{
			return null;
		}
		CharacterInstance.SimpleCharacterInstance character = characters == null ? null : characters.Find(c => c != null && c.ProtoId == protoId);
		if (character != null)
		{
			picker.Setup((GameObject)null, character, false);
		}
		else
		{
			picker.Setup((GameObject)null, protoDB.GetPrototype<CharacterPrototype>(protoId), false, false, true);
		}
		picker.SetDesaturated(isLocked);
		return picker.gameObject;
	}

	private static HeroPickerItemController CreateHeroPicker(UnityEngine.Object parent, ElementFragmentSize size, bool offsetDepth)
	{
		string path;
		switch (size)
		{
			case ElementFragmentSize._52:
			case ElementFragmentSize._70: path = Files.heroPrefab_70; break;
			case ElementFragmentSize._125: path = Files.heroPrefab_125; break;
			case ElementFragmentSize._200: path = Files.heroPrefab_200; break;
			default: path = Files.heroPrefab_95; break;
		}
		GameObject prefab = Resources.Load(path) as GameObject;
		GameObject go = FrameworkUIHelpers.InstantiateUIPrefabObject(prefab, ParentTransform(parent), offsetDepth);
		return go == null ? null : NGUITools.AddMissingComponent<HeroPickerItemController>(go);
	}

	/// <summary>An alliance's emblem, sized to widget and put on it.</summary>
	public static AllianceEmblemHub CreateEmblemUIElement(UIWidget widget, AllianceEmblemData emblem, bool offsetDepth = true)
	{
		GameObject prefab = Resources.Load(Files.emblemPrefab) as GameObject;
		GameObject go = FrameworkUIHelpers.InstantiateUIPrefabObject(prefab, widget == null ? null : widget.transform, offsetDepth);
		if (go == null)
		{
			return null;
		}
		AllianceEmblemHub hub = NGUITools.AddMissingComponent<AllianceEmblemHub>(go);
		hub.Setup(emblem, widget);
		return hub;
	}

	/// <summary>An alliance's emblem from its JSON form.</summary>
	public static AllianceEmblemHub CreateEmblemUIElement(UIWidget widget, Json.Value emblem, bool offsetDepth = true)
	{
		return CreateEmblemUIElement(widget, new AllianceEmblemData(emblem), offsetDepth);
	}

	/// <summary>
	/// Shows count items under parent, reusing the items already in pool: missing ones are made
	/// with create, the first count are set up with setup(index, item) and shown, the rest hidden.
	/// </summary>
	public static void CreateReusableItemsWithPool<T>(int count, List<T> pool, Transform parent, Func<T> create, Action<int, T> setup) where T : Component
	{
		while (pool.Count < count)
		{
			T item = create();
			item.transform.SetParent(parent);
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			item.transform.localScale = Vector3.one;
			pool.Add(item);
		}
		for (int i = 0; i < pool.Count; i++)
		{
			bool used = i < count;
			pool[i].gameObject.SetActive(used);
			if (used && setup != null)
			{
				setup(i, pool[i]);
			}
		}
	}

	/// <summary>Lets dragging on go scroll the scroll view it sits in.</summary>
	public static void AddDragable(GameObject go)
	{
		UIDragScrollView drag = NGUITools.AddMissingComponent<UIDragScrollView>(go);
		if (drag.scrollView == null)
		{
			drag.scrollView = go.GetComponentInParent<UIScrollView>();
		}
	}

	/// <summary>Puts an effect (and everything under it) on the UI layer, so the UI camera draws it.</summary>
	public static void MoveVFXToUI(Component vfx)
	{
		if (vfx != null)
		{
			MoveVFXToUI(vfx.gameObject);
		}
	}

	public static void MoveVFXToUI(GameObject vfx)
	{
		if (vfx != null)
		{
			NGUITools.SetLayer(vfx, LayerMask.NameToLayer("UI"));
		}
	}

	/// <summary>The camera on t or on the nearest object above it, or null.</summary>
	public static Camera GetCameraInHierarchy(this Transform t)
	{
		for (Transform current = t; current != null; current = current.parent)
		{
			Camera[] cameras = current.GetComponents<Camera>();
			if (cameras.Length > 0)
			{
				return cameras[0];
			}
		}
		return null;
	}

	private static Transform ParentTransform(UnityEngine.Object parent)
	{
		if (parent is GameObject)
		{
			return ((GameObject)parent).transform;
		}
		if (parent is Component)
		{
			return ((Component)parent).transform;
		}
		return null;
	}

	#endregion
}
