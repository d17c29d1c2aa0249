/*
 * Builds a game condition from JSON by choosing the subclass named in its "Type" string, then
 * calls Setup before Load so the defaults are in place before the JSON overwrites them.
 */
using UnityEngine;

public class GameConditionFactory
{
	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////
	public static GameCondition LoadGameCondition(Json.Value json)
	{
		GameCondition gameCondition = null;

		// The switch uses exact, case-sensitive string matching, so the type string must equal the
		// class name as written.
		string type = json["Type"].AsString;

		switch (type)
		{
		case "BattleCompletedCondition":
			gameCondition = new BattleCompletedCondition();
			break;
		case "CharacterAffinityCondition":
			gameCondition = new CharacterAffinityCondition();
			break;
		case "CharacterLevelCondition":
			gameCondition = new CharacterLevelCondition();
			break;
		case "CharacterProtoIdCondition":
			gameCondition = new CharacterProtoIdCondition();
			break;
		case "CharacterRankCondition":
			gameCondition = new CharacterRankCondition();
			break;
		case "CharacterTagCondition":
			gameCondition = new CharacterTagCondition();
			break;
		case "MissionCompletedCondition":
			gameCondition = new MissionCompletedCondition();
			break;
		case "PlayerLevelCondition":
			gameCondition = new PlayerLevelCondition();
			break;
		case "CharactersInTeamCondition":
			gameCondition = new CharactersInTeamCondition();
			break;
		// An unknown type hits the assertion and leaves the condition null; Setup and Load are
		// skipped and null is returned.
		default:
			DebugUtils.Assert(false, "GameConditionFactory cannot create game condition of type ", type);
			break;
		}
		
		if (gameCondition != null)
		{
			gameCondition.Setup();
			gameCondition.Load(json);
		}

		return gameCondition;
	}
}
