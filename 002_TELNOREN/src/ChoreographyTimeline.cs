/*
 * Holds a combat choreography as separate serialized lists of typed nodes, one list per node kind,
 * and merges them into a single runtime list of IChoreographyNode when the asset is enabled. A
 * timeline comes from the asset menu, from Create, which adopts lists supplied by the caller, or
 * from DeepCopyFrom, which rebuilds every node from another timeline and then merges again. The
 * static helpers read that data. Duration comes from the merged list. Character position and
 * facing at a given time are replayed from the character animation nodes alone, using eased
 * interpolation over frames.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Choreography Timeline")]
public class ChoreographyTimeline : ScriptableObject
{
    [SerializeField]
    private List<ChoreographyNodeApplyDamage> _applyDamage = new List<ChoreographyNodeApplyDamage>();
    [SerializeField]
    private List<ChoreographyNodeCameraAnimation> _cameraAnimation = new List<ChoreographyNodeCameraAnimation>();
    [SerializeField]
    private List<ChoreographyNodeCameraShake> _cameraShake = new List<ChoreographyNodeCameraShake>();
    [SerializeField]
    private List<ChoreographyNodeCharacterAnimation> _characterAnimation = new List<ChoreographyNodeCharacterAnimation>();
    [SerializeField]
    private List<ChoreographyNodeHitReact> _hitReact = new List<ChoreographyNodeHitReact>();
    [SerializeField]
    private List<ChoreographyNodeTextEffect> _textEffect = new List<ChoreographyNodeTextEffect>();
    [SerializeField]
    private List<ChoreographyNodeVFX> _vfx = new List<ChoreographyNodeVFX>();
    [SerializeField]
    private List<ChoreographyNodeVisibility> _visibility = new List<ChoreographyNodeVisibility>();
    [SerializeField]
    private List<ChoreographyNodeEvent> _gameEvent = new List<ChoreographyNodeEvent>();
    [SerializeField]
    private List<ChoreographyNodeApplySpeedModifier> _applySpeedModifier = new List<ChoreographyNodeApplySpeedModifier>();

    /// <summary>
    /// Not serialized, so it is empty on load until OnEnable fills it; it holds the same node
    /// objects as the typed lists rather than separate ones.
    /// </summary>
    private List<IChoreographyNode> _nodes = new List<IChoreographyNode>();

    /// <summary>
    /// The getters return the live lists, so a caller that adds or removes nodes changes the asset
    /// directly, but Nodes only shows such edits after the next OnEnable.
    /// </summary>
    public List<ChoreographyNodeApplyDamage> ApplyDamage => _applyDamage;
    public List<ChoreographyNodeCameraAnimation> CameraAnimation => _cameraAnimation;
    public List<ChoreographyNodeCameraShake> CameraShake => _cameraShake;
    public List<ChoreographyNodeCharacterAnimation> CharacterAnimation => _characterAnimation;
    public List<ChoreographyNodeHitReact> HitReact => _hitReact;
    public List<ChoreographyNodeTextEffect> TextEffect => _textEffect;
    public List<ChoreographyNodeVFX> Vfx => _vfx;
    public List<ChoreographyNodeVisibility> Visibility => _visibility;
    public List<ChoreographyNodeEvent> GameEvent => _gameEvent;
    public List<ChoreographyNodeApplySpeedModifier> ApplySpeedModifier => _applySpeedModifier;

    /// <summary>
    /// Node list generated at runtime.
    /// </summary>
    public List<IChoreographyNode> Nodes => _nodes;

    /// <summary>
    /// The call order sets the order of Nodes: character animation first, then camera animation,
    /// camera shake, hit react, damage and the rest as listed. Each call appends without clearing,
    /// so OnDisable must run before this runs again, or every node would be listed twice.
    /// </summary>
    private void OnEnable()
    {
        AddToNodes(_characterAnimation);
        AddToNodes(_cameraAnimation);
        AddToNodes(_cameraShake);
        AddToNodes(_hitReact);
        AddToNodes(_applyDamage);
        AddToNodes(_textEffect);
        AddToNodes(_vfx);
        AddToNodes(_visibility);
        AddToNodes(_gameEvent);
        AddToNodes(_applySpeedModifier);
    }

    /// <summary>
    /// Empties the merged list; DeepCopyFrom calls this before replacing the typed lists so the
    /// nodes of the old lists are dropped.
    /// </summary>
    private void OnDisable()
    {
        _nodes.Clear();
    }

    /// <summary>
    /// Appends the entries in index order; an empty list adds nothing and a null list throws on
    /// Count.
    /// </summary>
    private void AddToNodes<T>(List<T> list) where T : IChoreographyNode
    {
        for (int i = 0, count = list.Count; i < count; i++)
        {
            T node = list[i];
            _nodes.Add(node);
        }
    }

    /// <summary>
    /// Builds a timeline in code. The given lists are stored as they are, not copied, so the caller
    /// and the timeline share them. None may be null, because OnEnable, DeepCopyFrom and the
    /// validation all walk each list without checks.
    /// </summary>
    public static ChoreographyTimeline Create(
        List<ChoreographyNodeApplyDamage> applyDamage,
        List<ChoreographyNodeCameraAnimation> cameraAnimation,
        List<ChoreographyNodeCameraShake> cameraShake,
        List<ChoreographyNodeCharacterAnimation> characterAnimation,
        List<ChoreographyNodeHitReact> hitReact,
        List<ChoreographyNodeTextEffect> textEffect,
        List<ChoreographyNodeVFX> vfx,
        List<ChoreographyNodeVisibility> visibility,
        List<ChoreographyNodeEvent> gameEvent,
        List<ChoreographyNodeApplySpeedModifier> applySpeedModifier
    )
    {
        ChoreographyTimeline instance = ScriptableObject.CreateInstance<ChoreographyTimeline>();
        instance._applyDamage = applyDamage;
        instance._cameraAnimation = cameraAnimation;
        instance._cameraShake = cameraShake;
        instance._characterAnimation = characterAnimation;
        instance._hitReact = hitReact;
        instance._textEffect = textEffect;
        instance._vfx = vfx;
        instance._visibility = visibility;
        instance._gameEvent = gameEvent;
        instance._applySpeedModifier = applySpeedModifier;

        return instance;
    }

    /// <summary>
    /// Replaces this timeline's content with fresh lists whose nodes are built again through each
    /// node type's Create from the source's values. Only the values handed to Create carry over to
    /// the copy. Every list of the source must be non-null.
    /// </summary>
    public void DeepCopyFrom(ChoreographyTimeline source)
    {
        OnDisable(); // Make sure the nodes are refreshed correctly during playback
        
        // The Unity object name is copied too, so the copy shows under the source's name.
        name = source.name;

        _applyDamage = new List<ChoreographyNodeApplyDamage>();
        _cameraAnimation = new List<ChoreographyNodeCameraAnimation>();
        _cameraShake = new List<ChoreographyNodeCameraShake>();
        _characterAnimation = new List<ChoreographyNodeCharacterAnimation>();
        _hitReact = new List<ChoreographyNodeHitReact>();
        _textEffect = new List<ChoreographyNodeTextEffect>();
        _vfx = new List<ChoreographyNodeVFX>();
        _visibility = new List<ChoreographyNodeVisibility>();
        _gameEvent = new List<ChoreographyNodeEvent>();
        _applySpeedModifier = new List<ChoreographyNodeApplySpeedModifier>();

        for (int i = 0; i < source._applyDamage.Count; i++)
        {
            var original = source._applyDamage[i];
            _applyDamage.Add(ChoreographyNodeApplyDamage.Create(original.StartFrame));
        }

        for (int i = 0; i < source._cameraAnimation.Count; i++)
        {
            var original = source._cameraAnimation[i];
            _cameraAnimation.Add(ChoreographyNodeCameraAnimation.Create(original.StartFrame, original.CameraPrefab, original.Frames,
                original.SourceAttachment, original.TargetAttachment, original.FrameOffsetFromStart));
        }

        for (int i = 0; i < source._cameraShake.Count; i++)
        {
            var original = source._cameraShake[i];
            _cameraShake.Add(ChoreographyNodeCameraShake.Create(original.StartFrame, original.Frames, original.Data));
        }

        for (int i = 0; i < source._characterAnimation.Count; i++)
        {
            var original = source._characterAnimation[i];
            _characterAnimation.Add(ChoreographyNodeCharacterAnimation.Create(
                original.StartFrame, original.Frames, original.Motion, original.Attachment, original.Offset,
                original.Facing, original.State, original.CrossFadeDuration, original.FrameOffsetFromStart));
        }

        for (int i = 0; i < source._hitReact.Count; i++)
        {
            var original = source._hitReact[i];
            _hitReact.Add(ChoreographyNodeHitReact.Create(original.StartFrame, original.HitReactOverridePrefab));
        }

        for (int i = 0; i < source._textEffect.Count; i++)
        {
            var original = source._textEffect[i];
            _textEffect.Add(ChoreographyNodeTextEffect.Create(original.StartFrame, original.LocKey, original.ColorName, original.IconSpriteName, original.Behavior));
        }

        for (int i = 0; i < source._vfx.Count; i++)
        {
            var original = source._vfx[i];
            _vfx.Add(ChoreographyNodeVFX.Create(original.StartFrame, original.Prefab, original.HasColorTint, original.ColorTint, original.StartAttachment, original.EndAttachment,
                original.StartBone, original.EndBone));
        }

        for (int i = 0; i < source._visibility.Count; i++)
        {
            var original = source._visibility[i];
            _visibility.Add(ChoreographyNodeVisibility.Create(original.StartFrame, original.Visibility));
        }

        for (int i = 0; i < source._gameEvent.Count; i++)
        {
            var original = source._gameEvent[i];
            _gameEvent.Add(ChoreographyNodeEvent.Create(original.StartFrame, original.GameEvent));
        }

        for (int i = 0; i < source._applySpeedModifier.Count; i++)
        {
            var original = source._applySpeedModifier[i];
            _applySpeedModifier.Add(ChoreographyNodeApplySpeedModifier.Create(original.StartFrame, original.Frames, original.SpeedModifier, original.Instigator));
        }

        // Rebuilds Nodes from the new lists; without it the merged list would stay empty after the
        // clear at the top.
        OnEnable();
    }

    /// <summary>
    /// Requires the last damage node to end strictly after the last hit react node ends. A timeline
    /// with no hit react nodes passes. Example: a hit react at frame 10 lasting 5 ends at 15, and
    /// damage at 12 lasting 4 ends at 16, so the check passes.
    /// </summary>
    public bool ValidateApplyDamageAfterHitReact()
    {
        bool isValid = true;
        int lastHitReactFrame = GetLastFrame(_hitReact);
        if (lastHitReactFrame >= 0)
        {
            int lastDamageFrame = GetLastFrame(_applyDamage);
            // Ties fail: both ending at 15 gives false. With no damage nodes lastDamageFrame is
            // -1, so any hit react node makes the timeline invalid.
            if (lastHitReactFrame >= lastDamageFrame)
            {
                isValid = false;
            }
        }

        return isValid;
    }

    /// <summary>
    /// Returns the largest StartFrame + Frames in the list, or -1 for an empty list so callers can
    /// tell "no nodes" apart from a node ending at frame 0.
    /// </summary>
    private int GetLastFrame<T>(List<T> list) where T : IChoreographyNode
    {
        int lastFrame = -1;
        for (int i = 0; i < list.Count; i++)
        {
            int nodeLastFrame = list[i].StartFrame + list[i].Frames;
            if (nodeLastFrame > lastFrame)
            {
                lastFrame = nodeLastFrame;
            }
        }

        return lastFrame;
    }
}

public static class ChoreographyTimelineHelpers
{
    /// <summary>
    /// Reads Nodes, not the typed lists, so it returns 0 when the merged list has not been filled
    /// by OnEnable or holds no nodes. Example: nodes spanning 0+10 and 5+20 give 25.
    /// </summary>
    public static int CalculateDuration(ChoreographyTimeline timeline)
    {
        int duration = 0;
        for (int i = 0, count = timeline.Nodes.Count; i < count; i++)
        {
            var node = timeline.Nodes[i];
            int phaseEnd = node.StartFrame + node.Frames;
            if (phaseEnd > duration)
            {
                duration = phaseEnd;
            }
        }

        return duration;
    }
    
    /// <summary>
    /// frameTime is a fractional frame, not seconds. It becomes progress t = (frameTime -
    /// StartFrame) / Frames, which is eased by Motion; any motion without a case stays linear.
    /// Vector3.Lerp clamps t to 0..1, so times outside the node return origin or target. Frames
    /// must be nonzero. Example: start 10, Frames 20 and frameTime 15 give t = 0.25.
    /// </summary>
    public static Vector3 LerpMovement(float frameTime, Vector3 origin, Vector3 target, ChoreographyNodeCharacterAnimation node)
    {
        float time = (frameTime - node.StartFrame) / node.Frames;
        switch (node.Motion)
        {
            case CombatActionMotion.MoveSmooth:
                // Smoothstep 3t² - 2t³: t 0.25 becomes 0.15625.
                time = time * time * (3 - 2 * time);
                break;
            case CombatActionMotion.MoveQuadEaseIn:
                time *= time;
                break;
            case CombatActionMotion.MoveQuadEaseOut:
                // Computes t(2 - t): t 0.25 becomes 0.4375.
                time = -time * (time - 2);
                break;
            case CombatActionMotion.MoveCubicEaseIn:
                time *= time * time;
                break;
            case CombatActionMotion.MoveCubicEaseOut:
                // Computes (t - 1)³ + 1: t 0.25 becomes 0.578125.
                time--;
                time = (time * time * time) + 1;
                break;
        }

        return Vector3.Lerp(origin, target, time);
    }

    /// <summary>
    /// Replays the character animation nodes in list order up to the given time, starting from the
    /// performer's origin. Nodes not yet started are skipped. Each started node either snaps the
    /// running position to its end point or interpolates from the running position, so a later node
    /// overrides what earlier nodes produced.
    /// </summary>
    public static Vector3 GetCharacterPositionDuringFrame(
        TacticalEncounterLayout layout,
        GlobalConfigManager configs,
        TacticalPerformer performer,
        ChoreographyTimeline timeline,
        Vector3 targetPoint,
        float time
    )
    {
        var currentWorldPosition = performer.CurrentOriginPoint;

        // time is in seconds. Multiplying by the framerate gives a fractional frame. The floored
        // value decides which nodes have started or finished, and the fractional one drives smooth
        // interpolation.
        float frameTime = time * CharacterAnimationController.AnimationFramerate;
        int flooredFrameTime = Mathf.FloorToInt(frameTime);
        for (int i = 0; i < timeline.CharacterAnimation.Count; i++)
        {
            var node = timeline.CharacterAnimation[i];
            if (flooredFrameTime >= node.StartFrame)
            {
                var facingID = performer.Config.FactionID;
                Vector3 moveStartPoint = performer.CurrentOriginPoint;
                // The end point is computed from the performer's origin, not from where earlier
                // nodes left the character. The lerp below starts from the running position.
                var moveEndPoint = node.CalculateEndPoint(layout, configs, facingID, moveStartPoint, targetPoint);
                // Finished nodes and Instant nodes snap to the end point. With Frames 0 the first
                // test is true as soon as the node starts, which keeps LerpMovement from dividing
                // by zero.
                if (flooredFrameTime >= node.StartFrame + node.Frames || node.Motion == CombatActionMotion.Instant)
                {
                    currentWorldPosition = moveEndPoint;
                }
                else
                {
                    currentWorldPosition = LerpMovement(frameTime, currentWorldPosition, moveEndPoint, node);
                }
            }
        }

        return currentWorldPosition;
    }

    /// <summary>
    /// Mirrors the position replay for facing. It starts from the performer's origin facing and
    /// passes the given position to CalculateEndFacing. Nodes finished or marked Instant set the
    /// end facing directly, and nodes in progress interpolate toward it with the same easing.
    /// </summary>
    public static Vector3 GetCharacterFacingDuringFrame(
        TacticalEncounterLayout layout,
        GlobalConfigManager configs,
        TacticalPerformer performer,
        ChoreographyTimeline timeline,
        Vector3 targetPoint,
        Vector3 position,
        float time
    )
    {
        var currentWorldFacing = performer.CurrentOriginFacing;

        float frameTime = time * CharacterAnimationController.AnimationFramerate;
        int flooredFrameTime = Mathf.FloorToInt(frameTime);
        for (int i = 0; i < timeline.CharacterAnimation.Count; i++)
        {
            var node = timeline.CharacterAnimation[i];
            if (flooredFrameTime >= node.StartFrame)
            {
                var facingID = performer.Config.FactionID;
                Vector3 moveStartPoint = performer.CurrentOriginPoint;
                var facingEndPoint = node.CalculateEndFacing(layout, facingID, moveStartPoint, targetPoint, position);
                // When the performer's origin equals the target point, no node changes facing, so
                // the origin facing is returned.
                if (moveStartPoint != targetPoint)
                {
                    if (flooredFrameTime >= node.StartFrame + node.Frames || node.Motion == CombatActionMotion.Instant)
                    {
                        currentWorldFacing = facingEndPoint;
                    }
                    else
                    {
                        currentWorldFacing = LerpMovement(frameTime, currentWorldFacing, facingEndPoint, node);
                    }
                }
            }
        }

        return currentWorldFacing;
    }
}
