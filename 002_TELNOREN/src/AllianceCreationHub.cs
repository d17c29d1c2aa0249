/*
 * Drives the alliance-creation form. Setup seeds the name, description, privacy and emblem from
 * JSON, applies the configured limits and a level gate, and subscribes to the controller's created
 * and create-failed events, which Teardown detaches. Input callbacks keep private copies of the
 * name and description and their counters in step, and rebroadcast each change as an ObjectEvent.
 * Creation runs a name-length check, a currency check and a confirm popup, then calls
 * AllianceController.CreateAlliance. _creationInProgress blocks repeat requests until HandleEvent
 * routes the outcome to the success or failure handler, while Update toggles the create button
 * every frame by name length.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllianceCreationHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
    /// <summary>
    /// Names of the ObjectEvents this form raises on each edit; the payload is the new name,
    /// description string, privacy flag or emblem data object.
    /// </summary>
    public static readonly string UpdateAllianceNameEventName = "UpdateAllianceName";
    public static readonly string UpdateAllianceDescriptionEventName = "UpdateAllianceDescription";
    public static readonly string UpdateAlliancePrivacyEventName = "UpdateAlliancePrivacy";
    public static readonly string UpdateAllianceEmblemEventName = "UpdateAllianceEmblem";

    /// <summary>
    /// Hold the last accepted input. Update, OnCreateAllianceClicked and the create request read
    /// these rather than the input labels. They start as empty strings, not null, so their Length
    /// can be read before any input.
    /// </summary>
    private string _allianceName = string.Empty;
    private string _allianceDescription = string.Empty;

    public UILabel AllianceHeaderInfo;
    public UIButton CheckNameButton;
    public UIButton EditEmblemButton;
    public UIWidget EmblemTexture;
    public CurrencyButton CreateAllianceButton;
    public UIInput AllianceNameInputText;
    public UIInput AllianceDescriptionInputText;
    public UIToggle AlliancePrivacy;
    public UILabel AllianceNameCharacterLimit;
    public UILabel AllianceDescriptionCharacterLimit;
    public UILabel DoNotMeetReqLabel;
    public GameObject DoNotMeetReqPanel;

    private RalveRen _app;
    private AllianceConfigManager _configManager;
    private LocalizationManager _loc;
    private AllianceController _controller;
    private AllianceEmblemData _allianceEmblem;
    private AllianceEmblemHub _icon;

    /// <summary>
    /// Set when the create request is sent and cleared on either outcome event or on Teardown;
    /// while it is set, further create clicks are ignored.
    /// </summary>
    private bool _creationInProgress = false;

	/// <summary>
	/// Must run before the other handlers, which use the _app, _loc, _configManager and _controller
	/// set here. Update also reads _app every frame, so it relies on Setup having run.
	/// </summary>
	public override void Setup(Json.Value data, RalveRen app)
	{
        AllianceInfoData initData = new AllianceInfoData (data);
        _app = app;
        _creationInProgress = false;
        _configManager = _app.GetAllianceConfigManager();
		_loc = _app.GetLocalizationManager();
		_controller = _app.GetAllianceController();
        AllianceNameInputText.defaultText = _loc.T("tf_enter_alliance_name");
        AllianceDescriptionInputText.defaultText = _loc.T("tf_enter_alliance_intro");

        Profile profile = _app.GetProfile();
        if(null != profile)
        {
            // Players below the configured minimum level see the requirement panel and both inputs
            // are disabled. The create button is not touched here; Update still governs it by name
            // length alone.
            if(profile.ProfileData.Level < _configManager.allianceCreationMinimumLevelReq)
            {
                DoNotMeetReqPanel.gameObject.SetActive(true);
                DoNotMeetReqLabel.text = _loc.T("tf_alliance_create_does_not_meet_req", "level", _configManager.allianceCreationMinimumLevelReq.ToString());
                AllianceNameInputText.enabled = false;
                AllianceDescriptionInputText.enabled = false;
            }
            else
            {
                DoNotMeetReqPanel.gameObject.SetActive(false);
                AllianceNameInputText.enabled = true;
                AllianceDescriptionInputText.enabled = true;
            }
        }

        int levelSpecified = _configManager.allianceCreationMinimumLevelReq;
        string localizedLevelRequirement = _loc.T("tf_alliance_header_info", "level", levelSpecified.ToString());
        AllianceHeaderInfo.text = localizedLevelRequirement;
		AllianceNameInputText.characterLimit = _configManager.allianceNameCharacterLimit;
        AllianceDescriptionInputText.characterLimit = _configManager.allianceDescriptionCharacterLimit;
        List<Currency> currencies = new List<Currency>();
        currencies.Add(_configManager.GetAllianceCurrency());
        // The button's price list has exactly one entry, the configured alliance currency.
        CreateAllianceButton.UpdateCurrency(currencies, _loc.T("tf_create_alliance_button"), string.Empty, string.Empty, -1, false, null);
        // Prefill only non-empty values, so a fresh form keeps its placeholder text and empty
        // backing strings.
        if (!string.IsNullOrEmpty(initData.name))
        {
            AllianceNameInputText.label.text = initData.name;
            _allianceName = initData.name;
        }

        if (!string.IsNullOrEmpty(initData.description))
        {
            AllianceDescriptionInputText.label.text = initData.description;
            _allianceDescription = initData.description;
        }

        // Without an emblem in the data, start from new emblem data whose Symbol image is
        // "defaultEmblem". SetEmblem later edits this same object in place.
        if (initData.emblem != null)
        {
            _allianceEmblem = initData.emblem;
        }
        else
        {
            _allianceEmblem = new AllianceEmblemData();
            _allianceEmblem.SetEmblemImage(AllianceEmblemIconType.Symbol, "defaultEmblem");
        }            

        // Counters read "current/limit", e.g. a prefilled 7-character name with a limit of 20
        // shows "7/20".
        AllianceNameCharacterLimit.text = _allianceName.Length.ToString() + "/" + _configManager.allianceNameCharacterLimit.ToString();
        AllianceDescriptionCharacterLimit.text = _allianceDescription.Length.ToString() + "/" + _configManager.allianceDescriptionCharacterLimit.ToString();
        AlliancePrivacy.value = initData.isPrivate;
        // The created emblem element is kept so SetEmblem can swap its texture later.
        _icon = Helpers.CreateEmblemUIElement(EmblemTexture, _allianceEmblem);

        // Paired with the detach calls in Teardown; both events are delivered to HandleEvent.
        app.GetEventManager().AddListener(this, AllianceController.AllianceCreatedEventName);
        app.GetEventManager().AddListener(this, AllianceController.AllianceCreateFailEventName);
	}

    /// <summary>
    /// Clears the in-progress flag, detaches both listeners and drops the references. Handlers that
    /// dereference _loc, _configManager or _controller directly expect a new Setup after this.
    /// </summary>
    public override void Teardown()
    {
        _creationInProgress = false;

        _app.GetEventManager().DetachListener(this, AllianceController.AllianceCreatedEventName);
        _app.GetEventManager().DetachListener(this, AllianceController.AllianceCreateFailEventName);
        _app = null;
        _configManager = null;
        _controller = null;
        _loc = null;
        _allianceEmblem = null;
    }

    public void OnChangeInputAllianceName()
    {
        // Ignores the change while the label still shows the placeholder, so the placeholder is
        // never stored as the name. Copying the label text into value keeps the input's value
        // matching what is displayed.
        if (AllianceNameInputText.label.text != AllianceNameInputText.defaultText)
        {
            _allianceName = AllianceNameInputText.label.text;
            AllianceNameInputText.value = AllianceNameInputText.label.text;
            AllianceNameCharacterLimit.text = _allianceName.Length.ToString() + "/" + _configManager.allianceNameCharacterLimit.ToString();
            if (null != _app)
            {
                // The event is raised only while _app is set.
                _app.GetEventManager().TriggerEvent(new ObjectEvent(UpdateAllianceNameEventName, _allianceName));
            }
        }
    }

    public void OnChangeInputAllianceDescription()
    {
        // Mirrors the name handler for the description: placeholder skipped, stored copy, value,
        // counter and event all updated together.
        if (AllianceDescriptionInputText.label.text != AllianceDescriptionInputText.defaultText)
        {
            _allianceDescription = AllianceDescriptionInputText.label.text;
            AllianceDescriptionInputText.value = AllianceDescriptionInputText.label.text;
            AllianceDescriptionCharacterLimit.text = _allianceDescription.Length.ToString() + "/" + _configManager.allianceDescriptionCharacterLimit.ToString();

            if (null != _app)
            {
                _app.GetEventManager().TriggerEvent(new ObjectEvent(UpdateAllianceDescriptionEventName, _allianceDescription));
            }
        }
    }

    /// <summary>
    /// Broadcasts the toggle's current value and stores nothing, since creation reads
    /// AlliancePrivacy.value directly.
    /// </summary>
    public void OnChangePrivacy()
    {
        if (null != _app)
        {
            _app.GetEventManager().TriggerEvent(new ObjectEvent(UpdateAlliancePrivacyEventName, AlliancePrivacy.value));
        }
    }

    /// <summary>
    /// The length check here uses the label text, while the request sends the stored _allianceName.
    /// </summary>
    public void OnCheckNameClicked()
    {
        int lengthOfInput = AllianceNameInputText.label.text.Length;
        int allianceNameMinimum = _app.GetAllianceConfigManager().allianceNameCharacterMinimum;

        if (lengthOfInput < allianceNameMinimum)
        {
            Helpers.QueueBasicPopup(_loc.T("tf_too_short_alliance_name_title"), _loc.T("tf_too_short_alliance_name_desc", "minimumCharAllowed", allianceNameMinimum.ToString()), _loc.T("tf_continue"));
        }            
        else
        {
            // Sends the stored name for a server-side check.
            _controller.CheckAllianceName(_allianceName);
        }
    }

    /// <summary>
    /// Does nothing when "success" is empty. On failure, the "error" code picks one of two popups,
    /// and any other code shows nothing. On success, the same "error" key carries an info code, and
    /// only "NAME_CHECKED" shows the reserved-name popup.
    /// </summary>
    public void OnCheckNameSuccessCallBack(Json.Value result)
    {
        if (result["success"].IsEmpty == false)
        {
            bool success = result["success"].AsBoolean;
            if (!success)
            {
                string error = result["error"].AsString;
                if (error == "INVALID_ALLIANCE_NAME")
                {
                    Helpers.QueueBasicPopup(_loc.T("tf_invalid_alliance_name_title"), _loc.T("tf_invalid_alliance_name_desc"), _loc.T("tf_continue"));
                }
                else if (error == "UNAVAILABLE_ALLIANCE_NAME")
                {
                    Helpers.QueueBasicPopup(_loc.T("tf_unavailable_alliance_title"), _loc.T("tf_unavailable_alliance_desc"), _loc.T("tf_continue"));
                }
            }
            else
            {
                string info = result["error"].AsString;

                if (info == "NAME_CHECKED")
                {
                    Helpers.QueueBasicPopup(_loc.T("tf_alliance_name_reserved_title"), _loc.T("tf_alliance_name_reserved_desc"), _loc.T("tf_continue"));
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame and only changes the button state when it differs from the target. For
    /// example, with a minimum of 3, "ab" disables the button and "abc" enables it.
    /// </summary>
    private void Update()
    {        
        int lengthOfInput = _allianceName.Length;
        int allianceNameMinimum = _app.GetAllianceConfigManager().allianceNameCharacterMinimum;
        if (lengthOfInput >= allianceNameMinimum)
        {
            if (CreateAllianceButton.IsEnableState() == false)
            {
                CreateAllianceButton.SetEnableState(true, false);
            }
        }
        else
        {
            if (CreateAllianceButton.IsEnableState() == true)
            {
                CreateAllianceButton.SetEnableState(false, false);
            }
        }
    }    

    public void OnCreateAllianceClicked()
    {
        // Blocks a second request while one is awaiting its result event.
        if (_creationInProgress)
        {
            return;
        }

        // Rechecks the stored name length and shows the same too-short popup as the name check.
        int lengthOfInput = _allianceName.Length;
        int allianceNameMinimum = _app.GetAllianceConfigManager().allianceNameCharacterMinimum;

        if (lengthOfInput < allianceNameMinimum)
        {
            Helpers.QueueBasicPopup(_loc.T("tf_too_short_alliance_name_title"), _loc.T("tf_too_short_alliance_name_desc", "minimumCharAllowed", allianceNameMinimum.ToString()), _loc.T("tf_continue"));
        }            
        else
        {
            // The currency check is skipped when there is no profile, so the confirm popup still
            // appears.
            Profile profile = _app.GetProfile();
            if (null != profile)
            {
                Currency allianceCurrency = _configManager.GetAllianceCurrency();
                if (!profile.HasEnoughCurrency(allianceCurrency.Type, allianceCurrency.Value))
                {
                    // The popup names the currency and the required amount, and the method returns
                    // before any confirm popup.
                    Helpers.QueueBasicPopup(_loc.T("tf_insufficient_currency_title", "0", _loc.T("tf_currency_" + allianceCurrency.Type)), _loc.T("tf_insufficient_currency_body", "0", allianceCurrency.Value.ToString(), "1", _loc.T("tf_currency_" + allianceCurrency.Type)));
                    return;
                }
            }
            
            // Confirm leads to OnCreateAlliance; cancel only closes the popup.
            Helpers.QueueConfirmPopup(_loc.T("tf_confirm_create_alliance_title"), _loc.T("tf_confirm_create_alliance_desc", "allianceName", _allianceName), OnCreateAlliance, _loc.T("tf_continue"), (PopupBehaviour _popup) =>
            {
                _popup.Close();
            }
            , _loc.T("tf_cancel"), false, true, 50);
        }
    }

    /// <summary>
    /// Closes the popup, sets the flag and sends the request only when a controller exists;
    /// otherwise the popup stays open and no flag is set.
    /// </summary>
    public void OnCreateAlliance(PopupBehaviour popup)
    {
        if (null != _controller)
        {
            popup.Close();
            _creationInProgress = true;
            _controller.CreateAlliance(_allianceEmblem, _allianceName, _allianceDescription, AlliancePrivacy.value);
        }
    }

    /// <summary>
    /// Clears the flag; on confirm, opens the alliance tab and removes the last NotInAllianceHub
    /// UI. The result data passed in is not read.
    /// </summary>
    public void OnCreateAllianceCallBack(AllianceUserData result)
    {
        _creationInProgress = false;
        Helpers.QueueConfirmPopup(_loc.T("tf_alliance_creation_success_title"), _loc.T("tf_alliance_creation_success_desc", "allianceName", _allianceName), (PopupBehaviour _popup) =>
        {
            _popup.Close();

            AllianceHub.Show(BaseAllianceHUB.AllianceTabType.Alliance);

            if (null != _app)
            {
                _app.GetUIManager().KillLastUI(NotInAllianceHub.UIKey);
            }
            
        }, _loc.T("tf_continue"));
    }

    /// <summary>
    /// For an invalid description or name, the server's Hashed text replaces the label, and the
    /// change handler is rerun so the stored value, counter and event follow it. Unknown codes are
    /// shown as the raw popup body.
    /// </summary>
    public void OnCreateAllianceFailCallback(AllianceCreateFailData data)
    {
        _creationInProgress = false;
        string info = data.Error;

        if (info == "INVALID_ALLIANCE_DESCRIPTION")
        {
            AllianceDescriptionInputText.label.text = data.Hashed;
            OnChangeInputAllianceDescription();

            Helpers.QueueBasicPopup(_loc.T("tf_invalid_alliance_desc_title"), _loc.T("tf_invalid_alliance_desc_desc"), _loc.T("tf_continue"));
        }
        else if (info == "INVALID_ALLIANCE_NAME")
        {
            AllianceNameInputText.label.text = data.Hashed;
            OnChangeInputAllianceName();

            Helpers.QueueBasicPopup(_loc.T("tf_invalid_alliance_name_title"), _loc.T("tf_invalid_alliance_name_desc"), _loc.T("tf_continue"));
        }
        else if (info == "UNAVAILABLE_ALLIANCE_NAME")
        {
            Helpers.QueueBasicPopup(_loc.T("tf_unavailable_alliance_title"), _loc.T("tf_unavailable_alliance_desc"), _loc.T("tf_continue"));
        }
        else if (info == "PLAYER_HAS_REQUEST")
        {
            Helpers.QueueBasicPopup(_loc.T("tf_player_cannot_create_alliance"), _loc.T("tf_user_already_made_request"), _loc.T("tf_continue"));
        }
        else
        {
            Helpers.QueueBasicPopup(_loc.T("tf_alliance_error_title"), info, _loc.T("tf_continue"));
        }
    }

    public void OnInformationButtonClicked()
    {
        Helpers.QueueBasicPopup(_loc.T("tf_alliance_creation_info_title"), _loc.T("tf_alliance_creation_info_desc"), _loc.T("tf_continue"));
    }

    /// <summary>
    /// Opens the alliance tab only on a successful reply, and only when the cached user data
    /// already carries an alliance id.
    /// </summary>
    public void OnAllianceUserCallback(Json.Value result)
    {
        if (result["success"].AsBoolean)
        {
            AllianceUserData allianceUserData = _app.GetAllianceController().GetAllianceCacheProfile().UserData;
            if (string.IsNullOrEmpty(allianceUserData.allianceId) == false)
            {
                AllianceHub.Show(BaseAllianceHUB.AllianceTabType.Alliance);
            }
        }
    }
    
    /// <summary>
    /// Opens the picker on the current Symbol image; the chosen name comes back through SetEmblem.
    /// </summary>
    public void OnEmblemPickerClick()
    {
        AllianceEmblemPickerPopupHub.Show(_app, _allianceEmblem.GetEmblemImage(AllianceEmblemIconType.Symbol), SetEmblem);
    }

    /// <summary>
    /// Edits the shared emblem data in place, refreshes the preview if one was created, and
    /// broadcasts the emblem object itself.
    /// </summary>
    public void SetEmblem(string emblemName)
    {
        _allianceEmblem.SetEmblemImage(AllianceEmblemIconType.Symbol, emblemName);

        if (null != _icon)
        {
            _icon.UpdateTexture(_allianceEmblem, EmblemTexture);
        }

        if (null != _app)
        {
            _app.GetEventManager().TriggerEvent(new ObjectEvent(UpdateAllianceEmblemEventName, _allianceEmblem));
        }
    }

    /// <summary>
    /// Dispatches the two subscribed events by name. Each payload is cast with as, so a payload of
    /// the wrong type reaches the handler as null. The method returns false in every case.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName().Equals(AllianceController.AllianceCreatedEventName))
        {
            OnCreateAllianceCallBack(evt.GetData() as AllianceUserData);
        }
        else if (evt.GetName().Equals(AllianceController.AllianceCreateFailEventName))
        {
            OnCreateAllianceFailCallback(evt.GetData() as AllianceCreateFailData);
        }
        return false;
    }
}
