public class FindFrameHubParam
{
	public string findType = null;
	public string findId = null;
	public string findCharId = null;
	
	public int findRank = 1;
	public int findAmount = 1;
	/// <summary>
	/// -1 means no initial scroll target.
	/// </summary>
	public int findScrollIndex = -1; //if this is greater than -1, then this is the index that the scrollview should look at upon opening

	public FindFrameHubParam()
	{ }

	/// <summary>
	/// Only keys present and non-null override the defaults.
	/// </summary>
	public FindFrameHubParam(Json.Value args)
	{
		if (!args["findType"].IsNull)
			findType = args["findType"].AsString;
		
		if (!args["findId"].IsNull)
			findId = args["findId"].AsString;
		
		if (!args["findRank"].IsNull)
			findRank = args["findRank"].AsInt;
		
		if (!args["findAmount"].IsNull)
			findAmount = args["findAmount"].AsInt;
		
		if (!args["findCharId"].IsNull)
			findCharId = args["findCharId"].AsString;
		
		if (!args["findScrollIndex"].IsNull)
			findScrollIndex = args["findScrollIndex"].AsInt;
	}
}
