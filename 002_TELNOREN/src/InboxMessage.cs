/*
 * Holds one inbox message read from server JSON. Load copies fields into properties, keeps the
 * whole JSON in _data for later field lookups, and reads the localization setting and two token
 * dictionaries. The text getters read a raw field and, when localization is on for that field,
 * translate it through the LocalizationManager with a token array that is built once and then
 * reused. The expiry helpers compare ExpirationDate with a time the caller passes in, and
 * SortingComparer orders messages by priority and then by timestamp. Load must run before any
 * getter, because _data and the token dictionaries are set only there.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

/***
 * Individual inbox message object
 ***/

public class InboxMessage
{
	/***
	 * Inbox message type
	 ***/
	public enum MessageType {
		/// <summary>
		/// The numbers are set explicitly, and Load maps the JSON "type" value onto them through
		/// Json.Converter.AsEnum.
		/// </summary>
		Message						= 0,
		ClaimableMessage			= 1,  
		PvPLeagueClaim				= 2,
		Newsletter					= 3,
		Event						= 4,
		UpcomingEvent				= 5,
		LeaderboardClaim			= 6,
		LoginBonus					= 7,
		UpcomingLoginBonus			= 8,
	}

	/// <summary>
	/// Priority decides the order first, and the timestamp only breaks ties. When a flag is false
	/// the raw CompareTo result is used, so smaller values sort first. When it is true the result
	/// is negated. For example, with priorities 1 and 5 and priorityAscending set to true,
	/// CompareTo gives -1, which is negated to 1, so the priority-5 message sorts first.
	/// </summary>
	public class SortingComparer : IComparer<InboxMessage>
	{
		public SortingComparer(bool timeAscending, bool priorityAscending)
		{
			_timeAscending = timeAscending;
			_priorityAscending = priorityAscending;
		}

		public int Compare(InboxMessage a, InboxMessage b) {
			int ret = a.Priority.CompareTo(b.Priority);
			if (ret != 0) {
				return (_priorityAscending)? -ret : ret;
			}
			
			ret = a.Date.CompareTo(b.Date);
			return (_timeAscending)? -ret: ret;
		}

		private bool _timeAscending;
		private bool _priorityAscending;
	}

	public string ID {
		get ; private set ;
	}

	public int Priority {
		get ; private set ;
	}
	public MessageType Type {
		get ; private set ;
	}

	public string DisplayFormat {
		get ; private set ;
	}
	public long Date {
		get ; private set ;
	}
	public long ExpirationDate {
		get ; private set ;
	}

	public List<Reward> Rewards {
		get ; private set ;
	}
	public string TargetUri {
		get ; private set ;
	}
	public bool Seen {
		get ; private set ;
	}

#region Localized Tokens
	private Dictionary<string, string> _rawTokensDict;
	private Dictionary<string, string> _locTokensDict;
	private string[] _locTokens;
	private bool _locTokensCollated;
#endregion

	private Json.Value _localization; // can be null, bool, or a json of fields to localize
	private Json.Value _data; // the entire message json, currently used for arbitrary field-based rewards lookups in messages like upcoming events

	public bool OriginalSeen {
		get ; private set ;
	}
	public bool Injected {
		get ; private set ;
	}

	/// <summary>
	/// A null setting means plain text. An object setting gives a per-field boolean. Any other
	/// value, such as a single boolean, applies to every field.
	/// </summary>
	private bool FieldIsToBeLocalized(string field) {
		if (_localization == null) {
			return false;
		}
		if (_localization.IsObject) {
			return _localization[field].AsBoolean;
		}
		return _localization.AsBoolean;
	}

	public string GetSubject(RalveRen app) {
		return GetTextField(app, "subject");
	}

	public string GetFrom(RalveRen app) {
		return GetTextField(app, "from");
	}

	public string GetButtonLabel(RalveRen app) {
		return GetTextField(app, "buttonLabel");
	}

/// <summary>
/// Retrieves the message text for the inbox message
/// Locs can be either just a string or a Key/Bool pair
/// The Bool will be check to see if actaully should Loc this value
/// </summary>
/// <param name="app">App.</param>
public string GetTextField(RalveRen app, string fieldName) {
	LocalizationManager loc = app.GetLocalizationManager();

	// The raw value comes from the stored JSON, so this works for any key, whether or not Load
	// copied it into a property.
	string s = GetField(fieldName);
	

	// check to see if we should localize the message value
	if(FieldIsToBeLocalized(fieldName))
	{
		// An empty or null raw value returns String.Empty instead of being sent to the localizer
		// as a key.
		return ((String.IsNullOrEmpty(s)) ? String.Empty : loc.T(s, CollateLocTokens(loc)));
	}
	else // static text
	{
		return s;
	}
}

	/// <summary>
	/// This needs Load to have run first, because _data is only assigned there.
	/// </summary>
	public string GetField(string fieldName) {
		return _data[fieldName].AsString;
	}

	// looks up a field, by its key - special case for existing rewards
	public List<Reward> GetRewardsList(string fieldName) {
		// "rewards" returns the list Load already parsed. Any other key is parsed into new Reward
		// objects on every call.
		return (fieldName == "rewards")? Rewards : Json.Converter.AsObjectList(_data[fieldName], (Json.Value j) => RewardFactory.CreateFromJson(j));
	}

