/*
 * Internal lookup of bone transforms by bone name.
 */
using UnityEngine;

internal interface ISkeletalAnimationController
{
	Transform GetBoneTransform(string boneName);
}
