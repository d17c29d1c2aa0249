using System;

/// <summary>
/// The name the combat ability tool shows for an ability class instead of its type name.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class CombatAbilityToolFriendlyNameAttribute : Attribute
{
	public string FriendlyName { get; private set; }

	public CombatAbilityToolFriendlyNameAttribute(string friendlyName)
	{
		this.FriendlyName = friendlyName;
	}
}
