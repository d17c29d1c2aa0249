using System.Collections.Generic;

/// <summary>
/// Base of anything that carries a list of granted rewards, such as battle results.
/// </summary>
public class RewardContainer
{
	private List<Reward> _rewards = new List<Reward>();

	/// <summary>
	/// Never null unless a caller sets it so; starts empty.
	/// </summary>
	public List<Reward> Rewards
	{
		get { return _rewards; }
		set { _rewards = value; }
	}
}
