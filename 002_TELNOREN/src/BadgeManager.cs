using System.Collections.Generic;

/// <summary>
/// Keeps the badges on screen up to date. A badge's node name picks its definition from the global
/// config ("badges"); the definition's inputs are evaluated for the badge's context, the badge is
/// shown while the value is inside the definition's enabled range, and its label is the value
/// formatted with the definition's low-cap, in-range or high-cap string.
/// </summary>
public class BadgeManager
{
	private Dictionary<BadgeBehaviour, BadgeWrapper> _activeBadges;

	public BadgeManager()
	{
		_activeBadges = new Dictionary<BadgeBehaviour, BadgeWrapper>();
	}

	public void Setup()
	{
		_activeBadges.Clear();
	}

	public void Teardown()
	{
		foreach (BadgeWrapper wrapper in _activeBadges.Values)
		{
			wrapper.Teardown();
		}
		_activeBadges.Clear();
	}

	/// <summary>
	/// Null when the global config has no definition of that name.
	/// </summary>
	public GlobalConfigManager.BadgeDefinition GetBadgeDefinition(string name)
	{
		if (string.IsNullOrEmpty(name) || RalveRen.Instance == null)
		{
			return null;
		}

		GlobalConfigManager config = RalveRen.Instance.GetGlobalConfig();
		if (config == null || config.badgeDefinitions == null)
		{
			return null;
		}

		GlobalConfigManager.BadgeDefinition definition = null;
		config.badgeDefinitions.TryGetValue(name, out definition);
		return definition;
	}

	/// <summary>
	/// A badge without a definition, or with a disabled one, is hidden. Activating a badge that is
	/// already active starts it over with the new context.
	/// </summary>
	public void ActivateBadge(BadgeBehaviour badge, IBadgeContext context)
	{
		DeactivateBadge(badge);

		GlobalConfigManager.BadgeDefinition definition = GetBadgeDefinition(badge.NodeName);
		if (definition == null || !definition.enabled)
		{
			badge.SetEnabled(false);
			return;
		}

		BadgeWrapper wrapper = new BadgeWrapper(definition.inputs, context, (BadgeWrapper changed) => ShowValue(badge, definition, changed.Value));
		_activeBadges[badge] = wrapper;
		ShowValue(badge, definition, wrapper.Value);
	}

	public void DeactivateBadge(BadgeBehaviour badge)
	{
		BadgeWrapper wrapper;
		if (_activeBadges.TryGetValue(badge, out wrapper))
		{
			_activeBadges.Remove(badge);
			wrapper.Teardown();
		}
	}

	public void RefreshBadge(BadgeBehaviour badge, IBadgeContext context)
	{
		ActivateBadge(badge, context);
	}

	/// <summary>
	/// A value below the output range shows the low-cap string with the range minimum, above it the
	/// high-cap string with the maximum, otherwise the in-range string with the value ({value}).
	/// </summary>
	private static void ShowValue(BadgeBehaviour badge, GlobalConfigManager.BadgeDefinition definition, int value)
	{
		GlobalConfigManager.BadgeDefinition.Range enabledRange = definition.enabledRange;
		bool enabled = enabledRange == null || (value >= enabledRange.min && value <= enabledRange.max);
		badge.SetEnabled(enabled);
		if (!enabled)
		{
			return;
		}

		GlobalConfigManager.BadgeDefinition.Range outputRange = definition.outputValueRange;
		GlobalConfigManager.BadgeDefinition.OutputFormat format = definition.outputFormat ?? new GlobalConfigManager.BadgeDefinition.OutputFormat();
		string key = format.inRange;
		int shown = value;
		if (outputRange != null && value < outputRange.min)
		{
			key = format.lowCap;
			shown = outputRange.min;
		}
		else if (outputRange != null && value > outputRange.max)
		{
			key = format.highCap;
			shown = outputRange.max;
		}

		LocalizationManager loc = RalveRen.Instance != null ? RalveRen.Instance.GetLocalizationManager() : null;
		string text = loc != null ? loc.T(key, "value", shown.ToString()) : shown.ToString();
		badge.SetValue(text);
	}
}
