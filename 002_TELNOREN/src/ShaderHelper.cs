using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds a material as an extra pass to renderers (e.g. the shadow-receiving material) and takes
/// it off again.
/// </summary>
public static class ShaderHelper
{
	/// <summary>Appends material to each renderer's materials, unless it already has it.</summary>
	public static void AddMaterialToRenderers(Renderer[] renderers, Material material)
	{
		if (renderers == null || material == null)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = renderers[i];
			if (renderer == null)
			{
				continue;
			}
			List<Material> materials = new List<Material>(renderer.sharedMaterials);
			if (!materials.Contains(material))
			{
				materials.Add(material);
				renderer.sharedMaterials = materials.ToArray();
			}
		}
	}

	/// <summary>Removes from each renderer the materials that match.</summary>
	public static void RemoveMaterialFromRenderers(Renderer[] renderers, Predicate<Material> match)
	{
		if (renderers == null || match == null)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = renderers[i];
			if (renderer == null)
			{
				continue;
			}
			List<Material> materials = new List<Material>(renderer.sharedMaterials);
			if (materials.RemoveAll(m => m != null && match(m)) > 0)
			{
				renderer.sharedMaterials = materials.ToArray();
			}
		}
	}
}
