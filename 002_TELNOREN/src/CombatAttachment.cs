/// <summary>
/// Anchor points for combat attachment: actor, target, either team's center, or the encounter
/// center.
/// </summary>
public enum CombatAttachment
{
	Actor,
	Target,
	ActorTeamCenter,
	TargetTeamCenter,
	EncounterCenter
}
