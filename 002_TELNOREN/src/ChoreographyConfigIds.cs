/// <summary>
/// Bundles the identifiers of the choreographies tied to one ability and its effect (apply, tick,
/// break), a text-effect choreography id, a hidden flag and an icon string. All values are stored
/// in protected fields by the single constructor, and read-only properties expose them, so this
/// class itself offers no way to change them after construction.
/// </summary>
public class ChoreographyConfigIds
{
    protected string _abilityChoreographyId;
    protected string _effectChoreographyIdApply;
    protected string _effectChoreographyIdTick;
    protected string _effectChoreographyIdBreak;
    protected string _textEffectChoreohgraphyId;
    protected bool _hidden;
    protected string _icon;

    /// <summary>
    /// Each argument is copied into its field unchanged, with no validation, so null or empty ids
    /// pass straight through to the properties.
    /// </summary>
    public ChoreographyConfigIds(string abilityChoreographyId, string effectChoreographyIdApply, string effectChoreographyIdTick, string effectChoreographyIdBreak, string textEffectChoreographyId, bool hidden, string icon)
    {
        this._abilityChoreographyId = abilityChoreographyId;
        this._effectChoreographyIdApply = effectChoreographyIdApply;
        this._effectChoreographyIdTick = effectChoreographyIdTick;
        this._effectChoreographyIdBreak = effectChoreographyIdBreak;
        this._textEffectChoreohgraphyId = textEffectChoreographyId;
        this._hidden = hidden;
        this._icon = icon;
    }

    /// <summary>
    /// Shared default with every id and the icon set to string.Empty and Hidden false; one instance
    /// serves all callers.
    /// </summary>
    public static readonly ChoreographyConfigIds emptyConfig = new ChoreographyConfigIds(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty);

    public string AbilityChoreographyId
    {
        get
        {
            return _abilityChoreographyId;
        }
    }

    public string EffectChoreographyIdApply
    {
        get
        {
            return _effectChoreographyIdApply;
        }
    }

    public string EffectChoreographyIdTick
    {
        get
        {
            return _effectChoreographyIdTick;
        }
    }

    public string EffectChoreographyIdBreak
    {
        get
        {
            return _effectChoreographyIdBreak;
        }
    }

    public string TextEffectChoreographyId
    {
        get
        {
            // The backing field's spelling differs from this property's name.
            return _textEffectChoreohgraphyId;
        }
    }

    public bool Hidden
    {
        get
        {
            return _hidden;
        }
    }

    public string Icon
    {
        get
        {
            return _icon;
        }
    }
}
