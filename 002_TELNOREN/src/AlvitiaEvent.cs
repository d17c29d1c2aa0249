/// <summary>
/// A named network event with one optional parameter, raised through the AlvitiaEventManager.
/// </summary>
public sealed class AlvitiaEvent
{
	#region Fields
	private readonly string _name;
	private readonly object _param;
	#endregion

	public AlvitiaEvent(string name, object param)
	{
		_name = name;
		_param = param;
	}

	#region Properties
	/// <summary>
	/// One of the AlvitiaEvents names; handlers are registered per name.
	/// </summary>
	public string Name
	{
		get { return _name; }
	}

	/// <summary>
	/// Event data: the transaction id for PoorNetworkConnection, the new AlvitiaReachability for
	/// ReachabilityChanged.
	/// </summary>
	public object Param
	{
		get { return _param; }
	}
	#endregion
}
