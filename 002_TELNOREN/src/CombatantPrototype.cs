/// <summary>
/// Combatant definition, category "Combatant": the combat body a character prototype names with its
/// "combatantProtoID". Callers only fetch it by id; its record is kept as loaded.
/// </summary>
public class CombatantPrototype : Prototype
{
}
