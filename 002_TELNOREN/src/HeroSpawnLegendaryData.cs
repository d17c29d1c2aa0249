/*
 * Holds a character proto ID together with an action, both set once by the constructor.
 */
using UnityEngine;


public class HeroSpawnLegendaryData
{
  public string characterProtoID;
  public System.Action callbackAfterSpawn;  
	
	public HeroSpawnLegendaryData(string protoID, System.Action callback)
	{
    characterProtoID = protoID;
    callbackAfterSpawn = callback;
	}
}
