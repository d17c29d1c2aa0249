/*
 * Base lifecycle definition with a no-op Update, overridable setup, teardown and load hooks, and
 * an Alive check that always returns true. Setup stamps type with the runtime class name, and a
 * later Load overwrites it with the JSON "Type" value.
 */
using System;

public class Lifecycle
{
    public const string TypeID = "Lifecycle";
	[Json.Parsable("Type"),
     CombatAbilityToolTypeField(typeof(Lifecycle),false,true),
	CombatAbilityToolEditableField("Type","")]
	protected string type;

	/// <summary>
	/// Returns the type - always a leaf level class name.
	/// </summary>
	public string Type { get { return type; } set { type = value; } }

	public virtual void Update(MoveExecutionType executionType, LifecycleInstance instance, MoveExecutionInfo execInfo) {}

	// Setup
	public void Setup ()
	{
		// GetType gives the most-derived class, so a subclass records its own name rather than
		// Lifecycle.
		type = GetType().Name;
		OnSetup();
	}
	protected virtual void OnSetup(){}

	// Teardown
	public void Teardown ()
	{
		OnTeardown();
	}
	protected virtual void OnTeardown(){}

	// Builds the proper LifecycleInstance for the owner.
	public virtual LifecycleInstance GenerateInstance(CombatantInstance owner)
	{
		return new LifecycleInstance(owner);
	}

	// Load
	public void Load(Json.Value json)
	{
		type = json["Type"].AsString;
		OnLoad(json);
	}
	protected virtual void OnLoad(Json.Value json){}

	// Save
	public virtual Json.Value Save()
	{
		return null;
	}

	public virtual bool Alive(LifecycleInstance instance)
	{
		return true;
	}

	// Validate
	public bool IsValid ()
	{
		string validatedString = Validate ();
		return string.IsNullOrEmpty (validatedString);
	}

	/// <summary>
	/// IsValid treats any non-empty string returned here as invalid. The base returns empty, so a
	/// plain Lifecycle is always valid.
	/// </summary>
	public virtual string Validate()
	{
		return string.Empty;
	}
}
