/*
 * Marks a field whose allowed string values are the currency names in Currency.AllCurrencies,
 * offered through IStringAllowedValuesProvider.
 */
using System;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolCurrencyFieldAttribute : Attribute, IStringAllowedValuesProvider
{
	public CombatAbilityToolCurrencyFieldAttribute() { }
	public string[] GetAllowedValues() { return Currency.AllCurrencies; }
}
