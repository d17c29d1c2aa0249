/*
 * At its start frame, asks the choreography sequencer to play an override hit-react timeline on
 * each target by triggering one event per target. The node has zero length, and none of its other
 * lifecycle methods act.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoreographyNodeHitReact : IChoreographyNode
{
    [SerializeField] int _startFrame;
    [SerializeField] ChoreographyTimeline _hitReactOverridePrefab;

    public static readonly string TypeID = "HitReact";

    public string Type { get { return TypeID; } }
    public int StartFrame { get { return _startFrame; } }
    public ChoreographyTimeline HitReactOverridePrefab { get { return _hitReactOverridePrefab; } }
    public int Frames { get { return 0; } }
    public int FrameOffsetFromStart { get { return 0; } }

    public static ChoreographyNodeHitReact Create(int startFrame, ChoreographyTimeline hitReactOverridePrefab)
    {
        return new ChoreographyNodeHitReact()
        {
            _startFrame = startFrame,
            _hitReactOverridePrefab = hitReactOverridePrefab
        };
    }

    public void CloneChoreographyHandle(AssetHandle<Object> choreoAssetHandle)
    {
    }

    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        // Without an override prefab the node does nothing.
        if(_hitReactOverridePrefab == null)
        {
            return;
        }

        for (int i = 0, imax = targetPerformerIDs.Count; i < imax; ++i)
        {
            string targetID = targetPerformerIDs[i];
            // The source is skipped if it is also listed as a target: with targets [A, B] and
            // source A, only B gets an event.
            if(targetID != sourcePerformerID)
            {
                // Each event names the override timeline, the source and a single target.
                ChoreographySequencer.PlayHitReactEventData playHitReactData = new ChoreographySequencer.PlayHitReactEventData()
                {
                    timeline = _hitReactOverridePrefab,
                    sourcePerformerID = sourcePerformerID,
                    targetPerformerID = targetID,
                    parentSequenceID = -1,
                    foreceSequence = true
                };

                battleModel.EventManager.TriggerEvent(new ObjectEvent(ChoreographySequencer.OnPlayHitReactEventName, playHitReactData));
            }
        }
    }

    public void OnUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {

    }

    public void ForceUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
    }

    public void OnEnd(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
    }
}
