/*
 * Holds the list of bonds, each with an id, the synergies that qualify for it, a FilterUniques
 * flag and its levels. Each level names a move together with its bond count and priority. Lookups
 * scan the list in order by id. The name helpers build a move-name index over an id array whose
 * first slot is a Show All entry, using the localization and move data managers from
 * RalveRen.Instance.
 */
using System.Collections.Generic;

public class BondData : IStaticData
{
    public class BondLevel
    {
        public int BondCount;
        public int Priority;
        public string MoveID;

        public BondLevel(Json.Value json)
        {
            BondCount = json["BondCount"].AsInt;
            Priority = json["Priority"].AsInt;
            MoveID = json["MoveID"].AsString;
        }
    }

    public class BondEntry
    {
        public string BondID;
        public List<string> SynergyList;
        public bool FilterUniques;
        public List<BondLevel> LevelList; 

        public BondEntry(Json.Value json)
        {
            BondID = json["BondID"].AsString;

            SynergyList = new List<string>();
            json["Synergies"].ForeachArray((synergyIndex, synergy) => 
            {
                SynergyList.Add(synergy.AsString);
            });

            FilterUniques = json["FilterUniques"].AsBoolean;

            LevelList = new List<BondLevel>();
            json["Levels"].ForeachArray( (index, level) => 
            {
                LevelList.Add (new BondLevel (level));
            }       
            );
        }
    }
    
    public List<BondEntry> BondEntries;
    
    public BondData() {}
    
    public void Setup()
    {
        BondEntries = new List<BondEntry>();
    }

    public void Teardown()
    {
        BondEntries = null;
    }

    
    /// <summary>
    /// Linear search: the first bond with a matching id wins, and null means none matched.
    /// </summary>
    public BondEntry GetBondEntry(string id)
    {
        for (int i = 0; i < BondEntries.Count; i++)
        {
            BondEntry e = BondEntries[i];
            if (e.BondID == id)
            {
                return e;
            }
        }

        return null;
    }
    
    public string[] GetBondIDList()
    {
        // One extra slot holds Show All at index 0, so the bond at BondEntries[i] sits at index i
        // + 1.
        string[] bondList = new string[BondEntries.Count + 1];
        bondList[0] = "Show All";

        for (int i = 0; i < BondEntries.Count; i++)
        {
            bondList[i + 1] = BondEntries[i].BondID;
        }

        return bondList;
    }

    public string[] GetMoveNameList()
    {
        Dictionary<string, int> moveNameToIndexDict = GetMoveNameToIndexDict();

        List<string> moveNames = new List<string>(moveNameToIndexDict.Keys);

        return moveNames.ToArray();
    }

    public Dictionary<string, int> GetMoveNameToIndexDict()
    {
        Dictionary<string, int> moveNameToIndexDict = new Dictionary<string, int>();

        string[] bonds = GetBondIDList();
        LocalizationManager localization = RalveRen.Instance.GetLocalizationManager();
        MoveData moveData = RalveRen.Instance.GetProgressionDataManager().MoveData;

        // The loop starts at index 0, the Show All slot, which GetBondEntry only resolves if some
        // bond has that id. The stored index is therefore a position in GetBondIDList's array, not
        // in BondEntries.
        for (int i = 0; i < bonds.Length; i++)
        {
            BondEntry bond = GetBondEntry(bonds[i]);

            if (bond != null)
            {
                for (int j = 0; j < bond.LevelList.Count; j++)
                {
                    MoveModel m = moveData.GetMoveById(bond.LevelList[j].MoveID);

                    string mName = (m == null) ? null : localization.T(m.Name);

                    // Skips moves with no model or an empty localized name. When several bonds
                    // share a move name, the first bond in list order keeps it. Example: if bonds
                    // at slots 1 and 2 both grant a move named Strike, Strike maps to 1.
                    if (!string.IsNullOrEmpty(mName) && !moveNameToIndexDict.ContainsKey(mName))
                    {
                        moveNameToIndexDict.Add(mName, i);
                    }
                }
            }
        }

        return moveNameToIndexDict;
    }

    public List<string> GetBondsForSynergies(List<string> synergies)
    {
        List<string> synergizedBonds = new List<string>();

        for (int i = 0; i < BondEntries.Count; i++)
        {
            BondEntry bond = BondEntries[i];
            bool synergized = false;

            // The loop stops at the first shared synergy, so each bond is added at most once. An
            // empty synergies list returns an empty result.
            for (int j = 0; j < synergies.Count && !synergized; j++)
            {
                string synergy = synergies[j];

                synergized = bond.SynergyList.Contains(synergy);
            }

            if (synergized)
            {
                synergizedBonds.Add(bond.BondID); 
            }
        }


        return synergizedBonds;
    }

    public void ReloadData( Json.Value jsonRoot )
    {
        // Replaces the whole list with the array's bonds in file order.
        BondEntries.Clear();
        
        jsonRoot.ForeachArray( (i, v) => {
            var bond = new BondEntry( v );
            BondEntries.Add( bond );
        }
        );
    }
}
