/*
 * Defines validation attributes that check one data record and report each failure through
 * DataValidationUtils.Log. The abstract base stores an element path and a nullable flag, reads the
 * string values found at that path in the JSON source, and provides a shared null check. The enum
 * and string-array validators test those JSON values. The internal-data validator instead treats
 * the path as a property chain on the deserialized instance, gathers IDs by reflection, and looks
 * them up among the supplied loot tables.
 */
using UnityEngine;
using System.Collections;
using Json;
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Base attribute for validating the values found at an element path
/// of a data record.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public abstract class ValidateElement : Attribute
{
    /// <summary>
    /// When true, an empty or missing value is skipped silently; when false, it is logged as a
    /// NullValue error.
    /// </summary>
    private bool _nullable;
    public bool Nullable
    {
        get
        {
            return _nullable;
        }
    }
    /// <summary>
    /// Used as a JSON element path by GetElementValues and as a "=&gt;" property chain by
    /// GetReferenceIDs, so its meaning depends on which subclass reads it.
    /// </summary>
    private string _elementPath = string.Empty;
    public string ElementPath
    {
        get
        {
            return _elementPath;
        }
    }

    public ValidateElement(string elementPath, bool nullable)
    {
        _elementPath = elementPath;
        _nullable = nullable;
    }

    /// <summary>
    /// Maps each JSON element found at the path to its AsString text. It returns null, not an empty
    /// array, when GetJsonElements finds nothing, and the Validate overrides rely on that
    /// distinction.
    /// </summary>
    public string[] GetElementValues(Json.Value src)
    {
        
        Json.Value[] elements = DataValidationUtils.GetJsonElements(src, _elementPath);
        
        if (elements != null)
        {
            return elements.Select(x => x.AsString).ToArray();
        }

        return null;
    }

    /// <summary>
    /// Returns true only if every checked value passes. A failure is logged with fileName and
    /// clears the result, and checking goes on so that every bad value in the record is reported.
    /// </summary>
    public abstract bool Validate(object instance, Json.Value src, string fileName, ProtoDBManager protoDB, DataValidationUtils.InternalData internalData);

    /// <summary>
    /// Returns true only for a non-empty value, meaning the caller should go on to check it. A null
    /// or empty value always returns false. It sets valid to false and logs only when the attribute
    /// is not Nullable. Because valid is passed by ref, one failure stays recorded across all later
    /// loop iterations.
    /// </summary>
    protected bool ValidateForNull(string value, string fileName, ref bool valid)
    {
        if (string.IsNullOrEmpty(value))
        {
            if (!Nullable)
            {
                DataValidationUtils.Log(fileName, "Null Value at \"" + ElementPath + "\"",
                    ValidationErrorType.NullValue);
                valid = false;
            }
            return false;

        }
        return true;
    }

#region Reference IDs
    private void AppendSanitizedValueToList(List<string> targetList,string value,string instanceName)
    {
        // Every collected ID goes through FrameworkHelpers.GetNullableLowercasedString, so all IDs
        // share the same normalization before they are compared.
        targetList.Add(FrameworkHelpers.GetNullableLowercasedString(value));
    }

    /// <summary>
    /// Follows a property chain separated by "=&gt;" and returns the strings found at its end. For
    /// example, with "Drops=&gt;LootID", it reads Drops; if Drops is enumerable, it recurses with
    /// "LootID" on each item and concatenates the results, otherwise it recurses on the single
    /// value.
    /// </summary>
    protected string[] GetReferenceIDs(string fieldName, object instance, string fileName)
    {
        DebugUtils.Assert(instance != null,"null instance supplied with Field: ",fieldName,", and value: ",fileName);
        List<string> returnIDs = new List<string>();


        // NonPublic is included so that chains can name private properties as well as public ones.
        var flags = (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        if (fieldName.Contains("=>"))
        {
            // The split is at the first "=>", so "A=>B=>C" gives propName "A" and the rest "B=>C".
            // The +2 skips both arrow characters.
            string propName = fieldName.Substring(0, fieldName.IndexOf("=>"));
            string propChainRest = fieldName.Substring(fieldName.IndexOf("=>") + 2);
            PropertyInfo traverseProperty = instance.GetType().GetProperty(propName, flags);

            DebugUtils.Assert(traverseProperty != null,"Could not find property \"",propName,"\" on class ", instance.GetType().Name, " following overall chain ", ElementPath);

            // An enumerable property fans out: each element is resolved separately against the
            // remaining chain.
            if (typeof(IEnumerable).IsAssignableFrom(traverseProperty.PropertyType))
            {
                foreach (var foreachObj in traverseProperty.GetValue(instance, null) as IEnumerable)
                {
                    returnIDs.AddRange(GetReferenceIDs(propChainRest, foreachObj, fileName));
                }
            }
            else
            {
                object singleObj = traverseProperty.GetValue(instance, null);
                returnIDs.AddRange(GetReferenceIDs(propChainRest, singleObj, fileName));
            }




        }
        else
        {
            PropertyInfo propInfo = instance.GetType().GetProperty(fieldName, flags);

            DebugUtils.Assert(propInfo != null,"Could not find property \"",fieldName,"\" on class ", instance.GetType().Name, " following overall chain ", ElementPath);

            // The string case must come before the general IEnumerable case, because string is
            // itself enumerable and would otherwise be split into characters.
            if (propInfo.PropertyType == typeof(string))
            {
                string value = propInfo.GetValue(instance, null) as string;
                AppendSanitizedValueToList(returnIDs, value,instance.GetType().Name);
            }
            else if (propInfo.PropertyType == typeof(string[]))
            {
                Array propValues = propInfo.GetValue(instance, null) as string[];
                for (int i = 0; i < propValues.Length; ++i)
                {
                    AppendSanitizedValueToList(returnIDs, propValues.GetValue(i) as string,instance.GetType().Name);
                }
            }
            else if (propInfo.PropertyType == typeof(List<string>))
            {
                List<string> propValues = propInfo.GetValue(instance, null) as List<string>;
                for (int i = 0; i < propValues.Count; ++i)
                {
                    AppendSanitizedValueToList(returnIDs, propValues[i],instance.GetType().Name);
                }
            }
            else if (typeof(IEnumerable).IsAssignableFrom(propInfo.PropertyType))
            {
                // Items that are not strings become null through the as cast, so they later show
                // up as null IDs.
                IEnumerable propValues = propInfo.GetValue(instance, null) as IEnumerable;
                foreach (object val in propValues) {
                    AppendSanitizedValueToList(returnIDs, val as string,instance.GetType().Name);
                }
            }
            else
            {
                // For an unsupported property type, only a warning is written and no IDs are
                // added, so the validator sees nothing to check.
                Debug.LogWarning("Currently no support for extracting reference ID for type " + propInfo.PropertyType.Name + " for property \"" + fieldName + "\" on class " + instance.GetType().Name);
            }
        }

        return returnIDs.ToArray();
    }

    #endregion
}

/// <summary>
/// Checks that each value at the path names a member of the given enum type. The constructor throws
/// at once for a null or non-enum type.
/// </summary>
public class ValidateEnum : ValidateElement
{
    private System.Type _enumeration;
    public ValidateEnum(System.Type enumeration, string elementPath, bool nullable = false) : base(elementPath, nullable)
    {
        if (enumeration == null || !enumeration.IsEnum)
        {
            throw new InvalidOperationException("Type must be an Enum");
        }

        _enumeration = enumeration;
    }

    public override bool Validate(object instance, Value src, string fileName, ProtoDBManager protoDB, DataValidationUtils.InternalData internalData)
    {
        bool valid = true;

        // A missing path becomes a single null entry, so it is reported as a null value unless
        // Nullable is set.
        string[] enumElements = GetElementValues(src) ?? new string[] { null };
        foreach (string enumElement in enumElements)
        {
            if (!ValidateForNull(enumElement, fileName, ref valid))
                continue;
            try
            {
                // Enum.Parse also accepts numeric text such as "99" without throwing, which is why
                // IsDefined is checked afterwards. Unknown names throw ArgumentException, which is
                // caught below.
                object enumValue = Enum.Parse(_enumeration, enumElement);

                if (!Enum.IsDefined(_enumeration, enumValue))
                {
                    DataValidationUtils.Log(fileName, "Invalid enumeration value \"" + enumElement + "\" of type \"" + _enumeration.Name + "\"",
                        ValidationErrorType.InvalidEnumeration);
                    valid = false;
                }
            }
            catch (ArgumentException)
            {
                DataValidationUtils.Log(fileName, "Invalid enumeration value \"" + enumElement + "\" of type \"" + _enumeration.Name + "\"",
                    ValidationErrorType.InvalidEnumeration);
                valid = false;
            }


        }

        return valid;
    }
}

/// <summary>
/// Accepts a value only if it appears in the given list of allowed strings. LINQ Contains uses
/// default string equality, so the match is exact and case-sensitive.
/// </summary>
public class ValidateStringArrayElement : ValidateElement
{
    string[] _stringArray;
    public ValidateStringArrayElement(string[] array, string elementPath, bool nullable = false) : base(elementPath, nullable)
    {
        _stringArray = array;
    }

    public override bool Validate(object instance, Json.Value src, string fileName, ProtoDBManager protoDB, DataValidationUtils.InternalData internalData)
    {
        string[] arrayElements = GetElementValues(src) ?? new string[] { null };

        bool valid = true;
        foreach(string arrayElement in arrayElements)
        {
            if (!ValidateForNull(arrayElement, fileName, ref valid))
                continue;

            if (!_stringArray.Contains(arrayElement))
            {
                valid = false;
                // The message includes the whole allowed list, joined with commas.
                DataValidationUtils.Log(fileName, "Invalid string array value \"" + arrayElement + "\" at path \"" + ElementPath + "\" of array [" + string.Join(",", _stringArray) + "]",
                    ValidationErrorType.InvalidStringArrayValue);
            }
        }

        return valid;
    }

    

}




/// <summary>
/// Checks that IDs referenced by properties of the instance exist in the internal data collected
/// for this validation pass.
/// </summary>
public class ValidateDataInternal : ValidateElement
{
    private string[] _internalDataTypes;
    

    public ValidateDataInternal(string dataSourceType, string elementPath, bool nullable = false) : base(elementPath, nullable)
    {
        _internalDataTypes = new string[] { dataSourceType };
    }

    public ValidateDataInternal(string[] dataSourceTypes, string elementPath, bool nullable = false)
        : base(elementPath, nullable)
    {
        _internalDataTypes = dataSourceTypes;
    }

    

    public override bool Validate(object instance, Json.Value src,string fileName,ProtoDBManager protoDB, DataValidationUtils.InternalData internalData)
    {
        bool valid = true;

        // IDs come from the instance through the property chain in ElementPath, not from src. This
        // means the chain's final values decide what is checked.
        string[] internalIDs = base.GetReferenceIDs(ElementPath, instance,fileName);


        foreach (string internalID in internalIDs)
        {
            if (!ValidateForNull(internalID, fileName, ref valid))
                continue;

            bool foundInternalID = false;

            


            // A lookup happens only when "LootTable" is among the listed data types. An ID counts
            // as found when some loot table's ProtoID equals it.
            if (_internalDataTypes.Contains("LootTable"))
            {
                for (int i = 0; i < internalData.lootTables.Count; ++i)
                {
                    if (internalData.lootTables[i].ProtoID == internalID)
                    {
                        foundInternalID = true;
                    }
                }
            }

            

            // Each ID that is not found is logged on its own, naming the data types searched and
            // the instance's class.
            if (!foundInternalID)
            {
                DataValidationUtils.Log(fileName, "Missing internal data \"" + internalID + "\" of type [" + String.Join(",", _internalDataTypes) + "] on class " + instance.GetType(),
                    ValidationErrorType.MissingDataReference);
                valid = false;
            }
        }

        return valid;
    }
}
