/*
 * A choreography node that scales the battle model's animation speed by a fixed factor for the
 * frames it spans and broadcasts the new speed on the global event manager. OnStart asks
 * ShouldApply whether the source performer qualifies under the configured instigator rule. If it
 * does, OnStart records the run id and multiplies the speed. OnEnd divides the speed back only for
 * ids recorded that way. Because the change is multiplicative, overlapping runs compose: factors 2
 * and 0.5 leave the speed at its starting value once both have ended.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ChoreographyNodeApplySpeedModifier : IChoreographyNode
{
    public static readonly string TypeID = "ApplySpeedModifier";

    /// <summary>
    /// Selects which source performers trigger the modifier. ShouldApply checks it on every
    /// OnStart.
    /// </summary>
    public enum SpeedModifierInstigator
    {
        PlayerControlHero   = 0, // only if the current character is controlled by a human and is from the attacker team.
        PlayerControlTeam   = 1, // always if the current character to be attacking is controlled by a human and is from the attacker team.
        All                 = 2, // just apply it always
    }

    [SerializeField] private int _startFrame = 0;
    [SerializeField] private int _frames = 0;
    [SerializeField] private SpeedModifierInstigator _instigator;
    /// <summary>
    /// The default of 1.0 leaves the speed unchanged. A zero factor is only logged, at both start
    /// and end.
    /// </summary>
    [SerializeField] private float _speedModifier = 1.0f;

    // Run ids whose start passed the instigator check, so the end undoes exactly those.
    [NonSerialized] private HashSet<long> _appliedIds;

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
        get { return _frames; }
    }

    public int FrameOffsetFromStart
    {
        get { return 0; }
    }

    public float SpeedModifier
    {
        get { return _speedModifier; }
    }

    public SpeedModifierInstigator Instigator
    {
        get { return _instigator; }
    }

    public static ChoreographyNodeApplySpeedModifier Create(int startFrame, int frames, float applySpeedModifier, SpeedModifierInstigator instigator)
    {
        return new ChoreographyNodeApplySpeedModifier()
            {
                _startFrame = startFrame,
                _frames = frames,
                _speedModifier = applySpeedModifier,
                _instigator = instigator
            };
    }

    public void CloneChoreographyHandle(AssetHandle<UnityEngine.Object> choreoAssetHandle)
    {
    }

    public void OnStart(long id,
        BattleModel battleModel,
        string sourcePerformerID, 
        List<string> targetPerformerIDs)
    {
        if (!ShouldApply(battleModel, sourcePerformerID))
        {
            return;
        }

        // The set is created lazily because it is not serialized, so a deserialized node starts
        // with it null.
        if (_appliedIds == null)
        {
            _appliedIds = new HashSet<long>();
        }
        // The id is recorded even when the factor is zero, so OnEnd removes it and then only logs.
        _appliedIds.Add(id);

        if(_speedModifier != 0.0f)
        {
            // Example: a current speed of 1.0 with a factor of 0.5 gives 0.5, and OnEnd divides by
            // 0.5 to return to 1.0. Other multiplicative changes made in between are kept, because
            // the operations commute.
            battleModel.AnimationSpeedModifier *= _speedModifier;
            // Listeners receive the resulting absolute speed rather than the factor.
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(
                BattleModel.CombatAnimationSpeedApplyModifierEventName,
                battleModel.AnimationSpeedModifier));
        }
        else
        {
            LoggingManager.Log("ChoreographyNodeApplySpeedModifier::OnStart _speedModifier (" + _speedModifier + ") can't be zero");
        }
    }
    public void OnUpdate(long id,
        BattleModel battleModel,
        string sourcePerformerID,
        List<string> targetPerformerIDs,
        int framesSinceStart,
        float frameTimeSinceStart)
    {
    }
    public void ForceUpdate(long id,
        BattleModel battleModel,
        string sourcePerformerID,
        List<string> targetPerformerIDs,
        int framesSinceStart,
        float frameTimeSinceStart)
    {
    }
    public void OnEnd(long id,
        BattleModel battleModel,
        string sourcePerformerID,
        List<string> targetPerformerIDs)
    {
        // Undone only for runs whose OnStart passed the instigator check.
        if (_appliedIds == null || !_appliedIds.Remove(id))
        {
            return;
        }

        if(_speedModifier != 0.0f)
        {
            // Division reverses the multiplication from OnStart, though float rounding can leave a
            // tiny residue over many runs.
            battleModel.AnimationSpeedModifier /= _speedModifier;
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(
                BattleModel.CombatAnimationSpeedApplyModifierEventName,
                battleModel.AnimationSpeedModifier));
        }
        else
        {
            LoggingManager.Log("ChoreographyNodeApplySpeedModifier::OnEnd _speedModifier (" + _speedModifier + ") can't be zero");
        }
    }

    /// <summary>
    /// Returns false for any instigator value outside the three listed cases. Both player cases
    /// require the source performer, looked up in the current layout, to belong to the attacker
    /// faction.
    /// </summary>
    private bool ShouldApply(BattleModel battleModel, string sourcePerformerID)
    {
        bool shouldApply = false;
        TacticalPerformer performer;

        switch (_instigator)
        {
            case SpeedModifierInstigator.PlayerControlHero:
                performer = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID);
                if (BattleManager.AttackerFactionID == performer.Config.FactionID)
                {
                    // For the hero mode, the source also qualifies when no last instigator is set,
                    // not only when it is the last instigator itself.
                    if (battleModel.LastInstigator == null || battleModel.LastInstigator.Id == sourcePerformerID)
                    {
                        shouldApply = true;
                    }
                }
                break;

            case SpeedModifierInstigator.PlayerControlTeam:
                performer = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID);
                if (BattleManager.AttackerFactionID == performer.Config.FactionID)
                {
                    shouldApply = true;
                }
                break;

            case SpeedModifierInstigator.All:
                shouldApply = true; // Just apply it.
                break;
        }

        return shouldApply;
    }
}
