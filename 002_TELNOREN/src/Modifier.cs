using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Json;

/// <summary>
/// Base class for all modifiers.
/// </summary>
public abstract class Modifier
{
	[CombatAbilityToolTypeField(typeof(Modifier), true, true),
	CombatAbilityToolEditableField("Type","")]
	[Parsable("Type")]
	protected string _type;

	[CombatAbilityToolEditableField("Tag",""),]
	[Parsable("Tag")]
	protected CombatAbility.StatusEffectTagType _tag;

	[CombatAbilityToolEditableField("Display Status Effect Icon",""),]
	[Parsable("DisplayStatusEffectIcon")]
	protected bool _displayStatusEffectIcon = true;

	[Parsable("Icon"), CombatAbilityToolEditableField("Icon","")]
	protected string _icon;
	[Parsable("Name"), CombatAbilityToolEditableField("Name",""), CombatAbilityToolLocalizationField]
	protected string _name;
	[Parsable("Description"), CombatAbilityToolEditableField("Description",""), CombatAbilityToolLocalizationField]
	protected string _description;

	[Parsable("Modifiers")]
	protected List<Modifier> _modifiers;
	[Parsable("Requirements")]
	protected List<Requirement> _requirements;

	// Validates the modifier's own fields; returns an empty string when valid.
	protected abstract string OnValidate();

	public List<Modifier> Modifiers { get { return _modifiers; } set { _modifiers = value; } }
	public List<Requirement> Requirements { get { return _requirements; } set { _requirements = value; } }

	public string Type { get { return _type; } set { _type = value; } }
	public CombatAbility.StatusEffectTagType Tag { get { return _tag; } set { _tag = value; } }
	public bool DisplayStatusEffectIcon { get { return _displayStatusEffectIcon; } set { _displayStatusEffectIcon = value; } }
	public string Icon { get { return _icon; } set { _icon = value; } }
	public string Name { get { return _name; } set { _name = value; } }
	public string Description { get { return _description; } set { _description = value; } }

	protected Modifier()
	{
	}

	// Setup
	public void Setup()
	{
		// Setup must run before Load, since Load clears lists that only exist after Setup.
		_icon = string.Empty;
		_name = string.Empty;
		_description = string.Empty;

		_modifiers = new List<Modifier>();
		_requirements = new List<Requirement>();

		_type = GetType().Name;

		OnSetup();
	}
	protected virtual void OnSetup() {}

