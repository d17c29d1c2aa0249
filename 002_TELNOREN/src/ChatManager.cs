using System;

/// <summary>
/// The player's chat settings kept with the profile ("Chat" in the user data): the language of the
/// chat rooms the player joins, and whether the player may chat at all. Changing the language is
/// a profile transaction; the new language holds once the server has taken it.
/// </summary>
public class ChatManager
{
	#region Constants

	public static readonly string ServerChatController = "ChatController";
	public static readonly string ServerSetChatLanguage = "SetChatLanguage";

	/// <summary>
	/// Language of a player who has not chosen one.
	/// </summary>
	public static readonly string DefaultChatLanguage = "English";

	#endregion

	#region Private fields

	private RalveRen _app;
	private Profile _profile;
	private string _chatLanguage = DefaultChatLanguage;
	private bool _chatProfileEnabled = true;

	#endregion

	#region Properties

	public string ChatLanguage { get { return _chatLanguage; } }

	/// <summary>
	/// False for a player the server has barred from chat.
	/// </summary>
	public bool IsChatProfileEnable { get { return _chatProfileEnabled; } }

	#endregion

	public ChatManager()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app, Profile profile)
	{
		_app = app;
		_profile = profile;
		_chatLanguage = DefaultChatLanguage;
		_chatProfileEnabled = true;
	}

	public void Teardown()
	{
		_profile = null;
		_app = null;
	}

	#endregion

	/// <summary>
	/// Reads "Language" and "Enabled" from the profile's chat data; a missing value keeps the
	/// default (English, enabled).
	/// </summary>
	public void Load(Json.Value data)
	{
		if (data == null || data.IsNull)
		{
			return;
		}
		string language = data["Language"].AsString;
		if (!string.IsNullOrEmpty(language))
		{
			_chatLanguage = language;
		}
		_chatProfileEnabled = Json.Converter.AsBoolean(data["Enabled"], true);
	}

	/// <summary>
	/// Asks the server to switch the player's chat language; on success the language is set before
	/// onSuccess runs.
	/// </summary>
	public void SetChatLanguage(string language, Action<Json.Value> onSuccess, Action<Json.Value> onError)
	{
		if (_profile == null || string.IsNullOrEmpty(language))
		{
			if (onError != null)
			{
				onError(Json.Factory.CreateString("no profile or no language"));
			}
			return;
		}

		Json.Builder data = new Json.Builder();
		data["Language"] = language;
		_profile.SendProfileTransaction(ServerChatController, ServerSetChatLanguage, data, (Json.Value result) =>
		{
			_chatLanguage = language;
			if (onSuccess != null)
			{
				onSuccess(result);
			}
		}, onError);
	}
}
