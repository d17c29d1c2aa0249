/// <summary>
/// The record of one ability acting on one target: who, how it landed, and the amount (damage,
/// healing, shields, cooldown change ... as the ability defines it).
/// </summary>
public class ExecutionHistory
{
	public string targetId;
	public AbilityExecutionResultType executionResult;
	public int value;
}
