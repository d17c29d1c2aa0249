using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Counts what the scene draws: the level geometry on a set of layers, or one character's meshes,
/// materials and particle systems. Used by the smoke tool and the debug menu.
/// </summary>
public static class Profiling
{
	#region Constants

	/// <summary>
	/// Layers below this index are the engine's own; the project's layers start here.
	/// </summary>
	private const int FIRST_USER_LAYER = 8;
	private const int LAYER_COUNT = 32;

	#endregion

	#region Nested Classes

	/// <summary>
	/// The level geometry found on the profiled layers.
	/// </summary>
	public class EnvironmentProfile
	{
		public string name = string.Empty;
		public string encounter = string.Empty;
		public int triangleCount;
		public int vertexCount;
		public Mesh[] meshes = new Mesh[0];
		public List<string> warnings = new List<string>();
	}

	/// <summary>
	/// Everything drawn under one character's game object.
	/// </summary>
	public class CharacterProfile
	{
		public string name = string.Empty;
		public int vertexCount;
		public int meshCount;
		public List<Material> materials = new List<Material>();
		public ParticleSystem[] particleSystems = new ParticleSystem[0];

		private List<Mesh> _meshes = new List<Mesh>();

		public void AddMesh(Mesh mesh)
		{
			_meshes.Add(mesh);
			meshCount = _meshes.Count;
			vertexCount += mesh.vertexCount;
		}

		public int TotalTriangleCount()
		{
			int total = 0;
			for (int i = 0; i < _meshes.Count; ++i)
			{
				total += TriangleCount(_meshes[i]);
			}
			return total;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// The names of the project's layers (the user layers that have a name).
	/// </summary>
	public static HashSet<string> GetUserLayers()
	{
		HashSet<string> layers = new HashSet<string>();
		for (int i = FIRST_USER_LAYER; i < LAYER_COUNT; ++i)
		{
			string layerName = LayerMask.LayerToName(i);
			if (!string.IsNullOrEmpty(layerName))
			{
				layers.Add(layerName);
			}
		}
		return layers;
	}

	/// <summary>
	/// Sums the meshes of the active scene whose objects sit on one of the given layers. Objects
	/// with no mesh or with an empty material slot are listed as warnings instead of counted.
	/// Returns null when no layers are given.
	/// </summary>
	public static EnvironmentProfile ProfileEnvironment(HashSet<string> layers, string encounterName = null)
	{
		if (layers == null)
		{
			return null;
		}

		EnvironmentProfile profile = new EnvironmentProfile();
		profile.name = SceneManager.GetActiveScene().name;
		profile.encounter = encounterName ?? string.Empty;

		List<Mesh> meshes = new List<Mesh>();

		MeshFilter[] filters = Object.FindObjectsOfType<MeshFilter>();
		for (int i = 0; i < filters.Length; ++i)
		{
			if (OnLayers(filters[i].gameObject, layers))
			{
				AddEnvironmentMesh(profile, meshes, filters[i].gameObject, filters[i].sharedMesh);
			}
		}

		SkinnedMeshRenderer[] skinned = Object.FindObjectsOfType<SkinnedMeshRenderer>();
		for (int i = 0; i < skinned.Length; ++i)
		{
			if (OnLayers(skinned[i].gameObject, layers))
			{
				AddEnvironmentMesh(profile, meshes, skinned[i].gameObject, skinned[i].sharedMesh);
			}
		}

		profile.meshes = meshes.ToArray();
		return profile;
	}

	/// <summary>
	/// Sums the meshes, distinct materials and particle systems under the character's object.
	/// Returns null when there is no character.
	/// </summary>
	public static CharacterProfile ProfileCharacter(GameObject character)
	{
		if (character == null)
		{
			return null;
		}

		CharacterProfile profile = new CharacterProfile();
		profile.name = character.name;

		SkinnedMeshRenderer[] skinned = character.GetComponentsInChildren<SkinnedMeshRenderer>();
		for (int i = 0; i < skinned.Length; ++i)
		{
			if (skinned[i].sharedMesh != null)
			{
				profile.AddMesh(skinned[i].sharedMesh);
			}
		}

		MeshFilter[] filters = character.GetComponentsInChildren<MeshFilter>();
		for (int i = 0; i < filters.Length; ++i)
		{
			if (filters[i].sharedMesh != null)
			{
				profile.AddMesh(filters[i].sharedMesh);
			}
		}

		Renderer[] renderers = character.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; ++i)
		{
			Material[] materials = renderers[i].sharedMaterials;
			for (int j = 0; j < materials.Length; ++j)
			{
				if (materials[j] != null && !profile.materials.Contains(materials[j]))
				{
					profile.materials.Add(materials[j]);
				}
			}
		}

		profile.particleSystems = character.GetComponentsInChildren<ParticleSystem>(true);
		return profile;
	}

	#endregion

	#region Private Methods

	private static bool OnLayers(GameObject obj, HashSet<string> layers)
	{
		return layers.Contains(LayerMask.LayerToName(obj.layer));
	}

	private static void AddEnvironmentMesh(EnvironmentProfile profile, List<Mesh> meshes, GameObject obj, Mesh mesh)
	{
		if (mesh == null)
		{
			profile.warnings.Add("Object has no mesh: " + obj.name);
			return;
		}

		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] materials = renderer.sharedMaterials;
			for (int i = 0; i < materials.Length; ++i)
			{
				if (materials[i] == null)
				{
					profile.warnings.Add("Object has an empty material slot: " + obj.name);
					break;
				}
			}
		}

		meshes.Add(mesh);
		profile.triangleCount += TriangleCount(mesh);
		profile.vertexCount += mesh.vertexCount;
	}

	private static int TriangleCount(Mesh mesh)
	{
		return mesh.triangles.Length / 3;
	}

	#endregion
}
