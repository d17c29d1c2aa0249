/*
 * Shows one alliance member as a row and offers rank actions on that member, based on the viewer's
 * own rank. Setup stores the member data, registers for promote and demote events and calls
 * Refresh. Refresh shows exactly one of three prefab layouts: leader, officer or member. The
 * button handlers open confirmation popups, and their confirm callbacks send the request to the
 * AllianceController. When a promote or demote event later names this row's user, the row shifts
 * its cached rank by one and redraws. Teardown must run before the row is destroyed so the event
 * manager drops its listener registrations.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceMemberEntryHub : MonoBehaviour, IEventListener
{
    public UILabel rank;
    public UILabel points;
    public UILabel lastPlayed;
    public UISprite bg;

    // member
    public UIWidget memberHeroPicker;
    public UILabel memberName;
    public UILabel memberLevel;
    public UIWidget memberContainer;

    // officer
    public UIWidget officerHeroPicker;
    public UILabel officerName;
    public UILabel officerLevel;
    public UIButton officerRemove;
    public UIWidget officerContainer;

    // leader
    public UIWidget leaderHeroPicker;
    public UILabel leaderName;
    public UILabel leaderLevel;
    public UIButton leaderRemove;
    public UIButton leaderPromoteDemote;
    public UISprite leaderPromoteDemoteIcon;
    public UIButton leaderTransfer;
    public UIWidget leaderContainer;

    private InspectTooltipHub _inspect;
    /// <summary>
    /// Chosen by SetupLeader from the member's rank, and read by OnPromoteDemote to decide which
    /// popup to open.
    /// </summary>
    private bool _isPromote = false;

    // Data
    private AllianceRank _userRank;
    private string _allianceId;
    private AllianceMemberData _data;
    private RalveRen _app;
    private EventManager _eventManager;

    /// <summary>
    /// The owning list matches this id against ids in remove events to find which row to delete.
    /// </summary>
    public string GetEntryId()
    {
        return _data.userId;
    }

    /// <summary>
    /// The caller supplies the viewer's rank, and it never changes on this row. Only the displayed
    /// member's rank changes, when events arrive. Each Setup call adds both listeners again, so
    /// each call needs a matching Teardown.
    /// </summary>
    public void Setup(AllianceMemberData data, AllianceRank userRank, string allianceId, InspectTooltipHub Inspect)
    {
        _allianceId = allianceId;
        _userRank = userRank;
        _data = data;
        _inspect = Inspect;

        _app = RalveRen.Instance;
        _eventManager = _app.GetEventManager();

        _eventManager.AddListener(this, AllianceController.OnPromoteMember);
        _eventManager.AddListener(this, AllianceController.OnDemoteMember);

        Refresh();
    }

    /// <summary>
    /// Promote and demote events reach every row that registered, so each row compares the event's
    /// user id with its own and ignores the others. A promote moves the rank one step up the enum,
    /// so Member + 1 is the next enum value. Refresh then picks a layout again, so a leader's
    /// button icon flips between promote and demote. The method returns false for every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name.Equals(AllianceController.OnPromoteMember))
        {
            string userId = (string)evt.GetData();
            if (_data.userId == userId)
            {
                _data.rank = _data.rank + 1;
                Refresh();
            }
        }

        if (name.Equals(AllianceController.OnDemoteMember))
        {
            string userId = (string)evt.GetData();
            if (_data.userId == userId)
            {
                _data.rank = _data.rank - 1;
                Refresh();
            }
        }

        return false;
    }

    /// <summary>
    /// Redraws the shared labels, then hides all three containers before enabling one. Without that
    /// reset, a rank change could leave two layouts visible at once.
    /// </summary>
    public void Refresh()
    {
        RalveRen app = RalveRen.Instance;
        ProtoDBManager protoDB = app.GetProtoDB();
        // Elapsed time between the server's current time and the member's last activity. It is
        // passed to the same formatter used for countdowns.
        long lastActiveTime = ServerTime.Now - _data.userData.lastActive;

        rank.text = _data.rank.ToString();

        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        string lastActivity = TimeHelpers.FormatTimeRemaining(localizationManager, lastActiveTime);
        lastPlayed.text = "Last Logged in " + lastActivity;

        string pointsValue = _data.userData.lifetimeContribution.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        points.text = pointsValue + "pts";

        // Only the local user's row gets the highlighted background. Other rows keep the sprite
        // the prefab already has.
        if (_data.userId == app.GetProfile().ID && bg != null)
        {
            bg.spriteName = "alliance_row_container_selected";
        }

        leaderContainer.gameObject.SetActive(false);
        officerContainer.gameObject.SetActive(false);
        memberContainer.gameObject.SetActive(false);

        // The branches are checked in order, and the first match wins. A member at the viewer's
        // own rank always gets the read-only member layout. A leader gets the leader controls on
        // everyone else. An officer gets the read-only layout for anyone at or above Officer in
        // the enum order, and the officer controls only for plain Members. A Member viewer always
        // gets the read-only layout. For any other combination, all three containers stay hidden.
        if (_userRank == _data.rank)
        {
            SetupMember(_data, protoDB);
        }
        else if (_userRank == AllianceRank.Leader)
        {
            SetupLeader(_data, protoDB);
        }
        else if (_userRank == AllianceRank.Officer && _data.rank >= AllianceRank.Officer)
        {
            SetupMember(_data, protoDB);
        }
        else if (_userRank == AllianceRank.Officer && _data.rank == AllianceRank.Member)
        {
            SetupOfficer(_data, protoDB);
        }
        else if (_userRank == AllianceRank.Member)
        {
            SetupMember(_data, protoDB);
        }
    }

    /// <summary>
    /// Officers get a demote icon and Members get a promote icon. For any other rank, _isPromote
    /// and the icon keep whatever values they already had.
    /// </summary>
    public void SetupLeader(AllianceMemberData data, ProtoDBManager protoDB)
    {
        if (data.rank == AllianceRank.Officer)
        {
            _isPromote = false;
            leaderPromoteDemoteIcon.spriteName = "icon_negative_versus";
        }
        else if (data.rank == AllianceRank.Member)
        {
            _isPromote = true;
            leaderPromoteDemoteIcon.spriteName = "icon_positive_versus";
        }

        leaderContainer.gameObject.SetActive(true);
        leaderName.text = data.userData.name;
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        // The localization key takes the pairs as name then value, so "value" is replaced by the
        // level. The level is formatted with the shared number format and the current culture.
        string levelString = localizationManager.T("tf_herolevel_levelbar", new string[] {"value", data.userData.level.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture)
        });
        leaderLevel.text = levelString;

        // Builds the hero portrait from the member's own character, at size 70, inside the
        // layout's picker widget. The officer and member layouts repeat this call.
        Helpers.AddCharacterUItoComponent(new List<CharacterInstance>() { data.userData.character }, protoDB, leaderHeroPicker, data.userData.character.ProtoID, data.userData.character.Rank, false, false, Helpers.ElementFragmentSize._70, false);
    }

    public void SetupOfficer(AllianceMemberData data, ProtoDBManager protoDB)
    {
        officerContainer.gameObject.SetActive(true);
        officerName.text = data.userData.name;
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        string levelString = localizationManager.T("tf_herolevel_levelbar", new string[] {"value", data.userData.level.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture)
        });
        officerLevel.text = levelString;

        Helpers.AddCharacterUItoComponent(new List<CharacterInstance>() { data.userData.character }, protoDB, officerHeroPicker, data.userData.character.ProtoID, data.userData.character.Rank, false, false, Helpers.ElementFragmentSize._70, false);
    }

    public void SetupMember(AllianceMemberData data, ProtoDBManager protoDB)
    {
        memberContainer.gameObject.SetActive(true);
        memberName.text = data.userData.name;
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        string levelString = localizationManager.T("tf_herolevel_levelbar", new string[] {"value", data.userData.level.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture)
        });
        memberLevel.text = levelString;

        Helpers.AddCharacterUItoComponent(new List<CharacterInstance>() { data.userData.character }, protoDB, memberHeroPicker, data.userData.character.ProtoID, data.userData.character.Rank, false, false, Helpers.ElementFragmentSize._70, false);
    }

    /// <summary>
    /// Picks the promote or demote popup from the flag that SetupLeader last set. Both popups use
    /// the same priority and both allow double clicks. They share OnCancel, which only closes the
    /// popup.
    /// </summary>
    public void OnPromoteDemote()
    {
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        if (_isPromote)
        {
            Helpers.QueueConfirmPopup(

                localizationManager.T("tf_alliance_promote_title")/* PopupTitle*/,
                localizationManager.T("tf_alliance_promote_des")/* PopupDescription */,
                OnPromoteConfirm/* ConfirmAction */,
                localizationManager.T("tf_continue")/* ConfirmText */,
                OnCancel/* CancelAction */,
                localizationManager.T("tf_cancel")/* CancelText */,
                false/* CoverTopBar */,
                true/* AllowDoubleClick */,
                50/* Priority */,
                null/* icon */,
                null/* iconSpritename */
            );
        }
        else
        {
            Helpers.QueueConfirmPopup(

                localizationManager.T("tf_alliance_demote_title")/* PopupTitle*/,
                localizationManager.T("tf_alliance_demote_des")/* PopupDescription */,
                OnDemoteConfirm/* ConfirmAction */,
                localizationManager.T("tf_continue")/* ConfirmText */,
                OnCancel/* CancelAction */,
                localizationManager.T("tf_cancel")/* CancelText */,
                false/* CoverTopBar */,
                true/* AllowDoubleClick */,
                50/* Priority */,
                null/* icon */,
                null/* iconSpritename */
            );
        }
    }

    public void OnLeaderTransfer()
    {
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        Helpers.QueueConfirmPopup(

                localizationManager.T("tf_alliance_transfer_title")/* PopupTitle*/,
                localizationManager.T("tf_alliance_transfer_des")/* PopupDescription */,
            OnTransferConfirm/* ConfirmAction */,
            localizationManager.T("tf_continue")/* ConfirmText */,
            OnCancel/* CancelAction */,
            localizationManager.T("tf_cancel")/* CancelText */,
            false/* CoverTopBar */,
            true/* AllowDoubleClick */,
            50/* Priority */,
            null/* icon */,
            null/* iconSpritename */
        );
    }

    /// <summary>
    /// The popup is closed before the request is sent. This row updates only later, when an
    /// OnPromoteMember event carries its user id.
    /// </summary>
    public void OnPromoteConfirm(PopupBehaviour popup)
    {
        popup.Close();
        AllianceController AllianceController = RalveRen.Instance.GetAllianceController();
        AllianceController.PromoteMember(_allianceId, _data.userId);
    }

    public void OnDemoteConfirm(PopupBehaviour popup)
    {
        popup.Close();
        AllianceController AllianceController = RalveRen.Instance.GetAllianceController();
        AllianceController.DemoteMember(_allianceId, _data.userId);
    }

    /// <summary>
    /// The transfer is sent with the stored alliance id and this row's user id. The member list
    /// refreshes itself when a transfer event arrives.
    /// </summary>
    public void OnTransferConfirm(PopupBehaviour popup)
    {
        popup.Close();
        AllianceController AllianceController = RalveRen.Instance.GetAllianceController();
        AllianceController.TransferLeadership(_allianceId, _data.userId);
    }

    public void OnRemove()
    {
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        Helpers.QueueConfirmPopup(

            localizationManager.T("tf_alliance_remove_title")/* PopupTitle*/,
            localizationManager.T("tf_alliance_remove_des")/* PopupDescription */,
            OnRemoveConfirm/* ConfirmAction */,
            localizationManager.T("tf_continue")/* ConfirmText */,
            OnCancel/* CancelAction */,
            localizationManager.T("tf_cancel")/* CancelText */,
            false/* CoverTopBar */,
            true/* AllowDoubleClick */,
            50/* Priority */,
            null/* icon */,
            null/* iconSpritename */
        );
    }

    public void OnCancel(PopupBehaviour popup)
    {
        popup.Close();
    }

    /// <summary>
    /// Removal goes through the controller. The row itself is destroyed by the owning list when it
    /// receives the remove event for this user id.
    /// </summary>
    public void OnRemoveConfirm(PopupBehaviour popup)
    {
        popup.Close();
        AllianceController AllianceController = RalveRen.Instance.GetAllianceController();
        AllianceController.RemoveMember(_allianceId, _data.userId);
    }

    public void OnInspect()
    {
    }

    /// <summary>
    /// Calling this before Setup, or a second time, skips the detach because _eventManager is null.
    /// Clearing _data means any GetEntryId or Refresh call after this would have no member data to
    /// read.
    /// </summary>
    public void Teardown()
    {
        if (_eventManager != null)
        {
            _eventManager.DetachListener(this, AllianceController.OnPromoteMember);
            _eventManager.DetachListener(this, AllianceController.OnDemoteMember);
        }

        _app = null;
        _eventManager = null;
        _data = null;
    }

    #region Inspect Profile

    /// <summary>
    /// Fills the shared tooltip with this row's member, and passes InspectPlayer as the action the
    /// tooltip runs.
    /// </summary>
    public void InspectPlayerTooltip()
    {
        _inspect.Setup(_data.userData.name, _data.userId, "alliance_member_inspect", new System.Action(InspectPlayer));
    }

    /// <summary>
    /// Asks the profile controller to load the member's profile. OpenProfile receives the result
    /// and opens the team inspect screen.
    /// </summary>
    public void InspectPlayer()
    {
        RalveRen app = RalveRen.Instance;
        IProfileController profileController = app.GetProfile();
        profileController.PerformInspectProfile(_data.userId, OpenProfile);
    }

    private void OpenProfile(IProfile profile)
    {
        RalveRen app = RalveRen.Instance;
        HeroLibraryUIController uiController = app.GetHeroLibraryUIController();
        uiController.ShowSuperTeamInspect(profile);
    }

    #endregion
}
