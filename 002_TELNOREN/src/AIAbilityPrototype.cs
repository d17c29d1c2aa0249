/*
 * Turns up to three pairs of search stat and condition from the prototype's data into a list of
 * SearchCondition objects. OnSetup rebuilds the list and hands each pair to AddSearchCondition in
 * a fixed order: primary, then secondary, then tertiary. A pair becomes an entry only when both of
 * its parts name a real value. The list's order therefore follows that priority, and it can hold
 * anywhere from zero to three entries.
 */
using System.Collections.Generic;

[DataSource ("AIAbility", "/../ProtoDBData/AIAbility")]
[ValidateEnum (typeof (AIConditionType), "PrimaryCondition")]
[ValidateEnum (typeof (AISearchType), "PrimarySearchStat")]
[ValidateEnum (typeof (AISearchType), "SecondarySearchStat", true)]
[ValidateEnum (typeof (AIConditionType), "SecondaryCondition", true)]
[ValidateEnum (typeof (AISearchType), "TertiarySearchStat", true)]
[ValidateEnum (typeof (AIConditionType), "TertiaryCondition", true)]
public class AIAbilityPrototype : Prototype
{
	private List<SearchCondition> _searchConditions;

	public AIAbilityPrototype()
	{}

	public List<SearchCondition> SearchConditions
	{
		get { return _searchConditions; }
	}

	/// <summary>
	/// An empty field counts as None. A pair is dropped unless both parts are set, so a stat with
	/// no condition adds nothing.
	/// </summary>
	private void AddSearchCondition(Json.Value searchStat, Json.Value condition)
	{
		var searchType = AISearchType.None;
		var conditionType = AIConditionType.None;
		if (!searchStat.IsEmpty)
		{
			searchType = AsEnum<AISearchType>(searchStat);
		}
		if (!condition.IsEmpty)
		{
			conditionType = AsEnum<AIConditionType>(condition);
		}

		if (searchType != AISearchType.None && conditionType != AIConditionType.None)
		{
			_searchConditions.Add(new SearchCondition(searchType, conditionType));
		}
	}

	protected override void OnSetup()
	{
		base.OnSetup();
		// The list is built afresh on each setup, so entries from an earlier setup never pile up.
		_searchConditions = new List<SearchCondition>();

		AddSearchCondition(_data["PrimarySearchStat"], _data["PrimaryCondition"]);
		AddSearchCondition(_data["SecondarySearchStat"], _data["SecondaryCondition"]);
		AddSearchCondition(_data["TertiarySearchStat"], _data["TertiaryCondition"]);
	}
}
