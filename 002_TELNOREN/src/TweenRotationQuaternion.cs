using UnityEngine;

/// <summary>
/// Turns an object to a rotation along the shortest arc (spherical interpolation of quaternions,
/// so it never takes the long way round as Euler angles can).
/// </summary>
public class TweenRotationQuaternion : UITweener
{
	#region Fields

	public Quaternion from = Quaternion.identity;
	public Quaternion to = Quaternion.identity;

	#endregion

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.rotation = Quaternion.Slerp(from, to, factor);
	}

	/// <summary>Starts turning go from its current (world) rotation to rotation over duration seconds.</summary>
	public static TweenRotationQuaternion Begin(GameObject go, float duration, Quaternion rotation)
	{
		TweenRotationQuaternion comp = UITweener.Begin<TweenRotationQuaternion>(go, duration);
		comp.from = go.transform.rotation;
		comp.to = rotation;
		EndIfInstant(comp);
		return comp;
	}
}
