/*
 * A Modifier with no settings of its own; validation always passes.
 */
using static CombatAbility;
using Json;

public class EnrageModifier : Modifier
{
    public const string TypeID = "EnrageModifier";

    protected override string OnValidate()
    {
        return string.Empty;
    }
}
