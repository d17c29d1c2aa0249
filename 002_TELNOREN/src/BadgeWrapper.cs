using System;
using System.Collections.Generic;

/// <summary>
/// The live inputs of one badge definition for one context: builds a BadgeInput for each input of
/// the definition, sets it up with the context, and adds their values. onValueChanged runs whenever
/// an input reports a change.
/// </summary>
public class BadgeWrapper
{
	private List<BadgeInput> _inputs = new List<BadgeInput>();
	private Action<BadgeWrapper> _onValueChanged;

	public BadgeWrapper(List<GlobalConfigManager.BadgeDefinition.Input> inputs, IBadgeContext context, Action<BadgeWrapper> onValueChanged)
	{
		_onValueChanged = onValueChanged;

		if (inputs == null)
		{
			return;
		}

		for (int i = 0; i < inputs.Count; ++i)
		{
			BadgeInput input = CreateInput(inputs[i]);
			_inputs.Add(input);
			input.Setup(context, OnInputChanged);
		}
	}

	/// <summary>
	/// Sum of the input values; 0 with no inputs or after Teardown.
	/// </summary>
	public int Value
	{
		get
		{
			int value = 0;
			for (int i = 0; i < _inputs.Count; ++i)
			{
				value += _inputs[i].Value;
			}
			return value;
		}
	}

	public void Teardown()
	{
		for (int i = 0; i < _inputs.Count; ++i)
		{
			_inputs[i].Teardown();
		}
		_inputs.Clear();
		_onValueChanged = null;
	}

	private void OnInputChanged(int value)
	{
		if (_onValueChanged != null)
		{
			_onValueChanged(this);
		}
	}

	/// <summary>
	/// Input types without their own class give a plain BadgeInput, whose value is always 0.
	/// </summary>
	private static BadgeInput CreateInput(GlobalConfigManager.BadgeDefinition.Input input)
	{
		switch (input.type)
		{
		case BadgeInputType.CharacterUnlockable:
			return new CharacterUnlockableBadgeInput(input.args);
		case BadgeInputType.CharacterLevelUp:
			return new CharacterLevelUpBadgeInput(input.args);
		case BadgeInputType.CharacterGearUpgrade:
			return new CharacterGearUpgradeBadgeInput(input.args);
		case BadgeInputType.CharacterTalentPoints:
			return new CharacterTalentPointsBadgeInput(input.args);
		case BadgeInputType.CharacterChanges:
			return new CharacterChangesBadgeInput(input.args);
		default:
			return new BadgeInput(input.args);
		}
	}
}
