/*
 * Mesh combiner flags, each on its own bit so options combine. For example, 1|8 gives 9.
 */
using System;

[Flags]
public enum MeshCombinerOption
{
	None = 0,
	OnlyStaticMeshes = 1,
	DestroyOldMeshes = 2,
	CombineNearObjects = 4,
	SortObjectsX = 8,
	SortObjectsY = 16,
	SortObjectsZ = 32
}