	/// <summary>
	/// Builds a flat array of alternating token name and value. Raw tokens are copied as they are,
	/// and localized tokens are translated with no arguments. For example, one raw pair
	/// {"count":"3"} and one localized pair {"title":"key_x"} give an array of length (1+1)*2 = 4:
	/// "count", "3", "title", then the translation of "key_x". The array is built once per Load,
	/// because Load resets _locTokensCollated.
	/// </summary>
	private string[] CollateLocTokens(LocalizationManager loc) {
		if (!_locTokensCollated) {
			_locTokensCollated = true;
			int rawCount = (_rawTokensDict != null) ? _rawTokensDict.Count : 0;
			int locCount = (_locTokensDict != null) ? _locTokensDict.Count : 0;
			_locTokens = new string[(rawCount + locCount) * 2];
			int index = 0;
			if (_rawTokensDict != null) {
				foreach (KeyValuePair<string, string> pair in _rawTokensDict) {
					_locTokens[index++] = pair.Key;
					_locTokens[index++] = pair.Value ?? String.Empty;
				}
				// The dictionaries are emptied after copying, so from then on the cached array is
				// the only copy of the tokens.
				_rawTokensDict.Clear();
			}
			if (_locTokensDict != null) {
				foreach (KeyValuePair<string, string> pair in _locTokensDict) {
					_locTokens[index++] = pair.Key;
					_locTokens[index++] = loc.T(pair.Value ?? String.Empty, new string[0]);
				}
				_locTokensDict.Clear();
			}
		}
		return _locTokens;
	}

	/// <summary>
	/// Only these two types count as claimable. Other types can still carry rewards.
	/// </summary>
	public bool IsClaimableType {
		get {
			return (Type == MessageType.ClaimableMessage || Type == MessageType.PvPLeagueClaim);
		}
	}
	public bool HasRewards {
		get {
			return (Rewards != null && Rewards.Count > 0);
		}
	}

	/// <summary>
	/// Any ExpirationDate of zero or less means the message never expires.
	/// </summary>
	public bool DoesExpire {
		get {
			return (ExpirationDate > 0L);
		}
	}

	/// <summary>
	/// Expiry is inclusive. With an ExpirationDate of 100, a now of 100 already counts as expired.
	/// </summary>
	public bool HasExpired(long now) {
		return DoesExpire && ExpirationDate <= now;
	}

	public long GetTimeRemaining(long now) {
		if (DoesExpire) {
			long remaining = ExpirationDate - now;
			// The result is clamped at zero. With an ExpirationDate of 100 and a now of 130, the
			// remaining time is -30, which returns 0.
			return (remaining > 0L) ? remaining : 0L;
		}
		return 0L;
	}

	/// <summary>
	/// WasClaimed is not read from JSON. Load resets it to false, and only MarkClaimed sets it.
	/// </summary>
	public bool WasClaimed {
		get ; private set ;
	}

	public void MarkClaimed() {
		WasClaimed = true;
	}

	public void MarkInjected() {
		Injected = true;
	}

	/// <summary>
	/// This changes Seen, while OriginalSeen keeps the value Load read, so callers can tell whether
	/// Seen changed locally.
	/// </summary>
	public void MarkSeen(bool seen) {
		Seen = seen;
	}

	public void Load(Json.Value json) {
		if (json.IsNull) {
			return;
		}
		this.ID = json["id"].AsString;
		this.Priority = json["priority"].AsInt;
		this.Type = Json.Converter.AsEnum<MessageType>(json["type"]);
		// A missing displayFormat falls back to InboxDisplayFormatManager.DefaultFormat.
		this.DisplayFormat = Json.Converter.AsString(json["displayFormat"], InboxDisplayFormatManager.DefaultFormat);
		this.Date = json["timestamp"].AsLong;
		this.ExpirationDate = json["expirationDate"].AsLong;
		
		this.Rewards = Json.Converter.AsObjectList(json["rewards"], (Json.Value j) => RewardFactory.CreateFromJson(j));
		
		this.TargetUri = json["uri"].AsString;
		
		this.Seen = json["seen"].AsBoolean;
		this.OriginalSeen = Seen;
		this.WasClaimed = false;
		this.Injected = false;
		_data = json;

		// Reloading replaces both token dictionaries and clears the collated flag, so the next
		// localized lookup rebuilds the token array.
		_rawTokensDict = Json.Converter.AsObjectDictionary<string>(json["unlocalizedTokens"], j => j.AsString);
		_locTokensDict = Json.Converter.AsObjectDictionary<string>(json["localizedTokens"], j => j.AsString);
		_locTokensCollated = false;

		// PvPLeagueClaim ignores the JSON localization value. A boolean true makes
		// FieldIsToBeLocalized return true for every field.
		if(this.Type == MessageType.PvPLeagueClaim)
		{
			_localization = Json.Factory.CreateBoolean(true); // force localize for this type
		}
		else
		{
			_localization = json["localization"];
		}
	}
	
	/// <summary>
	/// Parse returns null for JSON null instead of an empty message.
	/// </summary>
	public static InboxMessage Parse(Json.Value json) {
		if (json.IsNull) {
			return null;
		}
		InboxMessage ret = new InboxMessage();
		ret.Load(json);
		return ret;
	}
}
