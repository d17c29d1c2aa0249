/// <summary>
/// Provider of the allowed string values.
/// </summary>
public interface IStringAllowedValuesProvider
{
	string[] GetAllowedValues();
}
