/*
 * Stages a cinematic camera shot for one choreography step. When the step starts, it moves the
 * source performer to stand a configured distance from the average position of its enemy targets
 * and turns those targets to face back at it. It then hands the combat camera a procedural
 * strategy anchored midway between two attachment points. While the shot runs, ForceUpdate drives
 * the strategy's frame directly and a static facing override makes character animation nodes face
 * their target. OnEnd returns the source and each target to its origin, restores the tactical
 * camera and clears the cached references. Started and ended events on the battle's event manager
 * bracket the shot.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoreographyNodeCameraAnimation : IChoreographyNode
{
    /// <summary>
    /// Set in SetupCamera and nulled in OnEnd, so it is null outside a running shot; ForceUpdate
    /// and OnEnd both check it before use.
    /// </summary>
    private CombatCameraProceduralStrategy _strategyProcedural;
    /// <summary>
    /// Found in the scene when the shot starts so that OnEnd can switch that same camera back to
    /// tactical mode.
    /// </summary>
    private CombatCamera _combatCamera;

    [SerializeField] int _startFrame;
    [SerializeField] int _frames;
    /// <summary>
    /// Lets the camera animation begin partway in: it is passed to Activate and added to the frame
    /// time in ForceUpdate, so an offset of 10 with 5.5 frames elapsed drives frame 15.5.
    /// </summary>
    [SerializeField] int _frameOffsetFromStart;
    [SerializeField] CombatAbilityCamera _abilityCameraPrefab;
    [SerializeField] ChoreographyCamera _cameraPrefab;
    [SerializeField] CombatAttachment _sourceAttachment;
    [SerializeField] CombatAttachment _targetAttachment = CombatAttachment.Target;

    public static readonly string TypeID = "CameraAnimation";
    public static readonly string CinematicCameraStartedEvent = "CinematicCameraStartedEvent";
    public static readonly string CinematicCameraEndedEvent = "CinematicCameraEndedEvent";

    public string Type { get { return TypeID; } }
    public int StartFrame { get { return _startFrame; } }
    public CombatAbilityCamera AbilityCameraPrefab { get { return _abilityCameraPrefab; } }

    public ChoreographyCamera CameraPrefab
    {
        get { return _cameraPrefab; }
        set { _cameraPrefab = value; }
    }

    public int Frames { get { return _frames; } }
    public int FrameOffsetFromStart { get { return _frameOffsetFromStart; } }
    public CombatAttachment SourceAttachment { get { return _sourceAttachment; } }
    public CombatAttachment TargetAttachment { get { return _targetAttachment; } }

    /// <summary>
    /// Builds a node in code rather than from serialized data; playFrames becomes Frames.
    /// </summary>
    public static ChoreographyNodeCameraAnimation Create(
        int startFrame,
        ChoreographyCamera cameraPrefab,
        int playFrames,
        CombatAttachment sourceAttachment,
        CombatAttachment targetAttachment,
        int frameOffsetFromStart)
    {
        return new ChoreographyNodeCameraAnimation()
        {
            _startFrame = startFrame,
            _frames = playFrames,
            _cameraPrefab = cameraPrefab,
            _sourceAttachment = sourceAttachment,
            _targetAttachment = targetAttachment,
            _frameOffsetFromStart = frameOffsetFromStart
        };
    }

    /// <summary>
    /// Places the source cameraAbilityDistance short of targetPoint, along the line from its next
    /// origin. For example, a source at (0,0,0), a target point at (10,0,0) and a distance of 4
    /// give dir (1,0,0) and a new origin of (6,0,0). The current origin and facing are overwritten
    /// and a move is requested, so the performer walks there.
    /// </summary>
    private void SetupSourcePerformer(BattleModel battleModel, TacticalPerformer source, Vector3 targetPoint, out Vector3 dir)
    {
        Vector3 dirVector = targetPoint - source.NextOriginPoint;
        // A zero vector has no direction to normalize. If the source already stands on the target
        // point, it stays put and dir falls back to its current facing.
        if(dirVector.sqrMagnitude > 0f)
        {
            dir = dirVector.normalized;
            Vector3 targetOriginPoint = targetPoint - dir * battleModel.GlobalConfig.cameraAbilityDistance;

            source.CurrentOriginPoint = targetOriginPoint;
            source.CurrentOriginFacing = dir;
            source.RequestMoveTo(targetOriginPoint, dir);
            source.RequestMoveToNext();
        }
        else
        {
            dir = source.CurrentOriginFacing;
        }
    }

    /// <summary>
    /// Needs dir from SetupSourcePerformer. Targets of another faction go back to their configured
    /// origin point but are turned to -dir so they face the source. Same-faction targets get a
    /// plain origin reset. Every target then gets a move request.
    /// </summary>
    private void SetupTargetPerformers(BattleModel battleModel, TacticalPerformer source, List<TacticalPerformer> targets, Vector3 dir)
    {
        for (int i = 0, imax = targets.Count; i < imax; ++i)
        {
            TacticalPerformer target = targets[i];
            if(target.Config.FactionID != source.Config.FactionID)
            {
                target.CurrentOriginPoint = target.Config.OriginPoint;
                target.CurrentOriginFacing = -dir;
            }
            else
            {
                target.ResetOrigin();
            }
            target.RequestMoveToOrigin();
        }
    }

    /// <summary>
    /// Turns an attachment choice into a world point. Attachment values not handled by the switch
    /// yield Vector3.zero.
    /// </summary>
    private Vector3 GetAttachement(TacticalEncounterLayout layout, TacticalPerformer source, Vector3 targetPoint, CombatAttachment attachment)
    {
        Vector3 result = Vector3.zero;
        switch(attachment)
        {
            case CombatAttachment.Actor:
                result = source.NextOriginPoint;
                break;
            case CombatAttachment.Target:
                result = targetPoint;
                break;
            case CombatAttachment.ActorTeamCenter:
                result = layout.GetTeamCenter(source.Config.FactionID);
                break;
            case CombatAttachment.TargetTeamCenter:
                // The opposing team is found as (faction + 1) % 2: faction 0 gives 1 and faction 1
                // gives 0.
                result = layout.GetTeamCenter((source.Config.FactionID + 1) % 2);
                break;
            case CombatAttachment.EncounterCenter:
                result = layout.GetBattleCenter();
                break;
        }

        return result;
    }

    /// <summary>
    /// Must run after SetupSourcePerformer, because the source's next origin point and facing read
    /// here should reflect the move just requested. The mode is switched to procedural before that
    /// strategy is fetched.
    /// </summary>
    private void SetupCamera(BattleModel battleModel, TacticalPerformer source, List<TacticalPerformer> targets, Vector3 targetPoint)
    {
        _combatCamera = Object.FindObjectOfType<CombatCamera>();
        _combatCamera.SwitchMode(CombatCameraStrategyKey.Procedural, null);

        TacticalEncounterLayout layout = battleModel.EncounterNodes.SelectedLayout;
        Vector3 sourceBasePosition = GetAttachement(layout, source, targetPoint, _sourceAttachment);
        Vector3 targetBasePosition = GetAttachement(layout, source, targetPoint, _targetAttachment);
        // Midpoint of the two attachments, e.g. (0,0,0) and (10,0,0) give a base of (5,0,0).
        Vector3 basePosition = (sourceBasePosition + targetBasePosition) * 0.5f;
        Quaternion baseRotation = Quaternion.LookRotation(source.NextOriginFacing);

        _strategyProcedural = _combatCamera.GetStrategy(CombatCameraStrategyKey.Procedural) as CombatCameraProceduralStrategy;
        // The strategy receives the player's animation speed setting, the battle's speed modifier,
        // the base pose and the frame offset.
        _strategyProcedural.Activate(_cameraPrefab, battleModel.GetPlayerPrefsAnimationSpeed(), battleModel.AnimationSpeedModifier, basePosition, baseRotation, _frameOffsetFromStart);
    }

    public void CloneChoreographyHandle(AssetHandle<Object> choreoAssetHandle)
    {
    }

    /// <summary>
    /// Averages CurrentOriginPoint over targets whose faction differs from the source's; allies are
    /// left out of the average. Enemies at (4,0,0) and (8,0,0) give (6,0,0). With no enemies the
    /// point stays at the world origin. The source is placed first, the targets next using its
    /// direction, and the camera last.
    /// </summary>
    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        TacticalPerformer source = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID);

        int sourceFactionID = source.Config.FactionID;
        List<TacticalPerformer> targets = battleModel.GetPerformersByIdInCurrentLayout(targetPerformerIDs);
        Vector3 targetBasePosition = Vector3.zero;
        int enemyCount = 0;
        for (int i = 0, imax = targets.Count; i < imax; ++i)
        {
            TacticalPerformer target = targets[i];
            if(target.Config.FactionID != sourceFactionID)
            {
                enemyCount++;
                targetBasePosition += target.CurrentOriginPoint;
            }
        }

        // Avoids dividing by zero when the list is empty or holds only allies.
        if(enemyCount > 0)
        {
            targetBasePosition /= enemyCount;
        }

        Vector3 dir;
        SetupSourcePerformer(battleModel, source, targetBasePosition, out dir);
        SetupTargetPerformers(battleModel, source, targets, dir);

        SetupCamera(battleModel, source, targets, targetBasePosition);

        // While set, CalculateEndFacing on every character animation node uses Target in place of
        // its own facing; OnEnd clears it.
        ChoreographyNodeCharacterAnimation.FacingOverride = CombatActionFacing.Target;

        battleModel.EventManager.TriggerEvent(new ObjectEvent(ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent,
            new CinematicCameraStartEventData()
            {
                sourcePerformerID = sourcePerformerID,
                targetPerformerIDs = targetPerformerIDs
            }));
    }

    /// <summary>
    /// Does nothing; the camera frame is only set from ForceUpdate.
    /// </summary>
    public void OnUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
    }

    public void ForceUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
        if(_strategyProcedural != null)
        {
            // Uses the fractional frame time, not the whole-frame count, so the camera can sit
            // between frames.
            _strategyProcedural.currentFrame = frameTimeSinceStart + _frameOffsetFromStart;
        }
    }

    /// <summary>
    /// Every target is reset, allies included. Camera cleanup only runs if OnStart got that far.
    /// Nulling the references afterward makes a later ForceUpdate a no-op.
    /// </summary>
    public void OnEnd(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        ChoreographyNodeCharacterAnimation.FacingOverride = null;

        TacticalPerformer source = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID);
        source.ResetOrigin();
        source.RequestMoveToOrigin();

        for (int i = 0, imax = targetPerformerIDs.Count; i < imax; ++i)
        {
            string targetPerformerID = targetPerformerIDs[i];
            TacticalPerformer target = battleModel.GetPerformerByIdInCurrentLayout(targetPerformerID);
            target.ResetOrigin();
            target.RequestMoveToOrigin();
        }

        if(_strategyProcedural != null)
        {
            _strategyProcedural.Deactivate();
        }

        if(_combatCamera != null)
        {
            _combatCamera.SwitchMode(CombatCameraStrategyKey.Tactical, null);
        }

        _strategyProcedural = null;
        _combatCamera = null;

        // The ended event carries no payload, unlike the started event.
        battleModel.EventManager.TriggerEvent(new ObjectEvent(ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent, null));
    }
}
