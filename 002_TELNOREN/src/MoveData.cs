using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Class for the Move DataSource.
/// </summary>
public class MoveData : IStaticData
{
    public List<MoveModel> moveList;
    private StatusEffectDetailsData _statusEffectDetails;

    public MoveData(StatusEffectDetailsData statusEffectDetails)
    {
        _statusEffectDetails = statusEffectDetails;
    }

    /// <summary>
    /// Initial Setup
    /// </summary>
    public void Setup()
    {
        moveList = new List<MoveModel>();
    }

    /// <summary>
    /// Parse a json serialized MoveData data document
    /// </summary>
    /// <param name="jsonRoot">The Json root.</param>
    public void ReloadData(Json.Value jsonRoot)
    {
        // remove all existing
        moveList.ForEach(x => x.Teardown());
        // Existing moves are torn down before clearing, so reloading never keeps stale entries
        // alongside new ones.
        moveList.Clear();

        // for each entry in the Json array call recursively load
        jsonRoot.ForeachArray((i, v) =>
        {
            MoveModel move = new MoveModel();
            // Setup must run before Load so the move is initialised before its data is read.
            move.Setup();
            move.Load(v, _statusEffectDetails);
            moveList.Add(move);
        });
    }

    public MoveModel GetMoveById(string id)
    {
        // Returns the first match, or null when the id is unknown; duplicate ids shadow later
        // entries.
        MoveModel foundData = moveList.Find(x => x.Id == id);

        return foundData;
    }

    /// <summary>
    /// Free resources
    /// </summary>
    public void Teardown()
    {
        // After this call moveList is null, so Setup must run again before any other method is
        // used.
        moveList.ForEach(x => x.Teardown());
        moveList.Clear();
        moveList = null;

        _statusEffectDetails = null;
    }

    public List<MoveModel> GetMoveDataFromSynergyList(List<string> synergyList)
    {
        List<MoveModel> moveData = new List<MoveModel>();

        for(int i = 0; i < moveList.Count; i ++)
        {
            MoveModel move = moveList[i];

            // A move is kept if its synergy equals any entry in the list; matched moves keep the
            // catalogue order.
            if(synergyList.Find(x => move.Synergy == x) != null)
            {
                moveData.Add(move);
            }
        }

        return moveData;
    }

    // There is no unique initialization on creation at the moment anyway, they all get the initial cooldown.
    public List<MoveInstance> GenerateMovesForSynergy(CombatantInstance combatant, string synergy)
    {
        List<MoveInstance> moveInstanceList = new List<MoveInstance>();

        for(int i = 0; i < moveList.Count; i ++)
        {
            MoveModel move = moveList[i];
            if(move.Synergy == synergy)
            {
                MoveInstance moveInstance = new MoveInstance();
                moveInstance.Setup(move, null, move.InitialCooldown);
                moveInstanceList.Add(moveInstance);
            }
        }
        return moveInstanceList;
    }

    public MoveUpgrade GetMoveUpgradeDetails(string moveId, int upgradeLevel, bool isAscensionUpgrade)
    {
        MoveUpgrade upgradeModel = null;

        // verify that the upgrade level is within our current level range
        MoveModel moveModel = GetMoveById(moveId);
        List<MoveUpgrade> upgradeList = isAscensionUpgrade ? moveModel.AscensionUpgrades : moveModel.CommonUpgrades;

        // Level 0, negative levels and levels above the list count log an error and return null
        // instead of throwing.
        if(upgradeLevel <= upgradeList.Count && upgradeLevel > 0)
        {
            // Upgrade levels are 1-based; level 1 maps to index 0, so a list of 3 upgrades accepts
            // levels 1 to 3.
            upgradeModel = upgradeList[upgradeLevel - 1];
        }
        else
        {
            LoggingManager.LogError("MoveData.GetMoveUpgradeDetails: Invalid upgrade level (" + upgradeLevel + ") for move " + moveId);
        }
        return upgradeModel;
    }

    public MoveInstance LoadMove(string moveId)
    {
        // An unknown id yields a null model, which fails when its InitialCooldown is read.
        MoveModel move = GetMoveById(moveId);

        MoveInstance moveInstance = new MoveInstance();
        moveInstance.Setup(move, null, move.InitialCooldown);

        return moveInstance;
    }
    
    public void LoadEditor(string movesFolderPath)
    {
        // create a Json array to start
        Json.Value allEntries = Json.Factory.CreateArray((List<Json.Value>)null);

        // create a path to our save directory
        string dir = FileUtils.MakeFilePath(new string[] { Application.dataPath, movesFolderPath});

        // get our editor files as a Json array
        System.IO.DirectoryInfo info = null;
        try
        {
            info = new System.IO.DirectoryInfo(dir);
        }
        catch(Exception e)
        {
            LoggingManager.Log(e.ToString());
        }

        // see if we have a directory already and read the file there
        if(info != null && info.Exists)
        {

            // get all configFiles in there
            System.IO.FileInfo[] configFiles = info.GetFiles("*.txt");

            if(configFiles.Length > 0)
            {
                foreach(System.IO.FileInfo config in configFiles)
                {
                    string name = config.Name;
                    // Only the name up to the last dot is kept, so "a.b.txt" gives "a.b".
                    name = name.Substring(0, name.LastIndexOf('.'));
                    name = name.ToLowerInvariant();

                    // read the json configuration
                    string text = System.IO.File.ReadAllText(config.FullName);

                    // A file that fails to parse is logged and skipped; the other files still
                    // load.
                    try
                    {
                        Json.Value jsonValue = Json.Parser.Parse(text);
                        // Writing at index Size appends, so each parsed file becomes the next
                        // element of the array handed to ReloadData.
                        allEntries[allEntries.Size] = jsonValue;
                    }
                    catch(Exception e)
                    {
                        Debug.LogError("Unable to parse Json File: " + config.FullName + "\n" + e.ToString());
                    }
                }
            }
        }
        
        // load the overall array
        ReloadData(allEntries);
    }

}
