/*
 * Marks a field; the attribute carries no data of its own.
 */
using System;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolLocalizationField : Attribute
{
}
