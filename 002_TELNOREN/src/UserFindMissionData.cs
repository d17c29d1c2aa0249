/*
 * Mission find entry whose ID and SortKey read its two fields; Type reports Mission.
 */
using UnityEngine;
using System;

public class UserFindMissionData : IUserFindData
{
	public int id;
	public int sortKey;

	public int ID { get{ return id; } }
	public int SortKey { get{ return sortKey; } }
	public UserFindDataType Type { get{ return UserFindDataType.Mission; } }
}
