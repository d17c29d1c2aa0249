using UnityEngine;

/// <summary>
/// Geometry helpers for shadow casting.
/// </summary>
public static class MathHelper
{
	/// <summary>
	/// The box around the renderers' bounds, in the space of the first renderer's object: each
	/// world box corner is taken into that space. Leaves aabb as it is when there is no renderer.
	/// </summary>
	public static void CalculateLocalAABB(Renderer[] renderers, ref Bounds aabb)
	{
		if (renderers == null || renderers.Length == 0 || renderers[0] == null)
		{
			return;
		}
		Transform space = renderers[0].transform;
		bool first = true;
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] == null)
			{
				continue;
			}
			Bounds world = renderers[i].bounds;
			Vector3 min = world.min;
			Vector3 max = world.max;
			for (int c = 0; c < 8; c++)
			{
				Vector3 corner = new Vector3((c & 1) == 0 ? min.x : max.x, (c & 2) == 0 ? min.y : max.y, (c & 4) == 0 ? min.z : max.z);
				Vector3 local = space.InverseTransformPoint(corner);
				if (first)
				{
					aabb = new Bounds(local, Vector3.zero);
					first = false;
				}
				else
				{
					aabb.Encapsulate(local);
				}
			}
		}
	}
}
