/*
 * Exposes a mission definition from the Mission data source. Most properties read their camel-case
 * key from the JSON record on each access. The goals list is built once, in OnSetup, by converting
 * each element of the goals array with MissionGoal.ConvertFromJson. The attributes validate the
 * loot table and rewards summary ids as references and the name and description as localized
 * strings.
 */
using Json;
using System.Collections.Generic;

[DataSource("Mission", "/../ProtoDBData/Mission")]
[ValidationJsonInitializer("Setup")]
[ValidateDataInternal("LootTable", "RewardsLootTableProtoID", false)]
[ValidateLocStringElement("Missions", "name", false)]
[ValidateLocStringElement("Missions", "description", false)]
[ValidateDataSourceReference("ScriptedBattleRewards", "RewardsSummaryProtoID", false)]
public class MissionPrototype : Prototype
{
  public string Name
  {
    get
    {
      return _data["name"].AsString;
    }
  }

  public string Description
  {
    get
    {
      return _data["description"].AsString;
    }
  }

  public string LongDescription
  {
    get
    {
      return _data["longDescription"].AsString;
    }
  }

  public string Category
  {
    get
    {
      return _data["category"].AsString;
    }
  }

  public string FlavorImage
  {
    get
    {
      return _data["flavorImage"].AsString;
    }
  }

  /// <summary>
  /// Returned as the stored int rather than a bool, so callers decide what counts as enabled.
  /// </summary>
  public int IsEnabled
  {
    get
    {
      return _data["isEnabled"].AsInt;
    }
  }

  public int SortOrder
  {
    get
    {
      return _data["sortOrder"].AsInt;
    }
  }

  public long StartDate
  {
    get
    {
      return _data["startDate"].AsLong;
    }
  }

  public long EndDate
  {
    get
    {
      return _data["endDate"].AsLong;
    }
  }

  public int MinPlayerLevel
  {
    get
    {
      return _data["minPlayerLevel"].AsInt;
    }
  }

  public int MaxPlayerLevel
  {
    get
    {
      return _data["maxPlayerLevel"].AsInt;
    }
  }

  public string OwnedHeroProtoId
  {
    get
    {
      return _data["ownedHeroProtoID"].AsString;
    }
  }

  public int OwnedHeroMinRank
  {
    get
    {
      return _data["ownedHeroMinRank"].AsInt;
    }
  }

  public string CompletedMissionProtoID
  {
    get
    {
      return _data["completedMissionProtoID"].AsString;
    }
  }

  public int CompletedMissionCount
  {
    get
    {
      return _data["completedMissionCount"].AsInt;
    }
  }

  public string CompletedBattleID
  {
    get
    {
      return _data["completedBattleID"].AsString;
    }
  }

  public string UnlockedBattleID
  {
    get
    {
      return _data["unlockedBattleID"].AsString;
    }
  }

  public string IncompleteBattleID
  {
    get
    {
      return _data["incompleteBattleID"].AsString;
    }
  }

  /// <summary>
  /// Duration, Cooldown and PlayerXP are read with AsInt and widened to long. They return long, but
  /// the value comes through an int read.
  /// </summary>
  public long Duration
  {
    get
    {
      return _data["duration"].AsInt;
    }
  }

  public long Cooldown
  {
    get
    {
      return _data["cooldown"].AsInt;
    }
  }

  public long PlayerXP
  {
    get
    {
      return _data["playerXPReward"].AsInt;
    }
  }

  public string RewardsLootTableProtoID
  {
    get
    {
      return _data["rewardsLootTableProtoID"].AsString;
    }
  }

	public string RewardsSummaryProtoID
	{
		get
		{
			// Unlike the other string properties, this one is passed through
			// GetNullableLowercasedString, and that happens on every read.
			return FrameworkHelpers.GetNullableLowercasedString(_data["rewardsSummaryProtoID"].AsString);
	  }
	}

  public int Tier
  {
    get
    {
      return _data["tier"].AsInt;
    }
  }

  public string CompletedMissionProtoIDForVisibility
  {
    get
    {
      return _data["completedMissionProtoIDForVisibility"].AsString;
    }
  }

  public string BorderImageOverride
  {
    get
    {
      return _data["borderImageOverride"].AsString;
    }
  }

  public string BorderCompleteImageOverride
  {
    get
    {
      return _data["borderCompleteImageOverride"].AsString;
    }
  }

  public string FillBarProgressOverride
  {
    get
    {
      return _data["fillBarProgressOverride"].AsString;
    }
  }

  public string PreviousMission
  {
    get
    {
      return _data["previousMission"].AsString;
    }
  }

  /// <summary>
  /// Null until OnSetup has run.
  /// </summary>
  public List<MissionGoal> Goals
  {
    get
    {
      return _goals;
    }
  }

  public string ActionURL
  {
    get
    {
      return _data["actionURL"].AsString;
    }
  }

  protected override void OnSetup()
  {
    _goals = AsObjectList<MissionGoal>(_data["goals"], MissionGoal.ConvertFromJson);
  }

  private List<MissionGoal> _goals;
}
