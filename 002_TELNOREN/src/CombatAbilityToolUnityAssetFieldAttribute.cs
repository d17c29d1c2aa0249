using System;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolUnityAssetFieldAttribute : Attribute, IStringAllowedValuesProvider
{
    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="assetType">[required] the type of asset to search for (mandatory)</param>
    /// <param name="assetFolders">[optional] ex: "Assets/Weapon/Data/Weapons/Error" default to "Assets"</param>
    /// <param name="nameSearchKey">[optional] ex: "Bullet t:texture" default to "t:<AssetType>"</param>
    public CombatAbilityToolUnityAssetFieldAttribute(Type assetType, string[] assetFolders = null, string nameSearchKey = null)
	{
	}

	public string[] GetAllowedValues()
	{
        return new string[0];
	}
}
