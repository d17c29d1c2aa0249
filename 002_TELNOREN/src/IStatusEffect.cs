/// <summary>
/// Status effect description: type, subtype, float value, lifecycle type and ticks, display text
/// and icon, passive flag, tag, and passive type.
/// </summary>
public interface IStatusEffect
{
	string GetStatusEffectType();

	string GetStatusEffectSubType();

	float GetStatusEffectValue();

	bool ShouldDisplayStatusEffectIcon();

	string GetLifecycleType();

	string GetName();

	string GetDescription();

	int GetLifecycleTicks();

	string GetIcon();

	bool IsPassive();

	CombatAbility.StatusEffectTagType GetTag();

	MoveModel.PassiveMoveType PassiveType();
}
