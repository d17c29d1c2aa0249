/*
 * Holds the player profile passed to its constructor and answers research-level lookups by
 * prototype id.
 */
using UnityEngine;

public class ResearchManager
{

	//a reference to the whole player profile
	Profile _profile;

	public ResearchManager(Profile profile)
	{
		_profile = profile;
	}

	public int GetResearchLevel(string prototypeId)
	{
		int itemResearchLevel = 0;
		
		if(_profile != null)
		{
			itemResearchLevel = 0;
		}
		return itemResearchLevel;
	}
	
	public void Load(Json.Value v)
	{
	}
}
