/*
 * Checks that every ID found at the element path names an entry in at least one listed data
 * source, and logs a missing-reference error for each that does not. Currency IDs are matched
 * against currency prototypes in the prototype database. Other types use a data source looked up
 * by name.
 */
using System.Linq;
using Json;

public class ValidateDataSourceReference : ValidateElement {
    /// <summary>
    /// The types are tried in turn, and a reference passes if any one of them holds it.
    /// </summary>
    private string[] _dataSourceTypes;
    public ValidateDataSourceReference(string dataSourceType, string elementPath, bool nullable = false)
        : base(elementPath, nullable) {
            _dataSourceTypes = new string[]{dataSourceType};
        }
    public ValidateDataSourceReference(string[] dataSourceTypes, string elementPath, bool nullable = false)
        : base(elementPath, nullable) {
            _dataSourceTypes = dataSourceTypes;
        }

    public override bool Validate(object instance, Json.Value src, string fileName,
                                  ProtoDBManager protoDB, DataValidationUtils.InternalData internalData) {
        var pass = true;
        var referencedIDs = GetReferenceIDs(ElementPath, instance, fileName);
        foreach (var referencedID in referencedIDs) {
            // References that fail this check are skipped, and the ref argument lets
            // ValidateForNull clear pass itself.
            if (!ValidateForNull(referencedID, fileName, ref pass)) {
                continue;
            }
            bool found = false;
            foreach (var dataSourceType in _dataSourceTypes) {
                // Currency does not go through GetSourceByName; it compares
                // GetNullableLowercasedString of the ID with that of each prototype's TypeName.
                if (dataSourceType == "Currency") {
                    var currencies = protoDB.GetAllPrototypesForCategory<CurrencyPrototype>();
                    for (int i = 0; i < currencies.Count; ++i){
                        if (FrameworkHelpers.GetNullableLowercasedString(currencies[i].TypeName) == FrameworkHelpers.GetNullableLowercasedString(referencedID)) {
                            found = true;
                        }
                    }
                    continue;
                }

                var source = DataValidationUtils.GetSourceByName(dataSourceType);
                // An unknown source type is logged under "None" and skipped, so it can never make
                // a reference pass.
                if (source == null) {
                    DataValidationUtils.Log("None", "Couldn't find data source \"" + dataSourceType + "\"", ValidationErrorType.Uncategorized);
                    continue;
                }
                if (source.ContainsElement(referencedID)) {
                    found = true;
                }
            }
            // The message lists all configured types joined by commas, such as [Item,Currency].
            if (!found) {
                DataValidationUtils.Log(fileName, "Missing data source " + "\"" + referencedID + "\"" + " of type [" + string.Join(",", _dataSourceTypes) + "] on class " +  instance.GetType(), ValidationErrorType.MissingDataReference);
                pass = false;
            }
        }
        return pass;
    }
}