	// Load
	public void Load(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
	{
		// Load requires every listed key to be present in the json; missing entries rely on the
		// Json library's defaults.
		_type = json["Type"].AsString;
		_tag = Json.Converter.AsEnum<CombatAbility.StatusEffectTagType>(json["Tag"]);
		_displayStatusEffectIcon = json["DisplayStatusEffectIcon"].AsBoolean;

		_icon = json["Icon"].AsString;
		_name = json["Name"].AsString;
		_description = json["Description"].AsString;

		_modifiers.Clear();
		_requirements.Clear();

		json["Modifiers"].ForeachArray( (int i, Json.Value v) =>
			{
				// Child modifiers get no details lookup, so their icon and name come only from
				// their own data.
				Modifier modifier = ModifierFactory.LoadModifier(v, null);
				_modifiers.Add(modifier);
			});

		json["Requirements"].ForeachArray( (int i, Json.Value v ) =>
			{
				Requirement requirement = RequirementFactory.LoadRequirement(v);
				_requirements.Add(requirement);
			});

		// Subclass fields are loaded before the details fallback, because GetSubType and GetValue
		// depend on them.
		OnLoad(json);

		if (statusEffectsDetails != null)
		{
			// Empty icon or name is filled from status-effect details keyed by type, subtype and
			// value. Each field is filled only if it is empty.
			if (string.IsNullOrEmpty(_icon) || string.IsNullOrEmpty(_name))
			{
				string subType = GetSubType();
				float val = GetValue();
				var entry = statusEffectsDetails.GetStatusEffectDetails(Type, subType, val);
				if(string.IsNullOrEmpty(_icon))
						_icon = entry.Icon;
				if(string.IsNullOrEmpty(_name))
					_name = entry.Description;
			}
		}
	}
	protected virtual void OnLoad(Json.Value v) {}

	// Teardown
	public void Teardown()
	{
		// Tears down the children recursively; after this the modifier cannot be reused without
		// calling Setup again.
		_modifiers.ForEach(x => x.Teardown());
		_modifiers.Clear();
		_modifiers = null;

		_requirements.ForEach(x => x.Teardown());
		_requirements.Clear();
		_requirements = null;

		OnTeardown();
	}
	protected virtual void OnTeardown() {}

	/// <summary>
	/// Determines whether child modifiers can apply.
	/// </summary>
	/// <returns><c>true</c> if this instance can apply the specified execInfo; otherwise, <c>false</c>.</returns>
	/// <param name="execInfo">Exec info.</param>
	public bool CanApply(MoveExecutionInfo execInfo)
	{
		// Every requirement must pass; an empty list means the modifier can always apply.
		bool result = true;

		for (int i = 0; i < Requirements.Count; ++i)
		{
			Requirement requirement = Requirements[i];
			if (!requirement.MeetsRequirement(execInfo))
			{
				result = false;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Determines whether this instance is valid.
	/// </summary>
	/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
	public bool IsValid(bool validateChildren)
	{
		string validatedString = Validate(validateChildren);
		return string.IsNullOrEmpty(validatedString);
	}

	/// <summary>
	/// Validate
	/// </summary>
	public string Validate(bool validateChildren)
	{
		StringBuilder sb = new StringBuilder();

		if (validateChildren)
		{
			// A child is invalid when its Validate returns any non-empty text.
			if (_requirements.Exists( requirement => !string.IsNullOrEmpty(requirement.Validate(true)) ))
			{
				sb.Append("• A child requirement is not valid.");
			}

			if (_modifiers.Exists( modifier => !string.IsNullOrEmpty(modifier.Validate(true)) ))
			{
				sb.Append("• A child modifier is not valid.");
			}
		}

		// Messages are concatenated, so the result is empty only when everything passes.
		sb.Append(OnValidate());

		return sb.ToString();
	}

	public string GetSubType()
	{
		return OnGetSubType();
	}

	protected virtual string OnGetSubType()
	{
		return string.Empty;
	}

	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <returns>The value.</returns>
	public float GetValue()
	{
		return OnGetValue();
	}

	/// <summary>
	/// The the value this modifier will apply as a float.
	/// </summary>
	/// <returns>Float value this modifier will apply</returns>
	protected virtual float OnGetValue()
	{
		return 0.0f;
	}

	/// <summary>
	/// Recursively determines if a modifier of type is contains at any point in this subtree.
	/// </summary>
	/// <returns><c>true</c>, if type in tree was hased, <c>false</c> otherwise.</returns>
	/// <param name="modifierType">Modifier type.</param>
	public virtual bool HasModifierTypeInTree(string modifierType)
	{
		// Ordinal, case-sensitive type match. This node matches before its children are searched,
		// depth-first.
		if(String.Compare(Type, modifierType) == 0)
		{
			return true;
		}
		
		for(int i = 0; i < _modifiers.Count; ++i)
		{
			if(_modifiers[i].HasModifierTypeInTree(modifierType))
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns true if the modifier of the given type will be applied as the result
	/// of the given execInfo. Performs necessary requirements checks.
	/// </summary>
	/// <param name="execInfo">Exec info.</param>
	/// <param name="modifierType">Modifier type.</param>
	public virtual bool WillApplyModifierOfType(MoveExecutionInfo execInfo, string modifierType)
	{
		// Checks only this node, not its children; subclasses that wrap children must override it.
		if(CanApply(execInfo) && String.Compare(Type, modifierType) == 0)
		{
			return true;
		}
		return false;
	}
}
