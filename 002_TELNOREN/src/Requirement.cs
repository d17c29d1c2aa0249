/*
 * Abstract base for move requirements. Each requirement has a type string, child modifiers and
 * child requirements. Setup creates the lists and defaults the type to the runtime class name
 * before calling the subclass hook. Load, which needs Setup to have run, reads the type and the
 * children through the factories and then calls OnLoad. Teardown tears down the children before
 * OnTeardown, and Validate joins the child checks with the subclass's OnValidate text.
 */
using System.Collections.Generic;
using System.Text;


public abstract class Requirement
{
    public abstract bool MeetsRequirement(MoveExecutionInfo execInfo);

    protected abstract string OnValidate();

    [Json.Parsable("Type")]
    [CombatAbilityToolEditableField("Type")]
    [CombatAbilityToolTypeField(typeof(Requirement), true, true)]
    protected string _type;

    [Json.Parsable("Modifiers")]
    protected List<Modifier> _modifiers;

    [Json.Parsable("Requirements")]
    protected List<Requirement> _requirements;

    public List<Modifier> Modifiers
    {
        get { return _modifiers; }
        set { _modifiers = value; }
    }

    public List<Requirement> Requirements
    {
        get { return _requirements; }
        set { _requirements = value; }
    }

    public string Type
    {
        get { return _type; }
        set { _type = value; }
    }

    /// <summary>
    /// True when every child requirement is met, stopping at the first that fails; an empty list
    /// gives true. This checks only the children, not this requirement's own MeetsRequirement.
    /// </summary>
    public bool CanApply(MoveExecutionInfo execInfo)
    {
        bool canApply = true;
        
        for (int i = 0; i < Requirements.Count; ++i)
        {
            Requirement req = Requirements[i];

            if (!req.MeetsRequirement(execInfo))
            {
                canApply = false;
                break;
            }
        }

        return canApply;
    }

    public void Setup()
    {
        _modifiers = new List<Modifier>();
        _requirements = new List<Requirement>();
        // Defaults Type to the concrete class name; Load later overwrites it with the JSON "Type"
        // value.
        _type = GetType().Name;

        OnSetup();
    }

    protected virtual void OnSetup()
    {
    }

    /// <summary>
    /// Tears down every child modifier and requirement before dropping the lists, so the same
    /// object must not be loaded or torn down again without a new Setup.
    /// </summary>
    public void Teardown()
    {
        _modifiers.ForEach(x => { x.Teardown(); });
        _modifiers.Clear();
        _modifiers = null;

        _requirements.ForEach(x => { x.Teardown(); });
        _requirements.Clear();
        _requirements = null;

        OnTeardown();
    }

    protected virtual void OnTeardown()
    {
    }

    public void Load(Json.Value json)
    {
        _type = json["Type"].AsString;
        _modifiers.Clear();
        _requirements.Clear();

        json["Modifiers"].ForeachArray((i, v) =>
        {
            Modifier modifier = ModifierFactory.LoadModifier(v, null);
            _modifiers.Add(modifier);
        });

        json["Requirements"].ForeachArray((i, v) =>
        {
            Requirement requirement = RequirementFactory.LoadRequirement(v);
            _requirements.Add(requirement);
        });

        OnLoad(json);
    }

    protected virtual void OnLoad(Json.Value json)
    {
    }


    public bool IsValid(bool validateChildren)
    {
        string error = Validate(validateChildren);
        return string.IsNullOrEmpty(error);
    }

    /// <summary>
    /// Uses Append rather than AppendLine, so the messages are joined with no separator.
    /// OnValidate's text is added whether or not validateChildren is set, and an empty result means
    /// the requirement is valid.
    /// </summary>
    public string Validate(bool validateChildren)
    {
        StringBuilder error = new StringBuilder();

        if (validateChildren)
        {
            if (_requirements.Exists(requirement => !string.IsNullOrEmpty(requirement.Validate(true))))
            {
                error.Append("• A child requirement is not valid.");
            }

            if (_modifiers.Exists(modifier => !string.IsNullOrEmpty(modifier.Validate(true))))
            {
                error.Append("• A child modifier is not valid.");
            }
        }

        error.Append(OnValidate());

        return error.ToString();
    }
}
