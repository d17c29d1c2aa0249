/// <summary>
/// A container class for an AI ability's search conditions.
/// </summary>
public class SearchCondition
{
	/// <summary>
	/// Immutable pair; both values are set once here.
	/// </summary>
	public SearchCondition(AISearchType searchType, AIConditionType conditionType)
	{
		SearchType = searchType;
		ConditionType = conditionType;
	}

	public AISearchType SearchType { get; private set; }
	public AIConditionType ConditionType { get; private set; }
}
