using System.Collections.Generic;

public class ArenaLadderData : IStaticData
{
    public class ArenaLadderEntry
    {
        public int Rank;
        public string Title;
        public int TrophyRequirement;
        public int PlayerLimit;
        public string Icon;
        public string RewardLootTable = null;

        public ArenaLadderEntry( int i, Json.Value json )
        {
			Rank = i;
            Title = json["LocTitle"].AsString;
            TrophyRequirement = json["TrophyRequirement"].AsInt;
            PlayerLimit = json["PlayerLimit"].AsInt;
            Icon = json["Icon"].AsString;
            RewardLootTable = json["LootTableRank"].AsString;
        }
    }

    public List<ArenaLadderEntry> LadderEntries;

    public void Setup()
    {
        LadderEntries = new List<ArenaLadderEntry>();
    }

    public void Teardown()
    {
        LadderEntries = null;
    }

    /// <summary>
    /// Returns null when even the first bracket does not qualify.
    /// </summary>
    public ArenaLadderEntry GetLadderEntry( int points, int rank )
    {
        ArenaLadderEntry value = null;

        //ladder entries are sorted in the data file so that the lower bracket has the smaller trophy count
        //algorithm marches forward through the brackets until we hit our point threshhold
        //the one before it is the one we qualify for
        for (int i = 0; i < LadderEntries.Count; i++)
        {
            ArenaLadderEntry e = LadderEntries[i];
            // A PlayerLimit of zero or less means the bracket has no rank cap.
            if (e.TrophyRequirement <= points && (e.PlayerLimit <= 0 || rank <= e.PlayerLimit))
            {
                value = e;
            }
            else
            {
                // Stops at the first failing bracket, so a later bracket is never reached even if
                // it would match.
                break;
            }
        }

        return value;
    }

    public void ReloadData( Json.Value jsonRoot )
    {
        LadderEntries.Clear();
        // Rank is the array position, so the JSON order defines both rank and the trophy ordering
        // the scan depends on.
        jsonRoot.ForeachArray( (i, v) => {
            var entry = new ArenaLadderEntry( i, v );
            LadderEntries.Add( entry );
        }
        );
    }
}
