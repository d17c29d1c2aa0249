/*
 * Places attacker and defender objects on a tactical encounter layout so the layout can be
 * previewed, both in the editor and in play. Setup finds the main camera and the layout in the
 * scene. Update then puts up to four attackers on node positions 0 to 3 facing team 1's center,
 * and up to four defenders on nodes 4 to 7 facing team 0's center.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Utility class for monitoring the layout hierarchy.
/// </summary>
[ExecuteInEditMode]
public class LayoutMonitor : MonoBehaviour
{
	public TacticalEncounterLayout layout;
	public TacticalEncounterLayout cameraLayout;
	public Camera cam;
	public GameObject[] attackers;
	public GameObject[] defenders;

	[HideInInspector]
	public bool encounterCameraTestOn;
	[HideInInspector]
	public TacticalCameraNode fromNode;
	[HideInInspector]
	public TacticalCameraNode toNode;
	[HideInInspector]
	public float animationProgress;


	public void Start()
	{
		Setup();
	}

	public void Setup()
	{
		GameObject camObj;

		camObj = GameObject.FindGameObjectWithTag(Tags.mainCamera);
		if (camObj != null)
		{
			cam = camObj.GetComponent<Camera>();
		}
		// cam is still null here when no object has the main camera tag and none was assigned, or
		// when the tagged object has no Camera component. In that case a bare camera object is
		// created.
		if (cam == null)
		{
			GameObject obj = new GameObject("Camera");
			cam = obj.AddComponent<Camera>();
		}
		cameraLayout = FindObjectOfType<TacticalEncounterLayout>();
		layout = FindObjectOfType(typeof(TacticalEncounterLayout)) as TacticalEncounterLayout;
	}

	public void Update()
	{
		UpdateCamera();

		// Nothing is placed until a layout is found and both arrays are set. Null entries in the
		// arrays are skipped.
		if (layout != null && attackers != null && defenders != null)
		{
			Vector3 towards;
			List<Vector3> attackingSlots = new List<Vector3> { layout.GetNodePosition(0), layout.GetNodePosition(1),
																 layout.GetNodePosition(2), layout.GetNodePosition(3) };

			towards = layout.GetTeamCenter(1) - layout.GetTeamCenter(0);
			// Stops at the shorter of the array and the four slots. For example, six attackers
			// fill slots 0 to 3 and the last two are not moved.
			for (int i = 0; (i < attackers.Length) && (i < attackingSlots.Count); i++)
			{
				GameObject attacker = attackers[i];
				if (attacker != null)
				{
					attacker.transform.position = attackingSlots[i];
					attacker.transform.forward = towards;
				}
			}

			List<Vector3> defendingSlots = new List<Vector3> { layout.GetNodePosition(4), layout.GetNodePosition(5),
															   layout.GetNodePosition(6), layout.GetNodePosition(7) };

			towards = layout.GetTeamCenter(0) - layout.GetTeamCenter(1);
			for (int i = 0; (i < defenders.Length) && (i < defendingSlots.Count); i++)
			{
				GameObject defender = defenders[i];
				if (defender != null)
				{
					defender.transform.position = defendingSlots[i];
					defender.transform.forward = towards;
				}
			}
		}
	}

	public void UpdateCamera()
	{
	}
}
