using System.Collections.Generic;

/// <summary>
/// Everything a move, its abilities, requirements and modifiers need while one move resolves:
/// who acts, who may be targeted, who the move aims at, the history so far, who caused the event
/// (instigator) and whose move it is (owner). Pooled by CombatUtils (Get/PutMoveExecutionInfo),
/// so Setup replaces every field and Clear empties them.
/// </summary>
public class MoveExecutionInfo
{
	#region Fields

	/// <summary>
	/// Stands in for a missing history; nothing adds to execInfo.history, so one list serves every
	/// execution without allocating on each stat look-up.
	/// </summary>
	private static readonly List<MoveHistory> _noHistory = new List<MoveHistory>();

	public CombatantInstance actor;
	public List<CombatantInstance> targetList;
	public CombatantInstance priorityTarget;
	public List<MoveHistory> history;
	public CombatantInstance instigator;
	public CombatantInstance owner;
	public MoveExecutionType executionType;
	/// <summary>
	/// Set for queued moves: the move runs even while it is on cooldown, and its cooldown is left
	/// as it is.
	/// </summary>
	public bool ignoreMoveCooldown;

	/// <summary>
	/// One list per ability that executed and has not finished its children yet; the top is the
	/// list of the ability whose children are running.
	/// </summary>
	public Stack<List<TargetHitInfo>> targetHitList = new Stack<List<TargetHitInfo>>();

	#endregion

	#region Setup

	public void Setup(CombatantInstance actor, List<CombatantInstance> targetList, CombatantInstance priorityTarget, List<MoveHistory> history, CombatantInstance instigator, CombatantInstance owner, MoveExecutionType executionType, bool ignoreMoveCooldown)
	{
		this.actor = actor;
		this.targetList = targetList;
		this.priorityTarget = priorityTarget;
		// Requirements read the history in loops, so a missing history reads as an empty one.
		this.history = history ?? _noHistory;
		this.instigator = instigator;
		this.owner = owner;
		this.executionType = executionType;
		this.ignoreMoveCooldown = ignoreMoveCooldown;
		targetHitList.Clear();
	}

	public void Clear()
	{
		actor = null;
		targetList = null;
		priorityTarget = null;
		history = null;
		instigator = null;
		owner = null;
		executionType = MoveExecutionType.None;
		ignoreMoveCooldown = false;
		targetHitList.Clear();
	}

	#endregion
}
