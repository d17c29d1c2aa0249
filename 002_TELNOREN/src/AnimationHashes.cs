/*
 * Precomputes Animator parameter hashes and the base layer index for shared lookups.
 */
using UnityEngine;

public static class AnimationHashes {
	
	public static readonly int BaseLayer = 0;
	
	public static readonly int MovementSpeed = Animator.StringToHash("MovementSpeed");
	public static readonly int IsDead = Animator.StringToHash("IsDead");
}
