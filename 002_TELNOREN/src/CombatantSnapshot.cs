using System.Collections.Generic;

/// <summary>
/// A combatant's state taken when a move resolved (CombatantInstance.TakeSnapshot), so the view
/// can show that moment while the simulation has already moved on.
/// </summary>
public class CombatantSnapshot
{
	public int Health;
	public int MaxHealth;
	public int Shields;
	public int MaxShields;
	public bool IsDead;
	public float Speed;
	public List<IStatusEffect> CurrentEffects;
	public List<CombatantExecutionResultSnapshot> AbilityExecutionResults;
}
