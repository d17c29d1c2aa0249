/*
 * Abstract base for conditions that judge a profile and a team: Evaluate answers for the whole
 * team and Filter for one character, each under restriction or requirement semantics. Setup fills
 * the shared type, description and icon with defaults. Load then overwrites them from JSON and
 * passes the same JSON to the subclass hook, so each subclass reads its own keys in OnLoad.
 */
using System.Collections.Generic;

public abstract class GameCondition
{
	public enum EvaluationSemanticType
	{
		Restriction,
		Requirement,
	}

	//////////////////////////////////////////////////////////////////////////
	// Members
	//////////////////////////////////////////////////////////////////////////

	protected string _type;
	protected string _description;
	protected string _icon;

	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////

	public abstract bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic);
	public abstract bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic);


	//////////////////////////////////////////////////////////////////////////
	// Constructor/Destructor
	//////////////////////////////////////////////////////////////////////////
	protected GameCondition()
	{
	}


	//////////////////////////////////////////////////////////////////////////
	// Properties
	//////////////////////////////////////////////////////////////////////////
	public string Type
	{
		get
		{
			return _type;
		}
	}
	
	public string Description
	{
		get
		{
			return _description;
		}
	}

	public string Icon
	{
		get
		{
			return _icon;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////
	public void Setup()
	{
		// The type defaults to the runtime class name, which is the form of the "Type" strings the
		// factory switches on.
		_type = this.GetType().Name;
		_description = string.Empty;
		_icon = string.Empty;
		OnSetup();
	}

	public void Load(Json.Value json)
	{
		_type = json["Type"].AsString;
		_description = json["Description"].AsString;
		_icon = json["Icon"].AsString;
		// The hook runs after the base fields are read, so an override can rely on them being set.
		OnLoad(json);
	}

	protected virtual void OnSetup()
	{
	}

	protected virtual void OnLoad(Json.Value json)
	{
	}
}
