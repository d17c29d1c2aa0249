using System.Collections.Generic;
using UnityEngine;
using Json;

/// <summary>
/// Names the quality asset for a device and the quality levels it supports.
/// </summary>
public class DeviceQuality
{
	/// <summary>
	/// Creates a new device-quality configuration instance.
	/// </summary>
	public DeviceQuality ()
	{
	}
	
	/// <summary>
	/// Creates a new device-quality configuration instance.
	/// </summary>
	/// <param name="assetPath">Asset path.</param>
	/// <param name="supportedLevels">Supported levels.</param>
	public DeviceQuality (string assetPath, List<string> supportedLevels)
	{
		this.AssetPath = assetPath;
		this.SupportedLevels = supportedLevels;
	}
	
	public string AssetPath {get; private set;}

	public List<string> SupportedLevels { get; private set; }
	
	public static DeviceQuality FromJson (Json.Value v)
	{
		// The parameterless constructor leaves both properties null until set here.
		return new DeviceQuality () {
			AssetPath = v["AssetPath"].AsString,
			SupportedLevels = Json.Converter.AsStringList(v["SupportedLevels"])
		};
	}
}
