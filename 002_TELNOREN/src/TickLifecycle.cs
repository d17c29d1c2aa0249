/*
 * Counts down a fixed number of ticks per owner. GenerateInstance copies Ticks into a per-instance
 * counter, Update decrements it when the configured execution type and instigator both match, and
 * Alive reports whether any ticks remain. The settings are shared by every instance and loaded
 * from JSON in OnLoad.
 */
using Json;
using System.Text;

/// <summary>
/// Basic lifecycle that lasts for a certain number of ticks. Decrements on a user defined event: turn start, turn end, etc.
/// </summary>
public class TickLifecycle : Lifecycle
{
    public const string TypeID = "TickLifecycle";

    [Json.Parsable("Ticks")]
    [CombatAbilityToolEditableField("Ticks", "")]
    private int _ticks = 0;
    public int Ticks
    {
        get
        {
            return _ticks;
        }
        set
        {
            _ticks = value;
        }
    }

    [CombatAbilityToolEditableField("Execution Type", "")]
    [Json.Parsable("ExecutionType")]
    private MoveExecutionType _executionType;
    public MoveExecutionType ExecutionType
    {
        get
        {
            return _executionType;
        }
        set
        {
            _executionType = value;
        }
    }

    [Json.Parsable("InstigatorType")]
    [CombatAbilityToolEditableField("Instigator Type", "")]
    private MoveInstigatorType _instigatorType;
    public MoveInstigatorType InstigatorType
    {
        get
        {
            return _instigatorType;
        }
        set
        {
            _instigatorType = value;
        }
    }

    protected override void OnLoad(Value json)
    {
        _ticks = json["Ticks"].AsInt;
        _executionType = Json.Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _instigatorType = Json.Converter.AsEnum<MoveInstigatorType>(json["InstigatorType"]);
    }

    public override LifecycleInstance GenerateInstance(CombatantInstance owner)
    {
        // Each instance gets its own counter. For example, with Ticks 2 and a matching execution
        // type, two matching updates take it from 2 to 1 to 0, after which Alive is false.
        return new LifecycleInstance(owner) { currentTicks = _ticks };
    }

    public override void Update(MoveExecutionType executionType, LifecycleInstance instance, MoveExecutionInfo execInfo)
    {
        // All three conditions must hold; the counter stops at zero and never goes negative.
        if (_executionType == executionType
            && CombatUtils.CheckForValidMoveInstigator(execInfo, InstigatorType)
            && instance.currentTicks > 0)
        {
            instance.currentTicks--;
        }
    }

    /// <summary>
    /// An instance generated with Ticks of 0 or less is dead from the start.
    /// </summary>
    public override bool Alive(LifecycleInstance instance)
    {
        return instance.currentTicks > 0;
    }

    /// <summary>
    /// Returns an empty string when the settings pass, otherwise a bullet line describing the
    /// problem.
    /// </summary>
    public override string Validate()
    {
        StringBuilder sb = new StringBuilder();

        if (_ticks <= 0)
        {
            sb.Append("• The number of Ticks must be greater than zero.");
        }

        return sb.ToString();
    }
}
