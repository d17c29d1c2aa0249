/*
 * Holds the mission find data for one element. Setup stores it, Teardown drops it, and a click
 * does nothing except return true.
 */
using System.Collections.Generic;
using UnityEngine;
using Json;
using StateMachine = System.Collections.Generic.Dictionary<string, object>;

public class FindMissionElementHub : MonoBehaviour, IFindElement
{
	private UserFindMissionData _missionData;

	public IUserFindData FindData
	{
		get { return _missionData; }
	}
	
	public void Setup(FindElementHub elementHub, UserFindMissionData missionData)
	{
		_missionData = missionData;
	}
	
	public void Teardown()
	{
		_missionData = null;
	}

	public bool OnElementClick()
	{
		return true;
	}
}
