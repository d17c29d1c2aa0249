/*
 * Keeps the player's superteams in two lists that share the same SuperteamInstance objects. Load
 * fills _superteams from server JSON, and UpdateLocalCopy copies that list into
 * _localCopySuperteams. The Superteams property, index lookup and the add/remove methods all work
 * on the copy. Add and remove only change local state and send tracking events. UpdateSuperteams
 * then serializes every local team's slots into one profile transaction and runs the stored
 * callback when the reply arrives. The manager also stores the last-used team index in options and
 * computes the heal discount from a team's active character count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SuperteamManager
{
	private RalveRen _app;
	private Profile _profile;
	private List<SuperteamInstance> _superteams = new List<SuperteamInstance>();
	/// <summary>
	/// Holds the same instance references as _superteams after UpdateLocalCopy, so slot edits made
	/// here show through both lists. Adding or removing whole teams in one list does not affect the
	/// other.
	/// </summary>
	private List<SuperteamInstance> _localCopySuperteams = new List<SuperteamInstance>();
	private Action _removeCharacterCallback;
	private Action _updateCharacterCallback;

	public static readonly int CharactersPerSuperteam = 4;

	private static readonly string ServerSuperteamsController = "SuperteamsController";

	private static readonly string ServerRenameSuperteam = "RenameSuperteam";

	private static readonly string ServerUpdateSuperteams = "UpdateSuperteams";

	public List<SuperteamInstance> Superteams
	{
		get
		{
			return _localCopySuperteams;
		}
	}

	public SuperteamManager(RalveRen app, Profile profile)
	{
		_app = app;
		_profile = profile;
		_app.AddManagedContainer<SuperteamManager>();
	}

	public void UpdateLocalCopy()
	{
		// Copies only the list. Until this runs after Load, Superteams and the index lookups still
		// return the previous teams.
		_localCopySuperteams = new List<SuperteamInstance>(_superteams);
	}

	public int TeamsTotal
	{
		get
		{
			// Counts _superteams, not the local copy. The loops below pair this count with
			// GetSuperteamInstanceByIndex, which bounds-checks the copy and returns null past its
			// end.
			return _superteams.Count;
		}
	}

	public void Load(Json.Value jsonValue)
	{
		// A null value leaves the current teams untouched. Each team receives its array position
		// as its index.
		if (!jsonValue.IsNull)
		{
			_superteams.Clear();
			Json.Value teamsArray = jsonValue["Teams"];
			teamsArray.ForeachArray(delegate(int i, Json.Value v)
			{
				SuperteamInstance superteamInstance = new SuperteamInstance();
				superteamInstance.Load(v, i);
				_superteams.Add(superteamInstance);
			});
		}
	}

	public void Teardown()
	{
		Reset();
		_profile = null;
		_app.RemoveManagedContainer<SuperteamManager>();
		_app = null;
	}

	public void Reset()
	{
		foreach (SuperteamInstance superteam in _superteams)
		{
			superteam.Teardown();
		}
		foreach (SuperteamInstance localCopySuperteam in _localCopySuperteams)
		{
			localCopySuperteam.Teardown();
		}
		_localCopySuperteams.Clear();
		_superteams.Clear();
	}

	public SuperteamInstance GetSuperteamInstanceByIndex(int index)
	{
		return (index < 0 || index >= _localCopySuperteams.Count) ? null : _localCopySuperteams[index];
	}

	public int GetLastUsedOrFirstValidSuperteam(List<CharacterInstance> ownedCharacters)
	{
		SuperteamInstance superteamInstance = null;
		// The option defaults to 0 when it is unset. For example, a saved 5 with three teams is
		// out of range, so the method falls back to scanning for the first team whose power is
		// above 0, and returns -1 if there is none.
		int @int = _app.GetOptionsManager().GetInt(OptionsManager.LastUsedSuperteam, 0);
		if (@int > -1 && @int < _superteams.Count)
		{
			superteamInstance = _superteams[@int];
		}
		if (superteamInstance != null)
		{
			return superteamInstance.Index;
		}
		for (int i = 0; i < _superteams.Count; i++)
		{
			superteamInstance = _superteams[i];
			if (superteamInstance.GetPower(ownedCharacters) > 0)
			{
				return i;
			}
		}
		return -1;
	}

	public void SetLastUsedSuperteamIndex(int index)
	{
		_app.GetOptionsManager().SetInt(OptionsManager.LastUsedSuperteam, index);
	}

	public int GetValidSuperteamCount()
	{
		int validCount = 0;
		for (int i = 0; i < TeamsTotal; i++)
		{
			SuperteamInstance superteamInstanceByIndex = GetSuperteamInstanceByIndex(i);
			// A team counts as valid when it has at least one active character.
			if (superteamInstanceByIndex != null && superteamInstanceByIndex.GetActiveCharacterCount() > 0)
			{
				validCount++;
			}
		}
		return validCount;
	}

	public List<SuperteamInstance> GetValidSuperteamList()
	{
		List<SuperteamInstance> validTeams = new List<SuperteamInstance>();
		for (int i = 0; i < TeamsTotal; i++)
		{
			SuperteamInstance superteamInstanceByIndex = GetSuperteamInstanceByIndex(i);
			if (superteamInstanceByIndex != null && superteamInstanceByIndex.GetActiveCharacterCount() > 0)
			{
				validTeams.Add(superteamInstanceByIndex);
			}
		}
		return validTeams;
	}

	public void ChangeSuperteamName(int teamIndex, string newName)
	{
		// The name changes locally before the server replies, and the reply is ignored. teamIndex
		// is not range-checked.
		_superteams[teamIndex].Name = newName;
		Json.Builder builder = new Json.Builder();
		builder["teamIndex"] = teamIndex;
		builder["name"] = newName;
		_profile.SendProfileTransaction(ServerSuperteamsController, ServerRenameSuperteam, builder, ChangeSuperteamNameCallback);
	}

	public void AddCharacterToSuperteam(int teamIndex, int teamPosition, string characterID, Action callback = null)
	{
		// If the target slot exists and is occupied, its current occupant is reported as removed
		// before the new character is reported as assigned.
		if (teamPosition >= 0 && teamPosition < _localCopySuperteams[teamIndex].Heroes.Count && !string.IsNullOrEmpty(_localCopySuperteams[teamIndex].Heroes[teamPosition]))
		{
			Json.Builder removedEntry = new Json.Builder();
			removedEntry["characterId"] = _localCopySuperteams[teamIndex].Heroes[teamPosition];
			removedEntry["teamIndex"] = teamIndex;
			_app.GetTrackingManager().RemoveSuperteam(removedEntry);
		}
		_localCopySuperteams[teamIndex].AddCharacter(characterID, teamPosition);
		Json.Builder assignedEntry = new Json.Builder();
		assignedEntry["characterId"] = characterID;
		assignedEntry["teamIndex"] = teamIndex;
		assignedEntry["teamPosition"] = teamPosition;
		assignedEntry["teamName"] = _localCopySuperteams[teamIndex].Name;
		_app.GetTrackingManager().AssignSuperteam(assignedEntry);
		if (callback != null)
		{
			callback();
		}
	}

	public void UpdateSuperteams(Action callback = null)
	{
		// Only one pending callback is kept, so a second call before the reply replaces the first.
		_updateCharacterCallback = callback;
		Json.Value request = Json.Factory.CreateObject();
		Json.Value teams = Json.Factory.CreateArray();
		for (int i = 0; i < _localCopySuperteams.Count; i++)
		{
			Json.Value slots = Json.Factory.CreateArray();
			List<string> heroes = _localCopySuperteams[i].Heroes;
			for (int j = 0; j < heroes.Count; j++)
			{
				Json.Builder builder = new Json.Builder();
				builder["characterId"] = heroes[j];
				builder["teamIndex"] = i;
				builder["teamPosition"] = j;
				builder["teamName"] = _localCopySuperteams[i].Name;
				// Every slot is written, including empty ones, so the server receives each team's
				// full slot layout.
				slots[j] = builder;
			}
			teams[i] = slots;
		}
		request["SuperTeam"] = teams;
		_profile.SendProfileTransaction(ServerSuperteamsController, ServerUpdateSuperteams, request, AddCharacterCallback);
	}

	public void RemoveCharacterFromSuperteam(int teamIndex, string characterID, Action callback = null)
	{
		_localCopySuperteams[teamIndex].RemoveCharacter(characterID);
		Json.Builder builder = new Json.Builder();
		builder["characterId"] = characterID;
		builder["teamIndex"] = teamIndex;
		_app.GetTrackingManager().RemoveSuperteam(builder);
		if (callback != null)
		{
			callback();
		}
	}

	private void ChangeSuperteamNameCallback(Json.Value jsonValue)
	{
	}

	private void AddCharacterCallback(Json.Value jsonValue)
	{
		// Runs the stored callback once for the transaction reply, then clears it.
		if (_updateCharacterCallback != null)
		{
			_updateCharacterCallback();
			_updateCharacterCallback = null;
		}
	}

	private void RemoveCharacterCallback(Json.Value jsonValue)
	{
		if (_removeCharacterCallback != null)
		{
			_removeCharacterCallback();
			_removeCharacterCallback = null;
		}
	}

	public float GetHealDiscount(int teamIndex)
	{
		SuperteamInstance superteamInstance = _superteams[teamIndex];
		DebugUtils.Assert(superteamInstance.Heroes.Count > 0, "Attempting to heal an empty superteam");
		// Discount is (active count − 1), floored at 0, times the configured percent / 100. With 4
		// active characters and a percent of 5, that gives 3 × 0.05 = 0.15; a single character
		// gives 0.
		return Mathf.Max(0, superteamInstance.GetActiveCharacterCount() - 1) * (0.01f * _app.GetGlobalConfig().superteamHealingDiscountPercent);
	}

	private bool HasOneEmptySuperteam()
	{
		bool anyEmpty = false;
		// Reads the teams of the profile currently being inspected in the hero library, which may
		// belong to a different manager than this one. Returns true if any team resolves to no
		// non-null characters.
		IProfile currentProfileInspecting = _app.GetHeroLibraryUIController().CurrentProfileInspecting;
		foreach (SuperteamInstance superteam in currentProfileInspecting.SuperteamManager.Superteams)
		{
			List<CharacterInstance> characters = superteam.GetCharacters(currentProfileInspecting.CharacterManager.OwnedCharacters);
			bool isEmpty = true;
			foreach (CharacterInstance item in characters)
			{
				if (item != null)
				{
					isEmpty = false;
				}
			}
			anyEmpty |= isEmpty;
		}
		return anyEmpty;
	}

	public bool IsCharacterInAnySuperteam(string characterID)
	{
		IProfile currentProfileInspecting = _app.GetHeroLibraryUIController().CurrentProfileInspecting;
		// Like the check above, this searches the inspected profile's teams, resolved against that
		// profile's owned characters.
		foreach (SuperteamInstance superteam in currentProfileInspecting.SuperteamManager.Superteams)
		{
			foreach (CharacterInstance item in superteam.GetCharacters(currentProfileInspecting.CharacterManager.OwnedCharacters))
			{
				if (item != null && item.GetID().Equals(characterID))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsCharacterInSuperteam(string characterID, int superteamIndex)
	{
		IProfile currentProfileInspecting = _app.GetHeroLibraryUIController().CurrentProfileInspecting;
		// An out-of-range index returns false instead of throwing.
		if (currentProfileInspecting.SuperteamManager.Superteams.Count <= superteamIndex || superteamIndex < 0)
		{
			return false;
		}
		foreach (CharacterInstance item in currentProfileInspecting.SuperteamManager.Superteams[superteamIndex].GetCharacters(currentProfileInspecting.CharacterManager.OwnedCharacters))
		{
			if (item != null && item.GetID().Equals(characterID))
			{
				return true;
			}
		}
		return false;
	}

	private string GetUniqueSuperteamName()
	{
		string candidate = string.Empty;
		bool found = false;
		// Tries numbers 1 to TeamsTotal + 1 and stops at the first candidate that no team in the
		// local copy already uses. If every candidate is taken, the last one tried is returned.
		for (int i = 0; i <= TeamsTotal && !found; i++)
		{
			candidate = _app.GetLocalizationManager().T("tf_superteam_defaultName", "1", (i + 1).ToString());
			bool taken = false;
			foreach (SuperteamInstance superteam in Superteams)
			{
				if (superteam.Name.Equals(candidate))
				{
					taken = true;
				}
			}
			if (!taken)
			{
				found = true;
			}
		}
		return candidate;
	}
}
