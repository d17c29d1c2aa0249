/*
 * Marks a field whose allowed string values are type names derived from a given type, plus a
 * ChangeComponentType flag for readers of the attribute.
 */
using System;
using System.Xml.Serialization;

using System.Linq;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolTypeFieldAttribute : Attribute, IStringAllowedValuesProvider
{
    public bool ChangeComponentType { get; private set; }
    private Type fieldType;
    private bool onlySubclasses;

    public CombatAbilityToolTypeFieldAttribute(Type type, bool onlySubclasses = true, bool changeComponentType = true)
    {
        this.fieldType = type;
        this.onlySubclasses = onlySubclasses;
        this.ChangeComponentType = changeComponentType;
    }

    public string[] GetAllowedValues()
    {
        // Scans every type in every loaded assembly and returns short names in sorted order; the
        // given type itself is included only when onlySubclasses is false, and same-named types
        // from different namespaces both appear.
        var values = (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                      from type in assembly.GetTypes()
                      where type.IsSubclassOf(fieldType) || (!onlySubclasses && type.Equals(fieldType))
                      orderby type.Name
                      select type.Name);

        return values.ToArray();
    }
}
