using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Node that starts a VFX
/// </summary>
[Serializable]
public class ChoreographyNodeVFX : IChoreographyNode
{
    /// <summary>
    /// Type ID to be put into json
    /// </summary>
    public static readonly string TypeID = "VFX";

    [SerializeField]
    private int _startFrame = 0;
    [SerializeField]
    private VFXBase _prefab = null;
    [SerializeField]
    private bool _hasColorTint = false;
    [SerializeField]
    private Color _colorTint = Color.white;
    [SerializeField]
    private CombatAttachment _startAttachment;
    [SerializeField]
    private CombatAttachment _endAttachment;
    [SerializeField]
    private string _startBone;
    [SerializeField]
    private string _endBone;

    /// <summary>
    /// Not serialized, so it is never saved with the node; it is only set at runtime through
    /// CloneChoreographyHandle.
    /// </summary>
    [NonSerialized]
    private AssetHandle<UnityEngine.Object> _choreoAssetHandle = null;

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

    public VFXBase Prefab  { get { return _prefab; } }
    public bool HasColorTint { get { return _hasColorTint; } }
    public Color ColorTint { get { return _colorTint; } }
    public CombatAttachment StartAttachment { get { return _startAttachment; } }
    public CombatAttachment EndAttachment { get { return _endAttachment; } }
    public string StartBone { get { return _startBone; } }
    public string EndBone { get { return _endBone; } }


    /// <summary>
    /// Factory method here to spawn VFX nodes
    /// </summary>
    /// <param name="startFrame">Frame when event should start</param>
    /// <param name="prefab">VFX prefab to use</param>
    /// <param name="hasColorTint">Override the imported particle effect with this color</param>
    /// <param name="colorTint">Color to override with</param>
    /// <param name="startAttachment">What attachment to attach the tether to</param>
    /// <param name="endAttachment">What attachment to attach the tether to</param>
    /// <param name="startBone">Name of the bone to attach to (only applicable if the startAttachment is CombatAttachment.Actor)</param>
    /// <param name="endBone">Name of the bone to attach to (only applicable if the endAttachment is CombatAttachment.Target)</param>
    /// <returns>The node</returns>
    public static ChoreographyNodeVFX Create(int startFrame, VFXBase prefab, bool hasColorTint, Color colorTint, CombatAttachment startAttachment, CombatAttachment endAttachment, string startBone, string endBone)
    {
        return new ChoreographyNodeVFX
        {
            _startFrame = startFrame,
            _prefab = prefab,
            _hasColorTint = hasColorTint,
            _colorTint = colorTint,
            _startAttachment = startAttachment,
            _endAttachment = endAttachment,
            _startBone = startBone,
            _endBone = endBone,
        };
    }

