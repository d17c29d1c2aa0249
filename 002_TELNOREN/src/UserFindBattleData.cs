/*
 * Carries one battle entry as find data; ID and SortKey only read the public id and sortKey
 * fields, so setting those fields changes what the interface reports.
 */
using UnityEngine;
using System;

public class UserFindBattleData : IUserFindData
{
	public int id;
	public int sortKey;
	public ScriptedBattlePrototype battle;
	public ArenaPrototype arena;
	public string mapNode;
	public MapPrototype map;
	public int mapIndex;
	public CampaignPrototype campaign;
	public bool isNodeAvailable;
	public bool isCampaignMapLocked;

	public int mode;
	public int numBattleCompletions;
	public int battleRating;
	public float percentage;

	public int ID { get{ return id; } }
	public int SortKey { get{ return sortKey; } }
	/// <summary>
	/// Fixed per class, so a battle entry never reports another type.
	/// </summary>
	public UserFindDataType Type { get{ return UserFindDataType.Battle; } }
}
