/// <summary>
/// Map node item state with enter, idle and leave animations, entered with an item.
/// </summary>
public interface IMapNodeItemState
{
	string Name
	{
		get;
	}

	MapNodeAnimation EnterAnimation
	{
		get;
	}

	MapNodeAnimation IdleAnimation
	{
		get;
	}

	MapNodeAnimation LeaveAnimation
	{
		get;
	}

	void Enter(MapNodeItem item);

	void Update();

	void Leave();
}
