/*
 * Runs a popup for logging in to or signing up for a WBID account. Show queues the popup. On
 * entry, the inputs get localized placeholders and defaults, and the login panel appears at once.
 * Login and sign-up validate the form in order and show an error popup on the first failure.
 * Otherwise they switch to the loading panel and pass the data to the profile's DORMEDOR call.
 * That call's callbacks show a result popup, or return to the form on failure. Three toggles act
 * as panels, and exactly one is on.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using TELNOREN;

public class WBIDUIController : PopupBehaviour
{
    public static readonly string UIKey = "wbid";

    public UIInput loginEmail = null;
    public UIInput loginPassword = null;
    public UIToggle loginEmailOptIn = null;

    public UIInput newAccountEmail = null;
    public UIInput newAccountPassworld = null;
    public UIInput newAccountReenteredPassword = null;
    public UIInput newAccountAge = null;
    public UIToggle newAccountShowPassword = null;
    public UIToggle newAccountAgreeTerms = null;
    public UIToggle newAccountEmailOptIn = null;

    public UIToggle loginContainerToggle = null;
    public UIToggle signUpContainerToggle = null;
    public UIToggle loadingContainerToggle = null;

    public UIInput loginAccountAge = null;
    public UIButton signUpButton = null;

    /// <summary>
    /// Chooses which panel is shown; None is used only so that OnEnter can force the first switch.
    /// </summary>
    private enum WBIDUIState
    {
        None,
        Login,
        SignUp,
        Loading
    }

    private RalveRen _app = null;
    private WBIDUIState _currentState = WBIDUIState.None;
    private Data _data = null;

    private class Data : IPopupData
    {
        public Data(int importance)
        {
            Importance = importance;
        }

        public int Importance { get; private set; }
    }

    /// <summary>
    /// Queues the popup on layer 150 with the given importance and passes onClosed and the group
    /// identifier to the popup manager.
    /// </summary>
    public static void Show(int importance = 99999, string uiGroupIdentifier = null, System.Action onClosed = null)
    {
        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, new Data(importance), 150, importance, onClosed, false, uiGroupIdentifier);
    }

    /// <summary>
    /// Keeps the data so that QueuePopup can read Importance; Setup must run before any result or
    /// error popup is shown.
    /// </summary>
    protected override void Setup(IPopupData data, bool permanent)
    {
        _data = data as Data;
    }

    protected override void OnEnter(int direction, object param)
    {
        base.OnEnter(direction, param);

        _app = RalveRen.Instance;

        LocalizationManager loc = _app.GetLocalizationManager();
        loginEmail.defaultText = loc.T("options_wbid_enter_email");
        loginPassword.defaultText = loc.T("options_wbid_enter_password");
        loginEmailOptIn.value = true;

        newAccountEmail.defaultText = loc.T("options_wbid_enter_email");
        newAccountPassworld.defaultText = loc.T("options_wbid_enter_password");
        newAccountReenteredPassword.defaultText = loc.T("options_wbid_confirm_password");
        newAccountAge.defaultText = string.Empty;
        newAccountAge.value = string.Empty;
        newAccountAgreeTerms.value = false;
        newAccountEmailOptIn.value = true;
        // Applies the unchecked terms box to the sign-up button, leaving it greyed and not
        // clickable.
        OnTermsChanged();

        // Resetting to None makes SwitchToState see a change even if the popup last closed in
        // Login; force skips the tween.
        _currentState = WBIDUIState.None;
        SwitchToState(WBIDUIState.Login, true);
    }

    protected override void OnExit(int direction)
    {
        base.OnExit(direction);
        _app = null;
    }

    /// <summary>
    /// From sign-up this returns to the login panel; from login or loading it closes. The success
    /// popups call this when they close, while the state is still Loading, so the whole popup
    /// closes.
    /// </summary>
    public void OnCloseClicked()
    {
        if (_currentState == WBIDUIState.SignUp)
            SwitchToState(WBIDUIState.Login);
        else
            Close();
    }

    public override void OnBack()
    {
        OnCloseClicked();
    }

    public void OnLoginClicked()
    {
        LocalizationManager loc = _app.GetLocalizationManager();

        string email = loginEmail.value;
        string password = loginPassword.value;
        bool optIn = loginEmailOptIn.value;
        string age = loginAccountAge.value;
        int ageValue = 0;

        // The checks run email, then password, then age, and only the first failure is reported.
        if (!Helpers.IsValidEmail(email))
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_invalid_email"));
            return;
        }

        if (!IsValidPassword(password))
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_invalid_password"));
            return;
        }

        if (!IsValidAge(age, out ageValue))
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_invalid_age"));
            return;
        }

        SwitchToState(WBIDUIState.Loading);

        DORMEDORLoginInfo info = new DORMEDORLoginInfo()
        {
            email = email,
            password = password,
            optIn = optIn,
            ageIn = ageValue
        };
        _app.GetProfile().PerformDORMEDORLogin(info, OnLoginSuccess, OnLoginFail);
    }

    public void OnCreateAccountClicked()
    {
        SwitchToState(WBIDUIState.SignUp);
    }

    public void OnSignUpClicked()
    {
        LocalizationManager loc = _app.GetLocalizationManager();

        string email = newAccountEmail.value;
        string password = newAccountPassworld.value;
        string confirmPassword = newAccountReenteredPassword.value;
        string age = newAccountAge.value;
        int ageValue = 0;
        bool agreeTerms = newAccountAgreeTerms.value;
        bool optIn = newAccountEmailOptIn.value;

        // Returns with no message if the terms are not accepted; OnTermsChanged also makes the
        // button unclickable in that case.
        if (!agreeTerms) {
            return;
        }

        if (!Helpers.IsValidEmail(email))
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_invalid_email"));
            return;
        }

        if (!IsValidPassword(password))
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_invalid_password"));
            return;
        }

        // Compared only after the first password passes its own rules, so a short mismatched pair
        // reports the invalid-password error.
        if (password != confirmPassword)
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_passwords_dont_match"));
            return;
        }

        if (!IsValidAge(age, out ageValue))
        {
            QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_invalid_age"));
            return;
        }

        SwitchToState(WBIDUIState.Loading);

        DORMEDORSignUpInfo info = new DORMEDORSignUpInfo()
        {
            email = email,
            password = password,
            optIn = optIn,
            age = ageValue
        };
        _app.GetProfile().PerformDORMEDORSignUp(info, OnSignUpSuccess, OnSignUpFail);
    }

    public void OnTermsChanged()
    {
        UISprite sprite = signUpButton.GetComponent<UISprite>();
        sprite.Desaturated = !newAccountAgreeTerms.value;
        signUpButton.isClickEnabled = newAccountAgreeTerms.value;
    }

    public void OnShowPasswordChanged()
    {
        bool showPassword = newAccountShowPassword.value;
        UIInput.InputType inputType = showPassword ? UIInput.InputType.Standard : UIInput.InputType.Password;
        newAccountPassworld.inputType = inputType;
        newAccountReenteredPassword.inputType = inputType;

        newAccountPassworld.UpdateLabel();
        newAccountReenteredPassword.UpdateLabel();
    }

    /// <summary>
    /// Does nothing if the state is already current, so the toggles keep their values. With force,
    /// the panels change without tweening. Exactly one toggle ends up on.
    /// </summary>
    private void SwitchToState(WBIDUIState state, bool force = false)
    {
        if (_currentState != state)
        {
            _currentState = state;

            loginContainerToggle.instantTween = force;
            signUpContainerToggle.instantTween = force;
            loadingContainerToggle.instantTween = force;

            loginContainerToggle.value = _currentState == WBIDUIState.Login;
            signUpContainerToggle.value = _currentState == WBIDUIState.SignUp;
            loadingContainerToggle.value = _currentState == WBIDUIState.Loading;
        }
    }

    /// <summary>
    /// Needs 6 to 32 characters with at least one ASCII letter and one digit. For example, "abc123"
    /// passes, while "abcdef" and "12345678" fail. A null or empty password fails before the length
    /// check.
    /// </summary>
    private bool IsValidPassword(string password)
    {
        bool success = false;

        if (!string.IsNullOrEmpty(password))
        {
            if (password.Length >= 6 && password.Length <= 32)
            {
                if (Regex.IsMatch(password, @"[a-zA-Z]+"))
                {
                    success = Regex.IsMatch(password, @"[0-9]+");
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Accepts only a positive integer. "25" gives true with 25, while "0", "-5", "abc" and empty
    /// give false. On false, ageValue may still hold the parsed number, such as -5.
    /// </summary>
    private bool IsValidAge(string age, out int ageValue)
    {
        ageValue = 0;
        return !string.IsNullOrEmpty(age) && int.TryParse(age, out ageValue) && ageValue > 0;
    }

    private void OnLoginSuccess()
    {
        LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

        QueuePopup(loc.T("options_wbid"), loc.T("options_wbid_success_login"), OnCloseClicked);
    }

    /// <summary>
    /// Returns to the login panel before the error popup, so the form can be used once the popup
    /// closes.
    /// </summary>
    private void OnLoginFail()
    {
        SwitchToState(WBIDUIState.Login);

        LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

        QueuePopup(loc.T("options_wbid_error"), loc.T("options_wbid_error_login"));
    }

    private void OnSignUpSuccess()
    {
        LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

        QueuePopup(loc.T("options_wbid"), loc.T("options_wbid_success_signup"), OnCloseClicked);
    }

    private void QueuePopup (string title, string description, System.Action onClosed = null)
    {
        // Shows a basic popup on the confirmation layer, using this popup's importance plus one
        // and a fixed identifier.
        Helpers.QueueBasicPopup(title, description, null, onClosed, true, _data.Importance + 1, true, "wbiduiPopup", UILayerEnums.ConfirmationLayer);
    }

    private void OnSignUpFail(string error)
    {
        SwitchToState(WBIDUIState.SignUp);

        LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

        string errorString = loc.T("options_wbid_error_signup");

        // If the error text contains this already-exists exception name, the already-signed-up
        // message replaces the generic sign-up error.
        if (error.Contains("Turbine.AlreadyExistsException")) {
            errorString = loc.T("options_wbid_error_alreadysignup");
        }

        QueuePopup(loc.T("options_wbid_error"), errorString);
    }
}
