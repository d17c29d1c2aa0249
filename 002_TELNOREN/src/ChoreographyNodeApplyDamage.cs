/*
 * A choreography timeline node with zero duration. When its start frame is reached, it asks the
 * battle model to refresh the combatant view for each target against the source performer. It then
 * broadcasts an animation-trigger event that carries this node's type and the run id. OnUpdate,
 * ForceUpdate, OnEnd and the clone hook are empty, so all of the node's effect happens in OnStart.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class ChoreographyNodeApplyDamage : IChoreographyNode
{
    public static readonly string UpdateHealthEvent = "UpdateHealthOfPerformer";
    public static readonly string UpdateShieldEvent = "UpdateShieldOfPerformer";
	public static readonly string CharacterDiedEvent = "CharacterDied";
	public static readonly string CharacterRevivedEvent = "CharacterRevived";

    public static readonly string TypeID = "ApplyDamage";

    /// <summary>
    /// Carries a combatant id, an attacker combatant id, and a value together with its maximum.
    /// </summary>
    public class ChoreographyNodeApplyDamageEventData
    {
        public string CombatantID;
        public string AttackerCombatantID;
        public int Value;
        public int MaxValue;
    }

    [SerializeField] private int _startFrame = 0;

    public string Type
    {
        get { return TypeID; }
    }

    public int StartFrame
    {
        get { return _startFrame; }
    }

    public int Frames
    {
        // Zero frames means the node acts as an instant marker at its start frame rather than
        // spanning a range.
        get { return 0; }
    }

    public int FrameOffsetFromStart
    {
        get { return 0; }
    }

    public static ChoreographyNodeApplyDamage Create(int startFrame)
    {
        return new ChoreographyNodeApplyDamage()
        {
            _startFrame = startFrame,
        };
    }


    public void CloneChoreographyHandle(AssetHandle<UnityEngine.Object> choreoAssetHandle) {}

    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        // Count is read once, and the views are refreshed in list order, each pairing the same
        // source with one target.
        for (int i = 0, count = targetPerformerIDs.Count; i < count; ++i)
        {
            string targetPerformerID = targetPerformerIDs[i];
            battleModel.UpdateCombatantView(sourcePerformerID, targetPerformerID);
        }


        EventManager eventManager = battleModel.EventManager;
        // This fires only after every target view has been refreshed. Listeners match it to the
        // running sequence through sequenceID.
        eventManager.TriggerEvent(new ObjectEvent(
            ChoreographySequencer.OnAnimationTriggerEventName,
            new ChoreographySequencer.AnimationEventData()
                {
                    sequenceID = id,
                    animationEvent = TypeID,
                }));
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
