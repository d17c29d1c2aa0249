/// <summary>
/// Kinds of problem the data validators report through DataValidationUtils.Log.
/// </summary>
public enum ValidationErrorType
{
	Uncategorized,
	NullValue,
	InvalidBoolean,
	InvalidEnumeration,
	InvalidStringArrayValue,
	Localization,
	MissingDataReference,
	MissingAsset
}
