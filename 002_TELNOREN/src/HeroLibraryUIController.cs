/*
 * Holds the state shared by the hero library screens: the inspected profile, the committed search
 * text and the damage-type filter. From that state it produces the IDs and owned heroes to
 * display. Setup must run first, since _app and _loc are read throughout. Setup also subscribes to
 * the watchtower-created event, which clears SearchString. A profile other than the player's own
 * is torn down when it is replaced or on Teardown.
 */
using System;
using System.Collections.Generic;

public class HeroLibraryUIController : IEventListener
{
	private RalveRen _app;

	private LocalizationManager _loc;

	private IProfile _currentProfileInspecting;

	public int CurrentTeamInspecting { get; set; }

	/// <summary>
	/// A null stored profile falls back to the app's profile, so IsMyProfileInspecting is true
	/// until another profile is set. The setter tears down the previous profile only when it is
	/// foreign and is being replaced by a different value. The check runs before the assignment, so
	/// it tests the old profile.
	/// </summary>
	public IProfile CurrentProfileInspecting
	{
		get
		{
			if (_currentProfileInspecting == null && _app != null)
			{
				return _app.GetProfile();
			}
			return _currentProfileInspecting;
		}
		set
		{
			if (_currentProfileInspecting != null && !IsMyProfileInspecting() && _currentProfileInspecting != value)
			{
				_currentProfileInspecting.Teardown();
			}
			_currentProfileInspecting = value;
		}
	}

	public void Setup(RalveRen app)
	{
		_app = app;
		_loc = _app.GetLocalizationManager();
		_app.GetEventManager().AddListener(this, WatchtowerUIController.WatchtowerUICreatedEvent);
	}

	public void Teardown()
	{
		if (_currentProfileInspecting != null && !IsMyProfileInspecting())
		{
			_currentProfileInspecting.Teardown();
		}
		_app.GetEventManager().DetachListener(this, WatchtowerUIController.WatchtowerUICreatedEvent);
	}

	/// <summary>
	/// Walks the owned characters backwards and keeps those that pass the search and damage
	/// filters. It then sorts them by power, which replaces the walk order.
	/// </summary>
	public List<CharacterInstance> GetHeroLibraryCharacterInstanceList()
	{
		List<CharacterInstance> source = CurrentProfileInspecting.CharacterManager.OwnedCharacters;
		List<CharacterInstance> toReturn = new List<CharacterInstance>();
		for (int count = source.Count - 1; count >= 0; count--)
		{
			CharacterInstance item = source[count];
			if (!IsFilteredHero(item))
			{
				toReturn.Add(item);
			}
		}
		toReturn.Sort(GenericHeroSelectorController.SortCharacterByPower);
		return toReturn;
	}

	public bool IsFilteredHero(CharacterInstance charInstance)
	{
		return IsFilteredHero(charInstance.GetPrototype());
	}

	/// <summary>
	/// Returns true when the hero should be hidden, and a null prototype is always hidden. A
	/// non-empty search must be a lower-cased substring of the localized name or subname, so "ar"
	/// keeps a name localized as "Arrow". When DamageTypeSorting is not the zero enum value, the
	/// hero's damageType must equal it.
	/// </summary>
	public bool IsFilteredHero(CharacterPrototype charProto)
	{
		if (charProto == null)
		{
			return true;
		}
		string characterName = _loc.T(charProto.name).ToLower();
		string subName = _loc.T(charProto.subname).ToLower();
		string context = (string.IsNullOrEmpty(SearchString) ? null : SearchString.ToLower());
		if (!string.IsNullOrEmpty(SearchString) && !characterName.Contains(context) && !subName.Contains(context))
		{
			return true;
		}
		if (DamageTypeSorting != 0 && charProto.damageType != DamageTypeSorting)
		{
			return true;
		}
		return false;
	}

	public string SearchString { get; set; }

	public BattleManager.DamageType DamageTypeSorting { get; set; }

	/// <summary>
	/// For the player's own profile, every ownable prototype ID is listed, so locked heroes appear
	/// too. For other profiles, only the IDs of owned characters are listed, in their stored order.
	/// </summary>
	public string[] GetAllDisplayCharacterId()
	{
		if (IsMyProfileInspecting())
		{
			return _app.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();
		}
		string[] characterProtos = new string[CurrentProfileInspecting.CharacterManager.OwnedCharacters.Count];
		List<CharacterInstance> characterInstances = CurrentProfileInspecting.CharacterManager.OwnedCharacters;
		for (int i = 0; i < CurrentProfileInspecting.CharacterManager.OwnedCharacters.Count; i++)
		{
			characterProtos[i] = characterInstances[i].ProtoID;
		}
		return characterProtos;
	}

	/// <summary>
	/// Unlocking is never offered on another player's profile.
	/// </summary>
	public bool CanUnlockCharacter(string protoID)
	{
		if (!IsMyProfileInspecting())
		{
			return false;
		}
		HeroRankUpController rankUpController = _app.GetHeroRankUpController();
		return rankUpController.CanUnlockCharacter(protoID, CurrentProfileInspecting);
	}

	public bool IsMyProfileInspecting()
	{
		// Compares the two interface references, which is reference equality against the app's
		// current profile.
		return CurrentProfileInspecting == _app.GetProfile();
	}

	public void SetProfileToInspect(IProfile profile)
	{
		CurrentProfileInspecting = profile;
	}

	public void ShowSuperTeamInspect(IProfile profile)
	{
		SetProfileToInspect(profile);
		RalveRen.Instance.GetUIManager().Show(SuperteamUI2Controller.UIKey);
	}

	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals(WatchtowerUIController.WatchtowerUICreatedEvent))
		{
			SearchString = string.Empty;
		}
		return false;
	}
}
