/*
 * Sums a per-character badge over a list of characters. Setup reads the badge definition named by
 * the "characterDataFrom" argument. It builds one BadgeWrapper per character in the
 * CharacterListBadgeContext, each with its own CharacterBadgeContext. When any wrapper changes,
 * the whole sum is recomputed and reported. Value clamps each sub-value to the definition's output
 * range, then clamps the total with this input's own range.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Character changes badge.	
/// </summary>
public class CharacterChangesBadgeInput : BadgeInput
{
	private CharacterListBadgeContext context;
	private List<BadgeWrapper> subInputs = new List<BadgeWrapper>();
	
	private int outValueMin;
	private int outValueMax;

	public CharacterChangesBadgeInput(Json.Value args) : base(args)
	{
	}
	
	////////////////////////////////////////////////////////////////////////////////

	public override int Value
	{
		get
        {
            int value = 0;

            // add up our inputs
            if (subInputs != null)
            {
                for (int i = 0; i < subInputs.Count; ++i)
                {
                    // Example: with an output range of 0..1 and three characters whose sub-values
                    // are 2, 0 and 1, the sum is 1 + 0 + 1 = 2 before the outer clamp.
                    value += Mathf.Clamp(subInputs[i].Value, outValueMin, outValueMax);
                }
            }

            // clamp our value
            return ClampValue(value);
        }
	}

	////////////////////////////////////////////////////////////////////////////////

	public override void Setup(IBadgeContext context, System.Action<int> onValueChanged)
	{
        // base.Setup stores the callback first. The Teardown that follows then drops the wrappers
        // from any earlier Setup, so calling Setup again does not stack duplicates.
        base.Setup(context, onValueChanged);

        // store context
        this.context = context as CharacterListBadgeContext;

		// clear old data
		Teardown();
				
		// get inputs from character badge definition
		GlobalConfigManager.BadgeDefinition input = RalveRen.Instance.GetBadgeManager().GetBadgeDefinition(args["characterDataFrom"].AsString);
		if(input != null) {

			// setup output value range
			GlobalConfigManager.BadgeDefinition.Range range = input.outputValueRange;
			outValueMin = Mathf.Min(range.min, range.max);
			// Min and max are ordered here, so a reversed output range still clamps correctly in
			// Value.
			outValueMax = Mathf.Max(range.min, range.max);

			// setup sub inputs with character data
			for (int i = 0; i < this.context.characters.Count; ++i) {
				// The wrapper's own value is ignored. Each change reports the full recomputed
				// Value instead.
				subInputs.Add(new BadgeWrapper(input.inputs, new CharacterBadgeContext() { characterId = this.context.characters[i].ID }, (BadgeWrapper wrapper) => { onValueChanged(Value); }));
			}
		}
	}
	
	public override void Teardown()
	{
		// clear inputs
		if(subInputs != null) {
			for (int i = 0; i < subInputs.Count; ++i) {
				subInputs[i].Teardown();
			}
		}
		subInputs.Clear();
	}
}
