/*
 * Sets or clears the battle model's ChoreographyForceInputDesired flag at a point on the timeline.
 * The node has zero length and only OnStart acts. ForceUpdate does nothing, so seeking through the
 * timeline does not reapply the flag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoreographyNodeEvent : IChoreographyNode
{
    public enum EventType
    {
        ForceInputDesired,
        UndoForceInputDesired
    }

    [SerializeField] int _startFrame;
    [SerializeField] EventType _gameEvent;

    public static readonly string TypeID = "Event";

    public string Type { get { return TypeID; } }
    public int StartFrame { get { return _startFrame; } }
    public int Frames { get { return 0; } }
    public int FrameOffsetFromStart { get { return 0; } }
    public EventType GameEvent { get { return _gameEvent; } }

    public static ChoreographyNodeEvent Create(int startFrame, EventType gameEvent)
    {
        return new ChoreographyNodeEvent()
        {
            _startFrame = startFrame,
            _gameEvent = gameEvent
        };
    }

    public void CloneChoreographyHandle(AssetHandle<Object> choreoAssetHandle)
    {
    }

    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        // ForceInputDesired sets the flag and UndoForceInputDesired clears it; any other value
        // returns with the flag unchanged.
        switch(_gameEvent)
        {
            case EventType.ForceInputDesired:
                battleModel.ChoreographyForceInputDesired = true;
                break;
            case EventType.UndoForceInputDesired:
                battleModel.ChoreographyForceInputDesired = false;
                break;
            default:
                return;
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
