using System;
using System.Collections.Generic;

/// <summary>
/// One of the player's squads: a name and an ordered list of hero slots (character ids, an empty
/// string for an empty slot). The slot order is the line-up; the slot named by the global config
/// value slotSignificanceTeamLeader holds the team leader. Stored the way SuperteamManager sends it
/// to the server: an array of slot objects {characterId, teamIndex, teamPosition, teamName}.
/// </summary>
public class SuperteamInstance
{
	#region Types

	/// <summary>
	/// Role bits a member carries into battle (RoleRequirement masks them). Any is no bit, so a
	/// requirement of Any always passes.
	/// </summary>
	[Flags]
	public enum SuperteamMemberRole
	{
		Any = 0,
		TeamLeader = 1
	}

	#endregion

	#region Fields

	private int _index;
	private string _name = string.Empty;
	private string _iconSprite = string.Empty;
	private List<string> _heroes = new List<string>();

	#endregion

	#region Properties

	public int Index
	{
		get { return _index; }
		set { _index = value; }
	}

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public string IconSprite
	{
		get { return _iconSprite; }
		set { _iconSprite = value; }
	}

	/// <summary>
	/// Character ids by slot; an empty string is an empty slot.
	/// </summary>
	public List<string> Heroes
	{
		get { return _heroes; }
	}

	#endregion

	#region Load / Save

	/// <summary>
	/// Reads an array of slot objects; a slot's teamPosition places it (its array position when
	/// absent), and the first teamName found names the team. A null value leaves an empty team.
	/// </summary>
	public void Load(Json.Value json, int index)
	{
		_index = index;
		_heroes.Clear();

		if (json == null || json.IsNull)
		{
			return;
		}

		json.ForeachArray((int i, Json.Value slot) =>
		{
			int position = slot["teamPosition"].IsNull ? i : slot["teamPosition"].AsInt;
			string characterId = slot["characterId"].IsNull ? string.Empty : slot["characterId"].AsString;
			SetSlot(position, characterId);

			if (string.IsNullOrEmpty(_name) && !slot["teamName"].IsNull)
			{
				_name = slot["teamName"].AsString;
			}
		});
	}

	public Json.Builder Save()
	{
		Json.Builder slots = new Json.Builder(Json.Factory.CreateArray());
		for (int i = 0; i < _heroes.Count; ++i)
		{
			Json.Builder builder = new Json.Builder();
			builder["characterId"] = _heroes[i];
			builder["teamIndex"] = _index;
			builder["teamPosition"] = i;
			builder["teamName"] = _name;
			slots[i] = builder;
		}
		return slots;
	}

	public void Teardown()
	{
		_heroes.Clear();
	}

	#endregion

	#region Members

	/// <summary>
	/// Puts the character in the slot, taking it out of any other slot first, so a hero is never
	/// in two slots.
	/// </summary>
	public void AddCharacter(string characterId, int position)
	{
		int current = GetIndexForCharacter(characterId);
		if (current >= 0)
		{
			_heroes[current] = string.Empty;
		}
		SetSlot(position, characterId);
	}

	/// <summary>
	/// Puts the character in the first empty slot, or a new slot at the end.
	/// </summary>
	public void AddCharacter(string characterId)
	{
		if (ContainsCharacter(characterId))
		{
			return;
		}

		int empty = _heroes.FindIndex(string.IsNullOrEmpty);
		SetSlot(empty >= 0 ? empty : _heroes.Count, characterId);
	}

	/// <summary>
	/// Empties the character's slot; the other heroes keep their positions.
	/// </summary>
	public void RemoveCharacter(string characterId)
	{
		int index = GetIndexForCharacter(characterId);
		if (index >= 0)
		{
			_heroes[index] = string.Empty;
		}
	}

	public bool ContainsCharacter(string characterId)
	{
		return GetIndexForCharacter(characterId) >= 0;
	}

	/// <summary>
	/// The character's slot, or -1.
	/// </summary>
	public int GetIndexForCharacter(string characterId)
	{
		if (string.IsNullOrEmpty(characterId))
		{
			return -1;
		}
		return _heroes.IndexOf(characterId);
	}

	public int GetActiveCharacterCount()
	{
		int count = 0;
		for (int i = 0; i < _heroes.Count; ++i)
		{
			if (!string.IsNullOrEmpty(_heroes[i]))
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// The owned character in the slot, or null for an empty slot, a slot past the end or a hero
	/// the player does not own.
	/// </summary>
	public CharacterInstance GetCharacter(List<CharacterInstance> ownedCharacters, int slot)
	{
		if (slot < 0 || slot >= _heroes.Count || string.IsNullOrEmpty(_heroes[slot]))
		{
			return null;
		}
		return CharacterManager.GetCharacterById(_heroes[slot], ownedCharacters);
	}

	/// <summary>
	/// The team's owned characters in slot order, empty slots skipped.
	/// </summary>
	public List<CharacterInstance> GetCharacters(List<CharacterInstance> ownedCharacters)
	{
		List<CharacterInstance> characters = new List<CharacterInstance>();
		for (int i = 0; i < _heroes.Count; ++i)
		{
			CharacterInstance character = GetCharacter(ownedCharacters, i);
			if (character != null)
			{
				characters.Add(character);
			}
		}
		return characters;
	}

	/// <summary>
	/// The sum of the members' power; 0 for an empty team.
	/// </summary>
	public int GetPower(List<CharacterInstance> ownedCharacters)
	{
		int power = 0;
		List<CharacterInstance> characters = GetCharacters(ownedCharacters);
		for (int i = 0; i < characters.Count; ++i)
		{
			power += characters[i].GetPower();
		}
		return power;
	}

	/// <summary>
	/// TeamLeader for the character in the leader slot, Any for everyone else.
	/// </summary>
	public SuperteamMemberRole GetRoleFlags(string characterId, int slotSignificanceTeamLeader)
	{
		SuperteamMemberRole role = SuperteamMemberRole.Any;
		int index = GetIndexForCharacter(characterId);
		if (index >= 0 && index == slotSignificanceTeamLeader)
		{
			role |= SuperteamMemberRole.TeamLeader;
		}
		return role;
	}

	#endregion

	private void SetSlot(int position, string characterId)
	{
		if (position < 0)
		{
			return;
		}
		while (_heroes.Count <= position)
		{
			_heroes.Add(string.Empty);
		}
		_heroes[position] = characterId;
	}
}
