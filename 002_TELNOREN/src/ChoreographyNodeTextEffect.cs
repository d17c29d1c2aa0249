/*
 * Holds text-effect settings as serialized data with read-only accessors: a localization key, a
 * color name, an icon sprite name and a behavior. Every lifecycle method is empty, so the node
 * only has an effect through code that reads these properties. It reports zero frames and no
 * offset.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoreographyNodeTextEffect : IChoreographyNode
{
    [SerializeField] int _startFrame;
    [SerializeField] string _locKey;
    [SerializeField] string _colorName;
    [SerializeField] string _iconSpriteName;
    [SerializeField] string _behavior;

    public static readonly string TypeID = "TextEffect";

    public string Type { get { return TypeID; } }
    public int StartFrame { get { return _startFrame; } }
    public string LocKey { get { return _locKey; } }
    public string ColorName { get { return _colorName; } }
    public string IconSpriteName { get { return _iconSpriteName; } }
    public string Behavior { get { return _behavior; } }
    public int Frames { get { return 0; } }
    public int FrameOffsetFromStart { get { return 0; } }

    /// <summary>
    /// Stores the strings as given, without checking for null or empty values.
    /// </summary>
    public static ChoreographyNodeTextEffect Create(int startFrame, string locKey, string colorName, string iconSpriteName, string behavior)
    {
        return new ChoreographyNodeTextEffect()
        {
            _startFrame = startFrame,
            _locKey = locKey,
            _colorName = colorName,
            _iconSpriteName = iconSpriteName,
            _behavior = behavior
        };
    }

    public void CloneChoreographyHandle(AssetHandle<Object> choreoAssetHandle)
    {
    }

    /// <summary>
    /// Playing the node changes nothing by itself.
    /// </summary>
    public void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs)
    {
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
