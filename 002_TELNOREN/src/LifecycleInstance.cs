using System;


public class LifecycleInstance 
{
	/// <summary>
	/// Current ticks. Use this
	/// </summary>
	public int currentTicks = 0;

	/// <summary>
	/// The combatant owner. WARNING: This is here for Serialization to work.
	/// Otherwise we'd get an infinite loop as we are within the members
	/// of this same combatant we are serializing.
	/// </summary>
	[NonSerialized]
	public CombatantInstance owner;

	public LifecycleInstance(CombatantInstance owner)
	{
		this.owner = owner;
	}
}
