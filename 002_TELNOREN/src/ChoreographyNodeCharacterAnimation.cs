/*
 * Plays an animation state on the source performer for one step, and supplies geometry helpers for
 * where a moving character should end up and which way it should face. CalculateEndPoint picks a
 * configured distance by offset and measures it from the chosen attachment along the line from the
 * target toward the origin. CalculateEndFacing returns a direction from that end point; the static
 * FacingOverride, which the camera animation node sets during a shot, takes precedence over the
 * node's own facing. OnStart requests the state with a cross-fade, and ForceUpdate jumps the
 * source's animation controller to a given frame.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoreographyNodeCharacterAnimation : IChoreographyNode
{
    [SerializeField] int _startFrame;
    [SerializeField] int _frames;
    [SerializeField] int _frameOffsetFromStart;
    [SerializeField] CombatActionMotion _motion;
    [SerializeField] CombatActionOffset _offset;
    [SerializeField] CombatActionFacing _facing;
    [SerializeField] CombatAttachment _attachment = CombatAttachment.Target;
    [SerializeField] AnimationAction _state;
    /// <summary>
    /// Create keeps this default when it is passed 0.
    /// </summary>
    [SerializeField] float _crossFadeDuration = CrossFade.DefaultFadeDuration;

    public static readonly string TypeID = "CharacterAnimation";
    /// <summary>
    /// Shared by all instances. Null means each node uses its own _facing.
    /// </summary>
    public static CombatActionFacing? FacingOverride;

    public string Type { get { return TypeID; } }
    public int StartFrame { get { return _startFrame; } }
    public int Frames { get { return _frames; } }
    public int FrameOffsetFromStart { get { return _frameOffsetFromStart; } }
    public CombatActionMotion Motion { get { return _motion; } }
    public CombatAttachment Attachment { get { return _attachment; } }
    public CombatActionOffset Offset { get { return _offset; } }
    public CombatActionFacing Facing { get { return _facing; } }
    public AnimationAction State { get { return _state; } }
    public float CrossFadeDuration { get { return _crossFadeDuration; } }

    public static ChoreographyNodeCharacterAnimation Create(
        int startFrame,
        int frames,
        CombatActionMotion motion,
        CombatAttachment attachment,
        CombatActionOffset offset,
        CombatActionFacing facing,
        AnimationAction state,
        float crossFadeDuration,
        int frameOffset)
    {
        ChoreographyNodeCharacterAnimation instance = new ChoreographyNodeCharacterAnimation();
        instance._startFrame = startFrame;
        instance._frames = frames;
        instance._motion = motion;
        instance._attachment = attachment;
        instance._offset = offset;
        instance._facing = facing;
        instance._state = state;
        instance._frameOffsetFromStart = frameOffset;
        // Zero means use the default, so a zero-length fade cannot be set through Create.
        if(crossFadeDuration != 0f)
        {
            instance._crossFadeDuration = crossFadeDuration;
        }

        return instance;
    }

    public Vector3 CalculateEndPoint(TacticalEncounterLayout layout, GlobalConfigManager configs, int factionId, Vector3 originPoint, Vector3 targetPoint)
    {
        // Points from the target back toward the origin, so a positive distance moves the point
        // toward the origin side. With origin (0,0,0), target (10,0,0), Target attachment and
        // distance 2, the result is (8,0,0). If origin equals target, the direction is zero and
        // distance has no effect.
        Vector3 unitDirection = (originPoint - targetPoint).normalized;

        float distance = 0f;
        switch(_offset)
        {
            case CombatActionOffset.OnTopOf:
                distance = 0f;
                break;
            case CombatActionOffset.Closest:
                // Indices 0 to 3 run from Closest to Furthest, so the config array needs at least
                // four entries for Furthest.
                distance = configs.rpgNodeAttackPointDistances[0];
                break;
            case CombatActionOffset.Close:
                distance = configs.rpgNodeAttackPointDistances[1];
                break;
            case CombatActionOffset.Far:
                distance = configs.rpgNodeAttackPointDistances[2];
                break;
            case CombatActionOffset.Furthest:
                distance = configs.rpgNodeAttackPointDistances[3];
                break;
        }

        Vector3 result = Vector3.zero;
        // Attachment values not handled here leave the result at Vector3.zero.
        switch(_attachment)
        {
            case CombatAttachment.Actor:
                result = originPoint + unitDirection * distance;
                break;
            case CombatAttachment.Target:
                result = targetPoint + unitDirection * distance;
                break;
            case CombatAttachment.ActorTeamCenter:
                result = layout.GetTeamCenter(factionId) + unitDirection * distance;
                break;
            case CombatAttachment.TargetTeamCenter:
                // Same opposing-team rule as the camera node: faction 0 maps to 1 and 1 maps to 0.
                result = layout.GetTeamCenter((factionId + 1) % 2) + unitDirection * distance;
                break;
            case CombatAttachment.EncounterCenter:
                result = layout.GetBattleCenter() + unitDirection * distance;
                break;
        }

        return result;
    }

    /// <summary>
    /// The result is not normalized, so apart from TeamFacing its length is the distance from the
    /// end point. It is zero when the end point sits on the point being faced.
    /// </summary>
    public Vector3 CalculateEndFacing(TacticalEncounterLayout layout, int factionId, Vector3 originPoint, Vector3 targetPoint, Vector3 endPoint)
    {
        CombatActionFacing facing = ChoreographyNodeCharacterAnimation.FacingOverride ?? _facing;

        // The Vector2 zero converts to a Vector3 zero; a facing value not handled here returns it.
        Vector3 dir = Vector2.zero;
        switch(facing)
        {
            case CombatActionFacing.Center:
                dir = layout.GetBattleCenter() - endPoint;
                break;
            case CombatActionFacing.Origin:
                dir = originPoint - endPoint;
                break;
            case CombatActionFacing.Target:
                dir = targetPoint - endPoint;
                break;
            case CombatActionFacing.TeamFacing:
                dir = layout.GetTeamFacing(factionId);
                break;
        }

        return dir;
    }

    public void CloneChoreographyHandle(AssetHandle<Object> choreoAssetHandle)
    {
    }

    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        TacticalPerformer source = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID);
        // Only the source is animated; target IDs are ignored.
        source.RequestAnimationState(_state, _crossFadeDuration);
    }

    public void OnUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
    }

    public void ForceUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
        TacticalPerformer source = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID);
        // Performers without a CharacterAnimationController are skipped when forcing a frame.
        CharacterAnimationController controller = source.GetComponent<CharacterAnimationController>();
        if(controller != null)
        {
            controller.ForceActionWithFrame(_state, framesSinceStart);
        }
    }

    public void OnEnd(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
    }
}
