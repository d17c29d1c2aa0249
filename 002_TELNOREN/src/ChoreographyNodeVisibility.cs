using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Node that toggles the visibility of a particular unit
/// </summary>
[Serializable]
public class ChoreographyNodeVisibility : IChoreographyNode
{
    /// <summary>
    /// Event name
    /// </summary>
    public static readonly string PerformerVisibilityChangeEvent = "PerformerVisibilityChangeEvent";

    /// <summary>
    /// Type ID to be put into json
    /// </summary>
    public static readonly string TypeID = "Visibility";

    [SerializeField]
    private bool _visibility;
    [SerializeField]
    private int _startFrame = 0;

    /// <summary>
    /// Type ID to be put into json
    /// </summary>
    public string Type { get { return TypeID; } }

    /// <summary>
    /// Frame when event should start
    /// </summary>
    public int StartFrame { get { return _startFrame; } }

    /// <summary>
    /// Number of frames event lasts for
    /// </summary>
    public int Frames { get { return 0; } }

    /// <summary>
    /// How many frames this node should wait before playing on each target
    /// </summary>
    public int FrameOffsetFromStart { get { return 0; } }

    /// <summary>
    /// Visibility
    /// </summary>
    public bool Visibility { get { return _visibility; } }
    
    /// <summary>
    /// Factory method here to spawn visibility nodes
    /// </summary>
    /// <param name="startFrame">Frame to trigger at</param>
    /// <param name="visibility">Visibility to set</param>
    /// <returns>The node</returns>
    public static ChoreographyNodeVisibility Create(int startFrame, bool visibility)
    {
        return new ChoreographyNodeVisibility
        {
            _startFrame = startFrame,
            _visibility = visibility,
        };
    }

    /// <summary>
    /// This node loads no assets, so there is no handle to keep.
    /// </summary>
    public void CloneChoreographyHandle(AssetHandle<UnityEngine.Object> choreoAssetHandle)
    {
    }

    /// <summary>
    /// Response to this node starting to evaluate, optional so don't implement it if you don't need it
    /// </summary>
    ///<param name="id">id of the particular node</param>
    /// <param name="battleModel">Data model</param>
    /// <param name="sourcePerformerID">Id of source performer</param>
    /// <param name="targetPerformerIDs">Ids of target performers</param>
    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        // The event is queued before the performer is changed, so listeners receive the visibility
        // value and not a performer.
        TacticalEncounterLayout.TacticalEncounterNode encounterNode;
        // An unknown source ID leaves nothing to change, so no event is queued for it.
        if (!battleModel.EncounterNodes.SelectedLayout.TryGetNodeForCombatantID(sourcePerformerID, out encounterNode))
        {
            return;
        }
        battleModel.EventManager.QueueEvent(new ObjectEvent(PerformerVisibilityChangeEvent, _visibility));
        // Only the source performer is affected, and target IDs are not used.
        encounterNode.spawner.Performer.AttemptVisibilityChange(_visibility);
    }

    /// <summary>
    /// Response to this node updating
    /// </summary>
    /// <param name="id">id of the particular node</param>
    /// <param name="battleModel">Data model</param>
    /// <param name="sourcePerformerID">Id of source performer</param>
    /// <param name="targetPerformerIDs">Ids of target performers</param>
    /// <param name="framesSinceStart">Integer number of frames from start</param>
    /// <param name="frameTimeSinceStart">Fractional number of frames since start</param>
    public void OnUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
    }

    /// <summary>
    /// Response to force update this node
    /// </summary>
    /// <param name="id">id of the particular node</param>
    /// <param name="battleModel">Data model</param>
    /// <param name="sourcePerformerID">Id of source performer</param>
    /// <param name="targetPerformerIDs">Ids of target performers</param>
    /// <param name="framesSinceStart">Integer number of frames from start</param>
    /// <param name="frameTimeSinceStart">Fractional number of frames since start</param>
    public void ForceUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
    }

    /// <summary>
    /// Response to this node ending to evaluate, optional so don't implement it if you don't need it
    /// </summary>
    ///<param name="id">id of the particular node</param>
    /// <param name="battleModel">Data model</param>
    /// <param name="sourcePerformerID">Id of source performer</param>
    /// <param name="targetPerformerIDs">Ids of target performers</param>
    public void OnEnd(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
    }

}
