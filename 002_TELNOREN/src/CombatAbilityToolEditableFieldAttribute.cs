/*
 * Marks a field with a label and an item label; the no-argument constructor leaves both null,
 * while the other defaults the item label to empty.
 */
using System;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolEditableFieldAttribute : Attribute
{
	public string Label { get; private set; }
    public string ItemLabel { get; private set; }

    public CombatAbilityToolEditableFieldAttribute() { }
	public CombatAbilityToolEditableFieldAttribute(string label, string itemLabel = "") { Label = label; ItemLabel = itemLabel; }
}
