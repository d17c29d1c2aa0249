using UnityEngine;

/// <summary>
/// The FloatUp behaviour of a floating text (heals, the daily drip's collection): the text rises
/// over its container's duration, as the base animation does.
/// </summary>
public class FloatUpAnimation : IFloater.Animation
{
}
