using Json;

/// <summary>
/// Checks that the asset names found at an element path are in the asset manifest. With
/// followKeyMethod (the default) a name is first turned into its manifest key the way the game
/// does when it loads the asset (lowercased); without it the name is looked up as written.
/// </summary>
public class ValidateAssetManifestElementAttribute : ValidateElement
{
	private bool _followKeyMethod;

	public ValidateAssetManifestElementAttribute(string elementPath, bool nullable = false, bool followKeyMethod = true)
		: base(elementPath, nullable)
	{
		_followKeyMethod = followKeyMethod;
	}

	public override bool Validate(object instance, Json.Value src, string fileName, ProtoDBManager protoDB, DataValidationUtils.InternalData internalData)
	{
		AssetManifest manifest = internalData != null ? internalData.assetManifest : null;
		if (manifest == null)
		{
			DataValidationUtils.Log(fileName, "No asset manifest to check \"" + ElementPath + "\" against", ValidationErrorType.Uncategorized);
			return false;
		}

		bool valid = true;
		foreach (string assetName in GetElementValues(src) ?? new string[] { null })
		{
			if (!ValidateForNull(assetName, fileName, ref valid))
			{
				continue;
			}

			string key = _followKeyMethod ? FrameworkHelpers.GetNullableLowercasedString(assetName) : assetName;
			if (!manifest.AssetExists(key))
			{
				DataValidationUtils.Log(fileName, "Asset \"" + assetName + "\" at path \"" + ElementPath + "\" is not in the asset manifest",
					ValidationErrorType.MissingAsset);
				valid = false;
			}
		}
		return valid;
	}
}
