/// <summary>
/// A snapshot of a status effect at the time of creation. This is to prevent random crashes in async calls to status effects.
/// Not all calls are overridden. Just the calls that can happen asynchronously
/// </summary>
public class StatusEffectSnapshot : IStatusEffect
{
    /// <summary>
    /// Each field holds one value copied from a source effect in Setup. The getters return these
    /// stored copies, so later changes on the source are not seen here.
    /// </summary>
    private string _statusEffectType;
    private string _statusEffectSubType;
    private float _statusEffectValue;
    private bool _shouldDisplayIcon;
    private string _lifecycleType;
    private string _name;
    private string _description;
    private int _lifecycleTicks;
    private string _icon;
    private bool _isPassive;
    private CombatAbility.StatusEffectTagType _tag;
    private MoveModel.PassiveMoveType _passiveType;
    
    /// <summary>
    /// Leaves every field at its default (null strings, zero numbers, false flags, first enum
    /// value) until Setup is called.
    /// </summary>
    public StatusEffectSnapshot()
    {
    }
    
    /// <summary>
    /// Copies the source's values straight away.
    /// </summary>
    public StatusEffectSnapshot(IStatusEffect source)
    {
        Setup(source);
    }

    public string GetStatusEffectType()
    {
        return _statusEffectType;
    }

    public string GetStatusEffectSubType()
    {
        return _statusEffectSubType;    
    }

    public float GetStatusEffectValue()
    {
        return _statusEffectValue;
    }

    public bool ShouldDisplayStatusEffectIcon()
    {
        return _shouldDisplayIcon;
    }

    public string GetLifecycleType()
    {
        return _lifecycleType;
    }

    public string GetName()
    {
        return _name;
    }

    public string GetDescription()
    {
        return _description;
    }

    public int GetLifecycleTicks()
    {
        return _lifecycleTicks;
    }

    public string GetIcon()
    {
        return _icon;
    }

    public bool IsPassive()
    {
        return _isPassive;
    }

    public CombatAbility.StatusEffectTagType GetTag()
    {
        return _tag;
    }

    public MoveModel.PassiveMoveType PassiveType()
    {
        return _passiveType;
    }

    /// <summary>
    /// Reads each of the source's twelve getters once and stores the results. Calling Setup again
    /// overwrites every field, and a null argument throws before anything is copied.
    /// </summary>
    public void Setup(IStatusEffect statusEffect)
    {
        _statusEffectType = statusEffect.GetStatusEffectType();
        _statusEffectSubType = statusEffect.GetStatusEffectSubType();
        _statusEffectValue = statusEffect.GetStatusEffectValue();
        _shouldDisplayIcon = statusEffect.ShouldDisplayStatusEffectIcon();
        _lifecycleType = statusEffect.GetLifecycleType();
        _name = statusEffect.GetName();
        _description = statusEffect.GetDescription();
        _lifecycleTicks = statusEffect.GetLifecycleTicks();
        _icon = statusEffect.GetIcon();
        _isPassive = statusEffect.IsPassive();
        _tag = statusEffect.GetTag();
        _passiveType = statusEffect.PassiveType();
    }
}
