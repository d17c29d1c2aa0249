/*
 * Wraps one mission goal's JSON object. ConvertFromJson stores the value as given, and each
 * property reads its key from it when accessed, giving an event id, a required count and up to
 * three condition and value pairs.
 */
using Json;


public class MissionGoal
{
	private Json.Value _data;

	public long Count
	{
		get
		{
			return _data["count"].AsLong;
		}
	}

	public string EventID
	{
		get
		{
			return _data["eventID"].AsString;
		}
	}

	public string Condition1
	{
		get
		{
			return _data["condition1"].AsString;
		}
	}

	public string Condition1Value
	{
		get
		{
			return _data["condition1Value"].AsString;
		}
	}

	public string Condition2
	{
		get
		{
			return _data["condition2"].AsString;
		}
	}

	public string Condition2Value
	{
		get
		{
			return _data["condition2Value"].AsString;
		}
	}


	public string Condition3
	{
		get
		{
			return _data["condition3"].AsString;
		}
	}

	public string Condition3Value
	{
		get
		{
			return _data["condition3Value"].AsString;
		}
	}

	public static MissionGoal ConvertFromJson(Value data)
	{
		MissionGoal goal = new MissionGoal();

		goal._data = data;

		return goal;
	}
}
