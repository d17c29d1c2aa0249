/*
 * Two validators for the values a data file holds at ElementPath: each checks every value found
 * there, lets ValidateForNull rule on nulls, and logs each failure but keeps checking the rest
 * before returning false. ValidateBoolean needs each JSON value to be a boolean.
 * ValidateLocStringElement needs each string to name an entry in the given section of the English
 * strings file, which is parsed once and kept in a static field shared by all instances.
 */
using System;
using System.IO;
using Json;

#region Boolean related attribute handlers

public class ValidateBoolean : ValidateElement
{
	public ValidateBoolean (string elementPath, bool nullable = false) : base(elementPath, nullable)
	{
	}

	public override bool Validate(object instance, Json.Value src, string fileName, ProtoDBManager protoDB, DataValidationUtils.InternalData internalData)
	{
		var values = DataValidationUtils.GetJsonElements(src, ElementPath);

		bool isValid = true;

		foreach (var jVal in values)
		{
			if (!ValidateForNull(jVal.AsString, fileName, ref isValid))
				continue;

			if (!jVal.IsBoolean)
			{
				isValid = false;
				DataValidationUtils.Log(fileName, "Invalid boolean value \"" + jVal.AsString + "\" at path \"" + ElementPath + "\"",
				                        ValidationErrorType.InvalidBoolean);
			}
		}

		return isValid;
	}
}

#endregion

#region Localization/String related attribute handlers

public class ValidateLocStringElement : ValidateElement
{
	string _locCategory = string.Empty;
	
	public ValidateLocStringElement (string locCategory, string elementPath, bool nullable = false) : base(elementPath, nullable)
	{
		_locCategory = locCategory;
	}

	static Json.Value _stringsFile = null;

	public override bool Validate(object instance, Json.Value src, string fileName, ProtoDBManager protoDB, DataValidationUtils.InternalData internalData)
	{
		bool isValid = true;
		// When the path yields no values, a single null is checked instead, so a missing element
		// is judged by the nullable rule.
		var elementValues = GetElementValues(src) ?? new string[] { null };
		foreach (var element in elementValues)
		{
			if (!ValidateForNull(element, fileName, ref isValid))
				continue;
		
			if (!ContainsLocString(element, _locCategory, fileName))
				isValid = false;
		}

		return isValid;
	}

	static bool ContainsLocString(string elementName, string locCategory, string fileName)
	{
		// The file is read only on first use, and the parsed value is kept even when empty, so
		// later calls fail the same way without rereading it.
		if (_stringsFile == null)
		{	
			var stringsPath = FileUtils.MakeFilePath(UnityEngine.Application.dataPath, "Data", "Strings_EN.txt");
			using (StreamReader reader = new StreamReader (stringsPath)) 
			{
				_stringsFile = Parser.Parse (reader.ReadToEnd ());
			}
		}

		if (_stringsFile.IsEmpty)
		{
			DataValidationUtils.Log("Strings_EN.txt", "Failed to load localization file", ValidationErrorType.Uncategorized);
			return false;
		}

		// Category "Items" and name "sword" look up "Items/sword"; the first match must be a
		// string.
		var locElements = DataValidationUtils.GetJsonElements(_stringsFile, locCategory + "/" + elementName);
		if (!locElements[0].IsString)
		{
			DataValidationUtils.Log(fileName, "Loc element \"" + elementName + "\" not found in section \"" + locCategory + "\"", ValidationErrorType.Localization);
			return false;
		}
		return true;
	}
}

#endregion
