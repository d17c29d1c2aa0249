using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs groups of tweens one after another: each group is a function that starts its tweens and
/// returns the one to wait for; the next group starts when that tween has finished (at once when
/// the group returns null).
/// </summary>
public class TweenQueue
{
	/// <summary>Starts one step of the animation and returns the tween that ends it (or null).</summary>
	public delegate UITweener TweenGroup();

	#region Fields

	private readonly List<TweenGroup> _groups = new List<TweenGroup>();

	#endregion

	public void Add(TweenGroup group)
	{
		_groups.Add(group);
	}

	/// <summary>
	/// Runs the groups in order as a coroutine of owner; the returned routine can be passed to
	/// owner.StopCoroutine to cut the rest.
	/// </summary>
	public IEnumerator Run(MonoBehaviour owner)
	{
		IEnumerator routine = RunGroups();
		owner.StartCoroutine(routine);
		return routine;
	}

	private IEnumerator RunGroups()
	{
		List<TweenGroup> groups = new List<TweenGroup>(_groups);
		for (int i = 0; i < groups.Count; i++)
		{
			UITweener tween = groups[i] == null ? null : groups[i]();
			while (tween != null && tween.enabled)
			{
				yield return null;
			}
		}
	}
}
