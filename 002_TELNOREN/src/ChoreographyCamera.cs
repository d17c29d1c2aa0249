/*
 * A camera move stored as an asset. It holds curves for X/Y/Z translation, Euler rotation and
 * field of view, plus a frame count. Each curve defaults to a flat zero line from time 0 to 1. The
 * factory methods and DeepCopyFrom build new curves from the source keys, so the asset never holds
 * the caller's curve objects. GetCurveByIndex and GetCurves expose the current curves in one fixed
 * order.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Choreography Camera")]
public class ChoreographyCamera : ScriptableObject
{
	/// <summary>
	/// Every default curve has two keys, at time 0 and time 1, both with value 0.
	/// </summary>
	public AnimationCurve translateX = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	public AnimationCurve translateY = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	public AnimationCurve translateZ = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	/// <summary>
	/// Quaternion components kept as obsolete fields. Only the obsolete Create writes them;
	/// DeepCopyFrom and GetCurves ignore them.
	/// </summary>
	[System.Obsolete]
	public AnimationCurve rotateX = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	[System.Obsolete]
	public AnimationCurve rotateY = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	[System.Obsolete]
	public AnimationCurve rotateZ = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	[System.Obsolete]
	public AnimationCurve rotateW = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	public AnimationCurve eulerRotateX = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	public AnimationCurve eulerRotateY = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	public AnimationCurve eulerRotateZ = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	/// <summary>
	/// Field of view also defaults to 0 at both keys.
	/// </summary>
	public AnimationCurve fov = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(0f, 0f),
		new Keyframe(1f, 0f)
	});

	public int totalFrames = 1;

	[System.Obsolete]
	public static ChoreographyCamera Create(AnimationCurve translateX, AnimationCurve translateY, AnimationCurve translateZ, AnimationCurve rotateX, AnimationCurve rotateY, AnimationCurve rotateZ, AnimationCurve rotateW, AnimationCurve fov, int totalFrames)
	{
		ChoreographyCamera choreographyCamera = ScriptableObject.CreateInstance<ChoreographyCamera>();
		// A new curve built from each argument's keys gives the asset its own curve objects. A
		// null argument throws here.
		choreographyCamera.translateX = new AnimationCurve(translateX.keys);
		choreographyCamera.translateY = new AnimationCurve(translateY.keys);
		choreographyCamera.translateZ = new AnimationCurve(translateZ.keys);
		choreographyCamera.rotateX = new AnimationCurve(rotateX.keys);
		choreographyCamera.rotateY = new AnimationCurve(rotateY.keys);
		choreographyCamera.rotateZ = new AnimationCurve(rotateZ.keys);
		choreographyCamera.rotateW = new AnimationCurve(rotateW.keys);
		choreographyCamera.fov = new AnimationCurve(fov.keys);
		choreographyCamera.totalFrames = totalFrames;
		return choreographyCamera;
	}

	/// <summary>
	/// The Euler-based factory leaves the obsolete quaternion curves at their defaults.
	/// </summary>
	public static ChoreographyCamera Create(AnimationCurve translateX, AnimationCurve translateY, AnimationCurve translateZ, AnimationCurve eulerRotateX, AnimationCurve eulerRotateY, AnimationCurve eulerRotateZ, AnimationCurve fov, int totalFrames)
	{
		ChoreographyCamera choreographyCamera = ScriptableObject.CreateInstance<ChoreographyCamera>();
		choreographyCamera.translateX = new AnimationCurve(translateX.keys);
		choreographyCamera.translateY = new AnimationCurve(translateY.keys);
		choreographyCamera.translateZ = new AnimationCurve(translateZ.keys);
		choreographyCamera.eulerRotateX = new AnimationCurve(eulerRotateX.keys);
		choreographyCamera.eulerRotateY = new AnimationCurve(eulerRotateY.keys);
		choreographyCamera.eulerRotateZ = new AnimationCurve(eulerRotateZ.keys);
		choreographyCamera.fov = new AnimationCurve(fov.keys);
		choreographyCamera.totalFrames = totalFrames;
		return choreographyCamera;
	}

	/// <summary>
	/// Only the frame count changes; the curve keys are not rescaled.
	/// </summary>
	public void UpdateAnimationLength(int numFrames)
	{
		this.totalFrames = numFrames;
	}

	public void DeepCopyFrom(ChoreographyCamera source)
	{
		// The asset's name is copied along with the Euler curves, translation curves, field of
		// view and frame count.
		base.name = source.name;
		this.translateX = new AnimationCurve(source.translateX.keys);
		this.translateY = new AnimationCurve(source.translateY.keys);
		this.translateZ = new AnimationCurve(source.translateZ.keys);
		this.eulerRotateX = new AnimationCurve(source.eulerRotateX.keys);
		this.eulerRotateY = new AnimationCurve(source.eulerRotateY.keys);
		this.eulerRotateZ = new AnimationCurve(source.eulerRotateZ.keys);
		this.fov = new AnimationCurve(source.fov.keys);
		this.totalFrames = source.totalFrames;
	}

	public AnimationCurve GetCurveByIndex(int index)
	{
		switch (index)
		{
		// Indices 0–5 are translation then Euler rotation, and both 6 and 7 return fov. So for
		// 0–6, GetCurveByIndex(i) equals GetCurves()[i].
		case 0:
			return this.translateX;
		case 1:
			return this.translateY;
		case 2:
			return this.translateZ;
		case 3:
			return this.eulerRotateX;
		case 4:
			return this.eulerRotateY;
		case 5:
			return this.eulerRotateZ;
		case 6:
		case 7:
			return this.fov;
		// Any other index gives null, so callers must check.
		default:
			return null;
		}
	}

	public AnimationCurve[] GetCurves()
	{
		// These are the asset's live curve objects, so editing them changes the asset.
		return new AnimationCurve[]
		{
			this.translateX,
			this.translateY,
			this.translateZ,
			this.eulerRotateX,
			this.eulerRotateY,
			this.eulerRotateZ,
			this.fov
		};
	}
}
