/*
 * Base for badge inputs. It keeps the JSON arguments, exposes a Value that subclasses override (it
 * is always 0 here), and clamps numbers into the "range" argument. Setup stores the change
 * callback. Subclasses recompute their Value and then call OnUpdated, which passes the new Value
 * to that callback.
 */
using UnityEngine;
using Json;

/// <summary>
/// Badge input.
/// </summary>
public class BadgeInput 
{
	protected Json.Value args;
	private System.Action<int> onValueChanged;

	public BadgeInput (Json.Value args)
	{
		// make sure an object was actually passed
		if(args == null || args.Type != Json.ValueType.Object) {
			// When no argument object is given, an empty object is used instead, so later lookups
			// such as args["range"] read from an empty object.
			this.args = Factory.CreateObject(null);
		}
		else {
			this.args = args;
		}
	}
	
	////////////////////////////////////////////////////////////////////////////////

	public virtual int Value
	{
		get { return 0; }
		protected set { }
	}

	protected GlobalConfigManager.BadgeDefinition.Range Range
	{
		get { return Json.Converter.AsObject<GlobalConfigManager.BadgeDefinition.Range>(args["range"], GlobalConfigManager.BadgeDefinition.Range.Parse); }
	}

	protected int ClampValue(int value)
	{
		GlobalConfigManager.BadgeDefinition.Range range = Range;

		// Taking the min and max lets the clamp work even when the range is written reversed.
		// Example: min 5 and max 1 give bounds 1..5, so 7 clamps to 5.
		return Mathf.Clamp(value, Mathf.Min(range.min, range.max), Mathf.Max(range.min, range.max));
	}

	////////////////////////////////////////////////////////////////////////////////
	
	public virtual void Setup(IBadgeContext _context, System.Action<int> onValueChanged)
	{
		// store callback
		this.onValueChanged = onValueChanged;
	}

	public virtual void Teardown()
	{
	}

	////////////////////////////////////////////////////////////////////////////////

	protected void OnUpdated()
	{
		// Setup must run first, because the callback it stores is invoked here.
		onValueChanged(Value);
	}

	////////////////////////////////////////////////////////////////////////////////
}
