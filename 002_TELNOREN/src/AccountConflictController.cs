/*
 * Shows a popup that lets the player choose between a local and a remote profile when a sign-in
 * conflicts with an existing account. ShowPopup packs the auth type, both profile payloads and two
 * callbacks into an AccountConflictData and passes it to the UI manager as the layer parameter.
 * OnEnter reads that parameter back, fills the localised texts and both profile panels, and
 * registers a multi-device resolve handler. Each button runs its callback at most once and then
 * closes the popup, and OnExit drops the data.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

/// <summary>
/// Carries everything the popup needs from ShowPopup to OnEnter; the button handlers clear each
/// callback after its first use.
/// </summary>
public sealed class AccountConflictData
{
  public Action LocalProfileCallback;
  public Action RemoteProfileCallback;
  public Value LocalProfileData;
  public Value RemoteProfileData;
  public string AuthType;
}

public class AccountConflictController : UIElement
{
  public static readonly string AccountConflictResolvedEventName = "AccountConflitResolved";

  public static readonly string AuthTypeGooglePlay = "GooglePlay";

  public static readonly string AuthTypeDefault = "Default";

  public static readonly string UIKey = "accountconflict";

  public UILabel title;

  public UILabel description;

  public UILabel localProfileButtonText;

  public UILabel remoteProfileButtonText;

  public AccountConflictProfileElement localProfileInfo;

  public AccountConflictProfileElement remoteProfileInfo;

  private AccountConflictData _data;


  /// <summary>
  /// Does nothing when there is no app instance, so the caller gets no popup and neither callback
  /// ever runs.
  /// </summary>
  public static void ShowPopup(string authType, Value localProfileData, Value remoteProfileData, Action localProfileCallback, Action remoteProfileCallback)
  {
    RalveRen app = RalveRen.Instance;
    if (app != null)
    {
      AccountConflictData data = new AccountConflictData()
      {
        LocalProfileCallback = localProfileCallback,
        RemoteProfileCallback = remoteProfileCallback,
        LocalProfileData = localProfileData,
        RemoteProfileData = remoteProfileData,
        AuthType = authType
      };

      // We want the local player to have its loaded profile while the remote profile gets resolved.
      app.GetUIManager().ReplaceLayer(204, UIKey, data);
      app.GetUISoundManager().PlaySound("PopUp", 0f);
    }
  }

  protected override void OnEnter(int direction, object param)
  {
    // If param is not an AccountConflictData, _data becomes null and all of the setup below is
    // skipped, leaving labels and profile panels as they were.
    _data = param as AccountConflictData;

    RalveRen app = RalveRen.Instance;
    if (app != null && _data != null)
    {
      app.SetMultiDeviceResolveCallback(HandleMultiDeviceResolve);

      Dictionary<string, string> localisationKeyMap = new Dictionary<string, string>
      {
        { AuthTypeDefault, "tf_GooglePlay" }, { AuthTypeGooglePlay, "tf_GooglePlay" }
      };

      string authTypeLocalisationKey;
      // An auth type missing from the map falls back to the Default entry; both entries map to the
      // same localisation key.
      if (!localisationKeyMap.TryGetValue(_data.AuthType, out authTypeLocalisationKey))
      {
        authTypeLocalisationKey = localisationKeyMap[AuthTypeDefault];
      }

      LocalizationManager localisationManager = app.GetLocalizationManager();
      string authTypeLocalised = localisationManager.T(authTypeLocalisationKey);

      // The title, description and remote-button texts substitute the localised auth name into an
      // "auth" placeholder, while the local-button text takes no arguments.
      this.title.text = localisationManager.T("tf_Account_Conflict_Title", "auth", authTypeLocalised);
      this.description.text = localisationManager.T("tf_Account_Conflict_Desc", "auth", authTypeLocalised);
      this.localProfileButtonText.text = localisationManager.T("tf_Account_Conflict_SaveLocalProfile");
      this.remoteProfileButtonText.text = localisationManager.T("tf_Account_Conflict_LoadRemoteProfile", "auth", authTypeLocalised);

      ProtoDBManager protoDB = app.GetProtoDB();
      this.localProfileInfo.Setup(protoDB, _data.LocalProfileData, app.GetProgressionDataManager());
      this.remoteProfileInfo.Setup(protoDB, _data.RemoteProfileData, app.GetProgressionDataManager());
    }
  }

  protected override void OnExit(int direction)
  {
    _data = null;
  }

  public void OnLocalProfileButtonClick()
  {
    // The callback is read and cleared before it is invoked, so a second click, or a click made
    // while the callback runs, cannot run it again. This relies on OnEnter having set _data.
    if (_data.LocalProfileCallback != null)
    {
      Action callback = _data.LocalProfileCallback;
      _data.LocalProfileCallback = null;
      callback();
    }

    Close();
  }

  public void OnRemoteProfileButtonClick()
  {
    if (_data.RemoteProfileCallback != null)
    {
      Action callback = _data.RemoteProfileCallback;
      _data.RemoteProfileCallback = null;
      callback();
    }

    Close();
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    RalveRen app = RalveRen.Instance;
    if (app != null)
    {
      // Queues removal of this popup's game object from layer 204, the layer ShowPopup placed it
      // on.
      app.GetUIManager().QueueRemoveFromLayer(204, this.gameObject);
    }
  }

  private void HandleMultiDeviceResolve()
  {
    // When the multi device login resolves, announce that the conflict is resolved.
    RalveRen app = RalveRen.Instance;
    if (app != null)
    {
      // Announces the resolution with a queued event that has no payload; listeners match it by
      // the AccountConflictResolvedEventName string.
      app.GetEventManager().QueueEvent(new ObjectEvent(AccountConflictResolvedEventName, null));
    }
  }
}
