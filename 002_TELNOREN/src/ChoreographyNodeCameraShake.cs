/*
 * Requests a camera shake for one choreography step by queuing its shake settings as an event
 * rather than moving the camera itself. OnStart queues a normal shake. ForceUpdate queues a forced
 * shake tagged with the whole frames elapsed, so a shake can be resumed mid-way. Both copy the
 * node's frame length into the shared settings object before queuing.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoreographyNodeCameraShake : IChoreographyNode
{
    [System.Serializable]
    public class ShakeData
    {
        public Vector3 vibrationalDirection = Vector3.up;
        public float instability = 1f;
        public float strength = 1f;
        public float speed = 3f;
        public int complexity = 5;
        public float smoothness = 0.25f;
        public float dampen = 0f;

        /// <summary>
        /// Not saved with the node's data; OnStart and ForceUpdate overwrite it with _frames before
        /// each queued event.
        /// </summary>
        [System.NonSerialized]
        public int frames = 8;

        public ShakeData() { }

        public ShakeData(Vector3 vibrationalDirection_, float instability_, float strength_, float speed_, int complexity_, float smoothness_, float dampen_)
        {
            vibrationalDirection = vibrationalDirection_;
            instability = instability_;
            strength = strength_;
            speed = speed_;
            complexity = complexity_;
            smoothness = smoothness_;
            dampen = dampen_;
        }
    }

    /// <summary>
    /// Pairs the shake settings with the frame at which a forced shake should be shown.
    /// </summary>
    public class ForcedShakeData
    {
        public int currentFrame;
        public ShakeData data;
    }

    [SerializeField] int _startFrame;
    [SerializeField] int _frames;
    [SerializeField] ShakeData _data;

    public static readonly string TypeID = "CameraShake";

    public string Type { get { return TypeID; } }
    public int StartFrame { get { return _startFrame; } }
    public int Frames { get { return _frames; } }
    public int FrameOffsetFromStart { get { return 0; } }
    public ShakeData Data { get { return _data; } }

    public static ChoreographyNodeCameraShake Create(int startFrame, int frames, ShakeData data)
    {
        return new ChoreographyNodeCameraShake()
        {
            _startFrame = startFrame,
            _frames = frames,
            _data = data
        };
    }

    public void CloneChoreographyHandle(AssetHandle<Object> choreoAssetHandle)
    {
    }

    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
        // The event carries this same _data object, so frames has to be written before queuing.
        _data.frames = _frames;
        battleModel.EventManager.QueueEvent(new ObjectEvent(CombatCamera.CameraShakeEvent, _data));
    }

    public void OnUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
    }

    public void ForceUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart)
    {
        _data.frames = _frames;
        // currentFrame is framesSinceStart, the whole-frame count, not the fractional frame time.
        battleModel.EventManager.QueueEvent(new ObjectEvent(CombatCamera.ForceCameraShakeEvent, new ForcedShakeData() { currentFrame = framesSinceStart, data = _data }));
    }

    public void OnEnd(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
    }
}
