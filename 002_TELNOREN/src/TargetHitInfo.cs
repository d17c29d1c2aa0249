/// <summary>
/// One target an ability acted on and how it landed. Each executed ability pushes its list of
/// these onto MoveExecutionInfo.targetHitList, so child abilities (ParentAbilityHit targeting,
/// ParentAbilityHitResultRequirement) can read what their parent hit.
/// </summary>
public class TargetHitInfo
{
	private CombatantInstance _target;
	private AbilityExecutionResultType _result;

	public CombatantInstance Target
	{
		get { return _target; }
	}

	public AbilityExecutionResultType Result
	{
		get { return _result; }
	}

	public TargetHitInfo(CombatantInstance target, AbilityExecutionResultType result)
	{
		_target = target;
		_result = result;
	}
}
