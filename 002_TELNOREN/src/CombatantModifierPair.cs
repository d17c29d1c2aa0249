/// <summary>
/// Pairs a combatant with one source, either a character modifier or a move instance; each
/// constructor sets the other field to null, so a null check shows which source applies.
/// </summary>
public class CombatantModifierPair
{
    public CombatantInstance combatantInstance;
    public CharacterModifier characterModifier;
    public MoveInstance moveInstance;

    public CombatantModifierPair(CombatantInstance combatant, CharacterModifier modifier)
    {
        combatantInstance = combatant;
        characterModifier = modifier;
        moveInstance = null;
    }

    public CombatantModifierPair(CombatantInstance combatant, MoveInstance move)
    {
        combatantInstance = combatant;
        moveInstance = move;
        characterModifier = null;
    }
}
