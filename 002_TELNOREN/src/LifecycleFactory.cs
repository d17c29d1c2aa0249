using System;

/// <summary>
/// A factory for creating the right kind of lifecycle
/// </summary>
public class LifecycleFactory
{
	public LifecycleFactory()
	{
	}

	/// <summary>
	/// Loads a lifecycle .
	/// </summary>
	/// <returns>The lifecycle.</returns>
	/// <param name="json">Json.</param>
	public static Lifecycle Load(Json.Value json)
	{
		Lifecycle lifecycle = null;

		// A null json or an unknown Type falls back to a plain Lifecycle, so this never returns
		// null.
		string lifeCycleType = json != null ? json["Type"].AsString : string.Empty;
		switch (lifeCycleType)
		{
		case Lifecycle.TypeID:
			lifecycle = new Lifecycle();
			break;
		case "TickLifecycle":
			lifecycle = new TickLifecycle();
			break;
		case "OwnerLifecycle":
			lifecycle = new OwnerLifecycle();
			break;
		default:
			lifecycle = new Lifecycle();
			break;
		}

		// Setup runs before Load so that data values override the defaults.
		lifecycle.Setup();
		if(json != null)
		{
			lifecycle.Load(json);
		}

		return lifecycle;
	}
}
