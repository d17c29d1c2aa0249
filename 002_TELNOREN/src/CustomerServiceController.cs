/*
 * Shows a customer-support form that collects a ticket type, an email and a description, turns
 * them and some device and region details into numeric string IDs, and sends them through the
 * profile's CustomerService call. Show queues the popup with a Data that carries its importance,
 * and Setup keeps it. OnEnter fills the dropdown, wires its change handler, prefills the email for
 * a logged-in profile, and starts the asynchronous load of the ID table into _paratureIDs.
 * OnSubmitClicked validates the input, gathers the IDs from the Get helpers and sends the request.
 * Success and failure each raise a message whose dismissal closes the form, and OnExit drops the
 * ID table so every entry loads it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomerServiceController : PopupBehaviour

{
    public UILabel TypeText;
    public UILabel EmailText;
    public UIInput EmailInputText;
    public UILabel DescriptionText;
    public UIInput DescriptionInputText;
    public UIPopupList DropdownList;
    private RalveRen _app;
    private Data _data;
    private Dictionary<string, string> _paratureIDs;

    /// <summary>
    /// Fallback IDs used when a lookup misses or gives an unusable value. The language default
    /// applies when the table is loaded but lacks the system language, the continent default when
    /// the result won't parse as an int, and the question-type default for dropdown index 4 or any
    /// unmatched index.
    /// </summary>
    protected readonly string _defaultParatureLanguage = "1289";
    protected readonly string _defaultParatureQuestionType = "632";
    protected readonly string _defaultParatureDevice = "1945";
    protected readonly string _defaultParatureSpecificDevice = "1795";
    protected readonly string _defaultParatureContinent = "1332";

    /// <summary>
    /// Question-type IDs are picked by dropdown index in GetQuestionTypeParatureID, so they must
    /// stay in step with the item order built in OnEnter.
    /// </summary>
    protected readonly string _paratureOptionFeedback = "1384";
    protected readonly string _paratureOptionBugReport = "635";
    protected readonly string _paratureOptionBilling = "1992";
    protected readonly string _paratureOptionLogin = "630";
    protected readonly string _paratureOptionGameplay = "633";
    protected readonly string _paratureOptionCheating = "1168";
    protected readonly string _paratureOptionIpad = "1776";
    protected readonly string _paratureOptionIpodTouch = "1777";
    protected readonly string _paratureOptionIphone = "621";
    protected readonly string _paratureOptionAndroid = "1552";
    protected readonly string _paratureOptionGooglePlay = "1964";

    public static readonly string UIKey = "customerservice";

    public static void Show(int importance, string uiGroupIdentifier = null)
    {
        // The importance travels in Data so that QueuePopup can pass Importance + 1 for any
        // message raised from this form.
        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, new Data(importance), 150, importance, null, false, uiGroupIdentifier, false);
    }

    protected override void Setup(IPopupData data, bool permanent)
    {
        // The cast leaves _data null for any other IPopupData type, and QueuePopup reads
        // _data.Importance.
        _data = data as Data;
    }

    protected override void OnEnter(int direction, object param)
    {
        base.OnEnter(direction, param);

        _app = RalveRen.Instance;
        // OnDropDownChanged copies the chosen item into TypeText.
        EventDelegate.Add(DropdownList.onChange, new EventDelegate.Callback(this.OnDropDownChanged));

        // The order here is what GetQuestionTypeParatureID switches on: 0 login, 1 billing, 2
        // gameplay, 3 cheating, 4 other (falls to the default), 5 bug, 6 feedback. Reordering this
        // list means updating that switch.
        DropdownList.items = new List<string> { _app.GetLocalizationManager().T("tf_customerservice_type_login"),
                                                _app.GetLocalizationManager().T("tf_customerservice_type_billing"),
                                                _app.GetLocalizationManager().T("tf_customerservice_type_gameplay"),
                                                _app.GetLocalizationManager().T("tf_customerservice_type_cheating"),
                                                _app.GetLocalizationManager().T("tf_customerservice_type_other"),
                                                _app.GetLocalizationManager().T("tf_customerservice_type_bug"), 
                                                _app.GetLocalizationManager().T("tf_customerservice_type_feedback"),  };

        // The ID table arrives asynchronously, so a submit made before it loads leaves
        // _paratureIDs null. The language lookup then returns an empty string, and the continent
        // lookup keeps the raw continent value.
        _app.GetDataManager().LoadAssetAsync<TextAsset>(Files.ParatureIDs, (AssetHandle<TextAsset> h, object parameter) =>
        {


            // The asset is expected to be a JSON array of objects, each with "Key" and "Value"
            // string fields.
            Json.Value v = Json.Parser.Parse(h.asset.text);
            _paratureIDs = new Dictionary<string, string>();

            // One ParatureId is reused for every element. Parse overwrites both properties before
            // each Add, and a Key seen twice makes Dictionary.Add throw, which ends the loop
            // early.
            ParatureId paratureID = new ParatureId();
            v.ForeachArray(delegate(int i, Json.Value val)
            {

                paratureID.Parse(val);
                _paratureIDs.Add(paratureID.Key, paratureID.Value);
            });
            paratureID = null;
        }, null, false, false);

        // Placeholders come from the labels' current text passed through T. The description check
        // in OnSubmitClicked rejects text equal to this placeholder, so an untouched field can't
        // be sent.
        DescriptionInputText.defaultText = _app.GetLocalizationManager().T(DescriptionText.text);
        EmailInputText.defaultText = _app.GetLocalizationManager().T(EmailText.text);

        var profileData = _app.GetProfile().ProfileData;

        // Without a logged-in profile, EmailText keeps whatever it already shows, and that text
        // must still pass IsValidEmail on submit.
        if (profileData != null && profileData.IsWBIDLoggedIn)
        {
            EmailText.text = profileData.WBIDEmail;
        }
    }

    protected override void OnExit(int direction)
    {
        base.OnExit(direction);
        // Clearing and nulling means that lookups made after leaving, or before the next load
        // finishes, use the fallback paths.
        if (_paratureIDs != null)
        {
            _paratureIDs.Clear();
        }
        _paratureIDs = null;
    }

    public void OnBackClicked()
    {
        this.Close();
    }

    public void OnDropDownChanged()
    {
        // Only the label is updated here. The question ID is read from DropdownList.value at
        // submit time, not from TypeText.
        TypeText.text = this.DropdownList.value;        
    }

    private string GetLanguageParatureID()
    {

        string paratureID = string.Empty;

             // The key is the name of Unity's SystemLanguage enum value, for example "English".
             // When the table is loaded and has no such key, the default language ID is used.
             if (_paratureIDs != null && !_paratureIDs.TryGetValue(Application.systemLanguage.ToString(), out paratureID))
            {
                paratureID = _defaultParatureLanguage;
            }


        return paratureID;
    }

    private string GetQuestionTypeParatureID()
    {
        string paratureID = string.Empty;

        // IndexOf gives -1 when the value isn't in the list, for example when nothing has been
        // chosen, and that falls to the default just as index 4 does.
        switch (DropdownList.items.IndexOf(DropdownList.value))
        {
            case 6: paratureID = _paratureOptionFeedback; break;
            case 5: paratureID = _paratureOptionBugReport; break;
            case 1: paratureID = _paratureOptionBilling; break;
            case 0: paratureID = _paratureOptionLogin; break;
            case 2: paratureID = _paratureOptionGameplay; break;
            case 3: paratureID = _paratureOptionCheating; break;
            default: paratureID = _defaultParatureQuestionType; break;
        }

        return paratureID;
    }

    private string GetDeviceParatureID()
    {
        string paratureID = _defaultParatureDevice;

        paratureID = _paratureOptionAndroid;

        return paratureID;
    }

    private string GetContinentParatureID()
    {
        string paratureID = _defaultParatureContinent;
        // The utility's result is first used as a key into the table. A mapped value replaces it,
        // and otherwise the raw value goes on to the int check below.
        paratureID = Xenon.TELNORENUtilities.GetUserContinent();

        string resultString = null;
        if (_paratureIDs != null) _paratureIDs.TryGetValue(paratureID, out resultString);
        if (resultString != null)
        {
            paratureID = resultString;
        }

        // Only values that parse as an int are returned. For example, a continent name with no
        // entry in the table fails TryParse, gets logged, and is replaced by
        // _defaultParatureContinent.
        int output = 0;
        if (!int.TryParse(paratureID, out output))
        {
            LoggingManager.LogError("CustomerServiceController: Return an invalid Continent " + paratureID);
            paratureID = _defaultParatureContinent;
        }

        

        return paratureID;
    }

    private string GetSpecificDeviceParatureID()  
    {

        string paratureID = _defaultParatureSpecificDevice;

        paratureID = _paratureOptionGooglePlay;

        return paratureID;
    }
    private string GetDeviceVariantParature()
    {
        string paratureID = string.Empty;

        // Builds free text of the form "DeviceModel: X CodeName: Y Bundles: Z" from the device
        // model, code name and saved bundle type.
        paratureID = "DeviceModel: " + SystemInfo.deviceModel + " CodeName: " + Xenon.TELNORENUtilities.GetDeviceCodeName() + " Bundles: "+ Platforms.SavedBundleType;

        return paratureID;
    }

    private void QueuePopup(string title, string description, System.Action onClosed = null)
    {
        // Messages use this popup's importance plus one and the "watchtowerPopupSequence" group.
        Helpers.QueueBasicPopup(title, description, null, onClosed, true, _data.Importance + 1, true, "watchtowerPopupSequence");
    }

    public void OnSubmitClicked()
    {
        //basic parature validation
        if(!Helpers.IsValidEmail(EmailText.text))
        {
            LocalizationManager lm = _app.GetLocalizationManager();
            QueuePopup(lm.T("tf_customerservice_error"), lm.T("tf_customerservice_error_invalid_email"));
            return;
        }

        // The IDs are gathered only after the email passes. None of these calls changes state, so
        // their order doesn't matter.
        string language = GetLanguageParatureID();
        string question = GetQuestionTypeParatureID();
        string device = GetDeviceParatureID();
        string specificDevice = GetSpecificDeviceParatureID();
        string login = "DCL API Ticket";
        string continent = GetContinentParatureID();
        string deviceVariant = GetDeviceVariantParature();

        // The description must be non-empty and differ from the placeholder set in OnEnter.
        // Otherwise an error message is shown and nothing is sent.
        if (string.IsNullOrEmpty(DescriptionText.text) || string.IsNullOrEmpty(login) || string.Compare(DescriptionText.text, DescriptionInputText.defaultText) == 0)
        {
            LocalizationManager lm = _app.GetLocalizationManager();
            QueuePopup(lm.T("tf_customerservice_error"), lm.T("tf_customerservice_error_invalid_description"));
            return;
        }

        string alvitiaID = _app.GetAlvitiaNet().TransactionEngine.Identity.AccountId;

        _app.GetProfile().CustomerService(language, device, specificDevice, deviceVariant, continent, question, login, DescriptionText.text, EmailText.text, alvitiaID, (resp) =>
        {
            // Success is judged only by whether the response's "error" field is null. Any other
            // value counts as failure and its text is logged.
            if (resp["error"].IsNull)
            {
                OnCustomerSupportSendSuccess(resp);
            }
            else
            {
                OnCustomerSupportSendFail(resp);
                LoggingManager.LogWarning("Parature failed :" + resp["error"].AsString);
            }
        },
        null);        
    }

    private void OnCustomerSupportSendSuccess(Json.Value obj)
    {
        LocalizationManager lm = _app.GetLocalizationManager();
        // Both outcome messages pass OnBackClicked as their close callback, so dismissing either
        // one closes the form too.
        QueuePopup(lm.T("tf_customerservice_success"), lm.T("tf_customerservice_success_send"), OnBackClicked);
    }

    private void OnCustomerSupportSendFail(Json.Value obj)
    {
        LocalizationManager lm = _app.GetLocalizationManager();
        QueuePopup(lm.T("tf_customerservice_error"), lm.T("tf_customerservice_error_send"), OnBackClicked);
    }

    /// <summary>
    /// Carries only the importance from Show through to Setup.
    /// </summary>
    private class Data : IPopupData
    {
        public Data(int importance)
        {
            this.Importance = importance;
        }

        public int Importance { get; private set; }
    }

    /// <summary>
    /// One entry of the ID table, filled by Parse from a JSON object's "Key" and "Value" fields.
    /// </summary>
    public class ParatureId
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public void Parse(Json.Value v)
        {
            Key = v["Key"].AsString;
            Value = v["Value"].AsString;


        }
    }
}
