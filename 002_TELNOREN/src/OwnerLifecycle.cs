/// <summary>
/// A lifecycle that stays alive while its owner is not dead. OnLoad reads the Owner setting (Caster
/// or Target) from JSON, but Alive looks only at instance.owner, which has to be set beforehand.
/// </summary>
public class OwnerLifecycle : Lifecycle
{
    public const string TypeID = "OwnerLifecycle";

    public enum OwnerType
    {
        Caster,
        Target
    }

    [Json.Parsable("Owner")]
    [CombatAbilityToolEditableField("Owner")]
    private OwnerType _owner;

    public OwnerType Owner
    {
        get { return _owner; }
        set { _owner = value; }
    }

    protected override void OnLoad(Json.Value json)
    {
        _owner = Json.Converter.AsEnum<OwnerType>(json["Owner"]);
    }

    public override bool Alive(LifecycleInstance instance)
    {
        DebugUtils.Assert(instance.owner != null, "OwnerLifecycle: Owner property is not set");

        return !instance.owner.IsDead;
    }
}