    /// <summary>
    /// Stores a private clone rather than the caller's handle, and a null argument clears any
    /// earlier clone.
    /// </summary>
    public void CloneChoreographyHandle(AssetHandle<UnityEngine.Object> choreoAssetHandle)
    {
        // Reset first so a repeated call with null does not keep an older clone.
        _choreoAssetHandle = null;
        if (choreoAssetHandle != null)
        {
            _choreoAssetHandle = choreoAssetHandle.Clone();
        }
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
        // The assert does not stop execution, so a null battle model still fails on the next line.
        DebugUtils.Assert(battleModel != null, "ChoreographyNodeFVX (OnStart): Trying to start a VFX but the battle model is null, id= " + id);
        TacticalEncounterLayout layout = battleModel.EncounterNodes.SelectedLayout;
        TacticalPerformer sourcePerformer = battleModel.GetPerformerByIdInCurrentLayout(sourcePerformerID, false);
        // If they are the same then we only spawn the 1, source does the attachment
        if (_startAttachment == _endAttachment)
        {
            switch (_startAttachment)
            {
                case CombatAttachment.Actor:
                    CreateVFX(battleModel, layout, sourcePerformer, sourcePerformer, _choreoAssetHandle);
                    break;
                case CombatAttachment.Target:
                    // Target mode reads targetPerformerIDs.Count without a null check, unlike the
                    // else branch below, so a null list throws here.
                    for (int i = 0, c = targetPerformerIDs.Count; i < c; ++i)
                    {
                        string performerID = targetPerformerIDs[i];
                        TacticalPerformer targetPerformer = battleModel.GetPerformerByIdInCurrentLayout(performerID, false);
                        CreateVFX(battleModel, layout, targetPerformer, targetPerformer, _choreoAssetHandle);
                    }
                    break;
                // Only one effect for the actor's team, because every position comes from the
                // source performer's faction centre.
                case CombatAttachment.ActorTeamCenter:
                    CreateVFX(battleModel, layout, sourcePerformer, sourcePerformer, _choreoAssetHandle);
                    break;
                // One effect per distinct faction among the targets. For example, targets from
                // factions 2, 2 and 5 give two effects, placed at the first target seen from each
                // faction.
                case CombatAttachment.TargetTeamCenter:
                    List<int> factionIDs = new List<int>();
                    for (int i = 0, c = targetPerformerIDs.Count; i < c; ++i)
                    {
                        string performerID = targetPerformerIDs[i];
                        TacticalPerformer targetPerformer = battleModel.GetPerformerByIdInCurrentLayout(performerID, false);
                        // Config is read without a null check, so every target ID must resolve to
                        // a performer in the current layout.
                        if (!factionIDs.Contains(targetPerformer.Config.FactionID))
                        {
                            factionIDs.Add(targetPerformer.Config.FactionID);
                            CreateVFX(battleModel, layout, targetPerformer, targetPerformer, _choreoAssetHandle);
                        }
                    }
                    break;
                case CombatAttachment.EncounterCenter:
                    // No performer is needed, because the battle centre depends only on the
                    // layout.
                    CreateVFX(battleModel, layout, null, null, _choreoAssetHandle);
                    break;
                default:
                    break;
            }
        }
        else if (targetPerformerIDs != null)
        {
            for (int i = 0, c = targetPerformerIDs.Count; i < c; ++i)
            {
                string performerID = targetPerformerIDs[i];
                TacticalPerformer targetPerformer = battleModel.GetPerformerByIdInCurrentLayout(performerID, false);
                CreateVFX(battleModel, layout, sourcePerformer, targetPerformer, _choreoAssetHandle);
            }
        }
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

    /// <summary>
    /// Each call spawns one effect and gives it its own clone of the asset handle.
    /// </summary>
    private void CreateVFX(BattleModel battleModel, TacticalEncounterLayout layout, TacticalPerformer sourcePerformer, TacticalPerformer targetPerformer, AssetHandle<UnityEngine.Object> bundleAssetHandle)
    {
        Transform startTransform;
        Transform endTransform;
        Vector3 startPos;
        Vector3 endPos;
        // Both ends are resolved before the effect is cloned, so a failed lookup throws before
        // anything is spawned.
        GetAttachmentAndPosition(layout, _startAttachment, _startBone, sourcePerformer, targetPerformer, out startTransform, out startPos);
        GetAttachmentAndPosition(layout, _endAttachment, _endBone, sourcePerformer, targetPerformer, out endTransform, out endPos);

        VFXBase newVFX = battleModel.VFXManager.CloneEffectFromObject<VFXBase>(_prefab);
        // The assert only logs, so a failed clone skips the setup below and spawns nothing.
        DebugUtils.Assert(newVFX != null, "Unable to find VFX for ", _prefab);
        if (newVFX != null)
        {
            // Cleared before the optional clone, so a reused instance never keeps an earlier
            // handle.
            newVFX.bundleAssetHandle = null;
            if (bundleAssetHandle != null)
            {
                newVFX.bundleAssetHandle = bundleAssetHandle.Clone();
            }
            // The tint is applied before StartEffect, so it is in place when the particles begin.
            if (_hasColorTint)
            {
                newVFX.OverrideParticleSystemColor(_colorTint);
            }
            // Attachment points are set before the start positions are given. Team and battle
            // centres pass a null transform, which leaves that end at a fixed point.
            newVFX.SetAttactmentPoints(startTransform, endTransform);
            newVFX.StartEffect(startPos, endPos);
        }
    }

    /// <summary>
    /// For performer kinds it returns a transform to follow and its current position. For centre
    /// kinds it returns a null transform and a world point. Unknown kinds return null and
    /// Vector3.zero.
    /// </summary>
    private void GetAttachmentAndPosition(TacticalEncounterLayout layout, CombatAttachment attachment, string bone, TacticalPerformer sourcePerformer, TacticalPerformer targetPerformer, out Transform t, out Vector3 pos)
    {
        t = null;
        pos = Vector3.zero;
        switch (attachment)
        {
            case CombatAttachment.Actor:
                // The performer's root transform is the fallback when no bone is named or no
                // animation controller is found.
                t = sourcePerformer.transform;
                if (!string.IsNullOrEmpty(bone))
                {
                    CharacterAnimationController c = sourcePerformer.GetComponentInChildren<CharacterAnimationController>();
                    if (c != null)
                    {
                        // Whatever GetBoneTransform returns replaces the root, and pos is read
                        // from it on the next step.
                        t = c.GetBoneTransform(bone);
                    }
                }
                pos = t.position;
                break;
            case CombatAttachment.Target:
                t = targetPerformer.transform;
                if (!string.IsNullOrEmpty(bone))
                {
                    CharacterAnimationController c = targetPerformer.GetComponentInChildren<CharacterAnimationController>();
                    if (c != null)
                    {
                        t = c.GetBoneTransform(bone);
                    }
                }
                pos = t.position;
                break;
            case CombatAttachment.ActorTeamCenter:
                t = null;
                // Only the faction is used here, so any performer of that faction gives the same
                // centre.
                pos = layout.GetTeamCenter(sourcePerformer.Config.FactionID);
                break;
            case CombatAttachment.TargetTeamCenter:
                t = null;
                pos = layout.GetTeamCenter(targetPerformer.Config.FactionID);
                break;
            case CombatAttachment.EncounterCenter:
                t = null;
                pos = layout.GetBattleCenter();
                break;
            default:
                break;
        }
    }
}
