/*
 * Marks a field with a flag, on by default, that SubclassesOnly exposes to whoever reads the
 * attribute.
 */
using System;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolComponentFieldAttribute : Attribute
{
    public bool SubclassesOnly { get; private set; }

	public CombatAbilityToolComponentFieldAttribute(bool onlySubclasses = true) 
	{
        this.SubclassesOnly = onlySubclasses;
	}
}
