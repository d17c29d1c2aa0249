/*
 * Maps names set in the inspector to camera nodes in the scene. Start looks up each name once and
 * caches the node, and GetPosition later returns the cached node for a name.
 */
using System;
using UnityEngine;

public class CameraPositions : MonoBehaviour
{
	public CameraPosition[] positions;

	public void Start()
	{
		foreach (CameraPosition pos in positions)
		{
			GameObject obj = GameObject.Find(pos.name);
			if (obj != null)
			{
				pos.node = obj.GetComponent<CombatCameraNode>();
			}
			else
			{
				LoggingManager.Log("Unable to find camera position node: " + pos.name);
			}
		}
	}

  public CombatCameraNode GetPosition(string name)
  {
    CameraPosition pos = Array.Find( positions, p => p.name == name );
    // Returns null for an unknown name. It also returns null when the named object was not found
    // at Start, or when that object had no CombatCameraNode.
    return pos == null ? null : pos.node;
  }

	[Serializable]
	public class CameraPosition
	{
		public string name;
		public CombatCameraNode node;
	}
}
