/*
 * Runs the options popup. Show queues it with an OptionsUIData holding optional key/value args and
 * an importance, Setup keeps that data, and OnEnter fills the toggles and labels from the managers
 * reached through RalveRen.Instance. The other public methods are UI callbacks that write choices
 * back through _app, which OnEnter sets and OnExit clears, so they rely on the popup having been
 * entered. Renaming the profile goes through a TextEntryWrapper that Update drives each frame
 * until it reports finished. An args entry of function=wbid makes the popup dismiss itself a frame
 * after entering.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;

public class OptionsUIController : PopupBehaviour
{
	public static readonly string UIKey = "options";

	public UIToggle musicToggle;
	public UILabel musicToggleOffText;
	public UIToggle soundToggle;
	public UILabel soundToggleOffText;
	public UILabel _profileNameLabel;
	public UILabel debugInfo;
	public UILabel socialDescLabel;
	public UIToggle gameCenterToggle;
	public UILabel gameCenterUsername;
	public UISprite gameCenterUsernameBackground;
	public UIWidgetContainer socialContainer;
	public UITexture platformIconTextureGooglePlay;
	public UITexture platformIconTextureGameCenter;

	// Chat
	[SerializeField][Header("Chat")]
	UIToggle EnableChat;
	[SerializeField]
	UIToggle EnableChatFeed;
	[SerializeField]
	UILabel EnableChatFeedText;
	[SerializeField]
	UIToggle EnableChatFeedCombat;
	[SerializeField]
	UILabel EnableChatFeedCombatText;
	[SerializeField]
	UIWidgetContainer ChatContainer;

	// Language
	[SerializeField]
	UILabel LanguageText;

	RalveRen _app;
	TextEntryWrapper _textEntryWrapper;
	/// <summary>
	/// Quality names offered by the quality settings manager, in cycling order; _selectedQuality is
	/// an index into this list.
	/// </summary>
	List<string> _supportedQualities;
	int _selectedQuality;
	OptionsUIData data;

	private class OptionsUIData : IPopupData
	{
		public List<KeyValuePair<string, string>> Args
		{
			get;
			private set;
		}

		public int Importance
		{
			get;
			private set;
		}

		public OptionsUIData(List<KeyValuePair<string, string>> args, int importance)
		{
			Args = args;
			Importance = importance;
		}
	}

	public static void Show(List<KeyValuePair<string, string>> args = null, int importance = 100, Action onClosed = null)
	{
		// The popup joins the "watchtowerPopupSequence" group, which OnSupportClicked and the
		// Google Play confirm popup also use.
		RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, new OptionsUIData(args, importance), 150, importance, onClosed, false, "watchtowerPopupSequence", false);
	}

	protected override void Setup(IPopupData _data, bool permanent)
	{
		base.Setup(_data, permanent);

		// The as-cast leaves data null when the popup was queued with some other IPopupData;
		// OnEnter checks for that, but OnSupportClicked reads data.Importance directly.
		data = _data as OptionsUIData;
	}

	protected override void OnEnter(int direction, object _param)
	{
		base.OnEnter(direction, _param);
		_app = RalveRen.Instance;

		string buildNumber = _app.GetBuildNumber();
		string version = _app.GetVersionNumber();

		MusicManager musicManager = _app.GetMusicManager();
		SoundManager soundManager = _app.GetSoundManager();
		LocalizationManager lm = _app.GetLocalizationManager();

		musicToggle.value = musicManager.MusicEnabled;

		soundToggle.value = soundManager.SoundEnabled;

		Profile profile = RalveRen.Instance.GetProfile();

		_profileNameLabel.text = _app.GetLocalizationManager().T("tf_user_name_welcome", "0", profile.ProfileData.Name);

		_supportedQualities = RalveRen.Instance.GetQualitySettingsManager().GetSupportedQualityLevels();
		string currentQuality = RalveRen.Instance.GetQualitySettingsManager().QualitySettingsLevel;
		// If the current level is not in the list, _selectedQuality keeps its previous value (0 on
		// first entry). For example, with ["low","medium","high"] and current "medium", the index
		// becomes 1.
		for (int index = 0; index < _supportedQualities.Count; ++index)
		{
			if (_supportedQualities[index] == currentQuality)
			{
				_selectedQuality = index;
				break;
			}
		}

		// Set the current language text
		string currentLanguage = _app.GetProfile().ChatManager.ChatLanguage;
		// The chat language name, lowercased, serves as the localization key for the label.
		LanguageText.text = _app.GetLocalizationManager().T(currentLanguage.ToLower());

		// Turn off the chat container on enter
		ChatContainer.gameObject.SetActive(false);

		string playerIdentity = _app.GetAlvitiaNet().TransactionEngine.Identity.AccountId;
		StringBuilder sb = new StringBuilder();
		// Builds "uuid" on the first line and "version client" on the second, separated by a
		// single space.
		sb.Append(lm.T("options_debug_uuid", "uuid", playerIdentity));
		sb.Append('\n');
		sb.Append(lm.T("options_debug_version", "version", version));
		sb.Append(' ');
		sb.Append(lm.T("options_debug_client", "client", buildNumber));
		debugInfo.text = sb.ToString();

		UpdateGameCenterInfo(_app.GetNetworkManager().IsSocialPlatformAuthenticated, true);

		// List.Find returns a default KeyValuePair with a null Key when nothing matches, so
		// comparing Key to "function" tests whether such an entry exists at all.
		if (data != null && data.Args != null && data.Args.Find((KeyValuePair<string, string> x) => x.Key == "function").Key == "function")
		{
			if (data.Args.Find((KeyValuePair<string, string> x) => x.Key == "function").Value == "wbid")
			{
				// This dismisses the popup that is being entered, one frame later.
				OnWBIDSignInClicked();
			}
		}

		platformIconTextureGameCenter.enabled = false;
		platformIconTextureGooglePlay.enabled = true;
	}

	protected override void OnExit(int direction)
	{
		base.OnExit(direction);

		// An edit still in progress is closed so it does not outlive the popup.
		if (_textEntryWrapper != null)
		{
			_textEntryWrapper.Close();
		}

		_app = null;
	}

	public void OnMusicToggle()
	{
		_app.GetMusicManager().MusicEnabled = musicToggle.value;
		musicToggleOffText.enabled = !musicToggle.value;
	}

	public void OnSoundToggle()
	{
		_app.GetSoundManager().SoundEnabled = soundToggle.value;
		soundToggleOffText.enabled = !soundToggle.value;

		if (soundToggle.value)
		{
			// The button sound plays only when sound is being switched on, after SoundEnabled has
			// already been set.
			soundToggle.GetComponent<UIToggle>().PlayButtonSound();
		}
	}

	public void OnSupportClicked()
	{
		OnBackClicked();
		// The popup closes first, and customer service opens one importance level above it in the
		// same popup group.
		CustomerServiceController.Show(data.Importance + 1, "watchtowerPopupSequence");
	}

	private string EscapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+", "%20");
	}

	public void OnEULAClicked()
	{
		string url = _app.GetGlobalConfig().eulaURL;
		Application.OpenURL(url);
	}

	public void OnQualityClicked()
	{
		// The index wraps around the list. With 3 levels, index 2 advances to 3, which is not
		// below Count, so it goes back to 0.
		++_selectedQuality;
		if (_selectedQuality >= _supportedQualities.Count)
		{
			_selectedQuality = 0;
		}

		string newQuality = _supportedQualities[_selectedQuality];
		_app.GetQualitySettingsManager().SetQualityLevel(newQuality);
	}

	public void OnBackClicked()
	{
		Close();
	}

	public void OnAboutClicked()
	{
		RalveRen.Instance.GetWatchtowerController().ShowCredits();
	}

	public void OnEditNameButtonClicked()
	{
		// Only one text entry can run at a time; while it runs, the label shows the welcome text
		// with an empty name.
		if (_textEntryWrapper == null)
		{
			_textEntryWrapper = new TextEntryWrapper(_profileNameLabel, OnProfileRenamed, true);
			_profileNameLabel.text = _app.GetLocalizationManager().T("tf_user_name_welcome", "0", "");
		}
	}

	protected void Update()
	{
		if (_textEntryWrapper != null)
		{
			_textEntryWrapper.Update();

			if (_textEntryWrapper.IsFinished)
			{
				// Dropping the finished wrapper lets OnEditNameButtonClicked start a new edit.
				_textEntryWrapper = null;
			}
		}
	}

	private void OnProfileRenamed(string newName)
	{
		Profile profile = RalveRen.Instance.GetProfile();

		int maxNameLength = RalveRen.Instance.GetGlobalConfig().maxProfileNameLength;
		// Names are cut to maxProfileNameLength characters. With a limit of 12, a 16-character
		// name keeps its first 12.
		newName = newName.Substring(0, Mathf.Min(newName.Length, maxNameLength));

		// An empty result leaves the stored name unchanged, but the label is still refreshed from
		// the profile.
		if (newName != null && newName.Length > 0)
		{
			profile.ProfileData.SetName(newName);
		}

		_profileNameLabel.text = _app.GetLocalizationManager().T("tf_user_name_welcome", "0", profile.ProfileData.Name);
	}

	private void UpdateGameCenterInfo(bool authSuccess, bool initialLoad = false)
	{
		gameCenterToggle.instantTween = false;
		// On the first load, or when the shown value disagrees with authSuccess, the toggle is set
		// with instantTween so it snaps instead of animating.
		if (initialLoad || gameCenterToggle.value != authSuccess)
		{
			gameCenterToggle.instantTween = true;
			gameCenterToggle.value = authSuccess;
		}

		// The toggle ends up showing authSuccess, tweened when it was not set above.
		gameCenterToggle.value = authSuccess;
		
		// The social section is visible only when authenticated. On Android the username label and
		// its background are hidden instead of filled.
		socialContainer.gameObject.SetActive(authSuccess);
		if (authSuccess)
		{
			socialDescLabel.text = _app.GetLocalizationManager().T("options_social_authed");

			if (Application.platform != RuntimePlatform.Android)
			{
				gameCenterUsername.text = _app.GetNetworkManager().SocialPlatformUsername;
			}
			else
			{
				gameCenterUsername.enabled = false;
				gameCenterUsernameBackground.enabled = false;
			}

		}
	}

	public void OnFAQClicked()
	{
		string url = _app.GetGlobalConfig().faqURL;
		Application.OpenURL(url);
	}

	public void OnWBIDSignInClicked()
	{
		// The coroutine runs on the app's CoroutineRunner rather than on this component. It is
		// passed Guid so the cancel targets this popup instance.
		_app.CoroutineRunner.StartCoroutine(DismissAfterOneFrame(_app, Guid));
	}

	public void OnGooglePlayButtonClicked()
	{
		NetworkManager nm = _app.GetNetworkManager();
		// When not authenticated, the button does nothing. Otherwise a confirm popup asks first,
		// and only Continue calls SignOutOfSocialAuth.
		if (nm.IsSocialPlatformAuthenticated)
		{
			LocalizationManager lm = _app.GetLocalizationManager();
			Helpers.QueueConfirmPopup(
				lm.T("tf_google_play_sign_out_title"),
				lm.T("tf_google_play_sign_out_body"),
				delegate (PopupBehaviour x)
				{
					nm.SignOutOfSocialAuth();
					x.Close();
				},
				lm.T("tf_continue"),
				delegate (PopupBehaviour x)
				{
					x.Close();
				},
				lm.T("tf_cancel"), false, true, 99999, null, "watchtowerPopupSequence");
		}

	}

	IEnumerator DismissAfterOneFrame(RalveRen app, string guid)
	{
		// Waiting for the end of the frame means the cancel runs after the current call, for
		// example OnEnter, has finished.
		yield return new WaitForEndOfFrame();
		app.GetPopupManager().CancelPopup(guid);
	}

	// Chat
	public void OnLanguageClicked()
	{
		// The hub is always opened with "English" and importance 102, whatever language is
		// currently set.
		ChatLanguageHub.Show("English", 102, null);
	}

	public void OnBlockedPlayerClicked()
	{

	}

	public void OnEnableChatToggle()
	{
		// The method returns early when the chat controller already holds this value, so the
		// dependent widgets are left as they are.
		if (_app.GetChatController().EnableChat == EnableChat.value)
		{
			return;
		}
		_app.GetChatController().EnableChat = EnableChat.value;

		// The feed toggle can be used only while chat is on. The combat toggle also needs the feed
		// on, and disabled entries are desaturated with grey text.
		EnableChatFeed.enabled = EnableChat.value;
		(EnableChatFeed.activeSprite as UISprite).Desaturated = !EnableChat.value;
		EnableChatFeedText.color = (EnableChat.value) ? Color.white : Color.grey;
		if (EnableChat.value)
		{
			EnableChatFeedCombat.enabled = EnableChatFeed.value;
			(EnableChatFeedCombat.activeSprite as UISprite).Desaturated = !EnableChatFeed.value;
			EnableChatFeedCombatText.color = (EnableChatFeed.value) ? Color.white : Color.grey;
		}
		else
		{
			EnableChatFeedCombat.enabled = false;
			(EnableChatFeedCombat.activeSprite as UISprite).Desaturated = true;
			EnableChatFeedCombatText.color = Color.grey;
		}
	}

	public void OnEnableChatFeedToggle()
	{
		if (_app.GetChatController().EnableFeedChat == EnableChatFeed.value)
		{
			return;
		}
		_app.GetChatController().EnableFeedChat = EnableChatFeed.value;

		// The combat toggle follows the feed toggle: it is enabled, coloured and saturated only
		// while the feed is on.
		EnableChatFeedCombat.enabled = EnableChatFeed.value;
		(EnableChatFeedCombat.activeSprite as UISprite).Desaturated = !EnableChatFeed.value;
		EnableChatFeedCombatText.color = (EnableChatFeed.value) ? Color.white : Color.grey;
	}

	public void OnEnableChatFeedCombatToggle()
	{
		if (_app.GetChatController().EnableCombatFeedChat == EnableChatFeedCombat.value)
		{
			return;
		}
		_app.GetChatController().EnableCombatFeedChat = EnableChatFeedCombat.value;
	}
}
