/*
 * Marks a field whose allowed string values are the prototype ids of one category, read from the
 * editor's prototype database.
 */
using System;
using System.Collections.Generic;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolProtoIDFieldAttribute : Attribute, IStringAllowedValuesProvider
{
    private string category;

	public CombatAbilityToolProtoIDFieldAttribute(string prototypeCategory) 
	{ 
        this.category = prototypeCategory;
    }

    /// <summary>
    /// Without a manager, the list holds only "None"; otherwise ids are sorted and "None" goes
    /// first, so ids "b","a" give "None","a","b".
    /// </summary>
    public string[] GetAllowedValues()
    {
        ProtoDBManager pdbMgr = EditorProtoDBManager.GetProtoDBManager();
        List<string> retval = pdbMgr == null ? new List<string>() : pdbMgr.GetAllProtoIDsForCategory(category);
        retval.Sort();

        retval.Insert(0, "None");

        return retval.ToArray();
    }
}
