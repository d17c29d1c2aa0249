/// <summary>
/// One ability result on a combatant as the combat text shows it: amount, ability type, result,
/// the ability's own text and colour, and whether it was the move's first (root) ability.
/// </summary>
public class CombatantExecutionResultSnapshot
{
	public int Value;
	public string AbilityType;
	public AbilityExecutionResultType ExecutionResult;
	public string ChoreographyText;
	public string ChoreographyTextColorConfigName;
	public bool isRootAbility;
}
