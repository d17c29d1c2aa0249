using System;
using UnityEngine;

/// <summary>
/// Sits on a character's material override asset and lists effects that belong to that look: each
/// entry names a socket (a child transform of the character) and the effect prefab to attach
/// there. MaterialOverrideLink calls SpawnVFX once the override has loaded.
/// </summary>
public class VFXSocketSpawner : MonoBehaviour
{
	[Serializable]
	public class SocketVFX
	{
		/// <summary>
		/// Name of the child transform to attach to; empty attaches to the character's root.
		/// </summary>
		public string socketName;
		public GameObject vfxPrefab;
	}

	public SocketVFX[] socketVFX = new SocketVFX[0];

	/// <summary>
	/// Instantiates each listed effect under its socket on the character, at the socket's position
	/// and rotation. Entries without a prefab, and sockets the character does not have, are
	/// skipped.
	/// </summary>
	public static void SpawnVFX(GameObject character, VFXSocketSpawner spawner)
	{
		if (character == null || spawner == null || spawner.socketVFX == null)
		{
			return;
		}

		for (int i = 0; i < spawner.socketVFX.Length; ++i)
		{
			SocketVFX entry = spawner.socketVFX[i];
			if (entry == null || entry.vfxPrefab == null)
			{
				continue;
			}

			Transform socket = string.IsNullOrEmpty(entry.socketName)
				? character.transform
				: FindSocket(character.transform, entry.socketName);
			if (socket == null)
			{
				continue;
			}

			GameObject vfx = Instantiate(entry.vfxPrefab);
			vfx.transform.parent = socket;
			vfx.transform.localPosition = Vector3.zero;
			vfx.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Depth-first search of the hierarchy for a transform with the given name.
	/// </summary>
	private static Transform FindSocket(Transform root, string socketName)
	{
		if (root.name == socketName)
		{
			return root;
		}

		for (int i = 0; i < root.childCount; ++i)
		{
			Transform found = FindSocket(root.GetChild(i), socketName);
			if (found != null)
			{
				return found;
			}
		}

		return null;
	}
}
