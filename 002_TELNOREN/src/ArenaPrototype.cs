/*
 * Describes an arena by copying its world, region and asset names out of the prototype data when
 * setup runs. The music volume is the only value that is still read from the data on each access.
 * A static helper joins the localized world and region names into one display title.
 */
using UnityEngine;

[DataSource ("Arena", "/../ProtoDBData/Arena")]
[ValidateLocStringElement ("Leaderboard", "WorldName")]
[ValidateLocStringElement ("Region Name", "RegionName")]
[ValidateAssetManifestElement ("SceneAsset", false)]
[ValidateAssetManifestElement ("MusicTrackAsset", false)]
[ValidateAssetManifestElement ("DioramaPrefab", false)]
[ValidateAssetManifestElement ("DioramaPvPPrefab", false)]
[ValidateAssetManifestElement ("CameraTourAnimation", false)]
[ValidateAssetManifestElement ("ScreenshotAsset", true)]
public class ArenaPrototype : Prototype
{
	private string _worldName;
	private string _regionName;
	private string _sceneAsset;
	private string _musicTrackAsset;
	private string _dioramaPrefab;
	private string _dioramaPvPPrefab;
	private string _cameraTourAnimation;
	private string _screenshotAsset;

	public ArenaPrototype() {}

	public string WorldName { get { return _worldName; } }

	public string RegionName { get { return _regionName; } }

	public string SceneAsset { get { return _sceneAsset; } }

	public string MusicTrackAsset { get { return _musicTrackAsset; } }

	public string DioramaPrefab { get { return _dioramaPrefab; } }

	public string DioramaPvPPrefab { get { return _dioramaPvPPrefab; } }

	public string CameraTourAnimation { get { return _cameraTourAnimation; } }

	public string ScreenshotAsset { get { return _screenshotAsset; } }

	/// <summary>
	/// Unlike the cached strings, this value is read from the data on every call, so it always
	/// reflects the current data.
	/// </summary>
	public float MusicVolumePercent { get { return _data["MusicVolumePercent"].AsFloat; } }

	/// <summary>
	/// Copies each string field once, so the getters above return the values as they stood at setup
	/// time.
	/// </summary>
	protected override void OnSetup()
	{
		_worldName = _data["WorldName"].AsString;
		_regionName = _data["RegionName"].AsString;
		_sceneAsset = _data["SceneAsset"].AsString;
		_musicTrackAsset = _data["MusicTrackAsset"].AsString;
		_dioramaPrefab = _data["DioramaPrefab"].AsString;
		_dioramaPvPPrefab = _data["DioramaPvPPrefab"].AsString;
		_cameraTourAnimation = _data["CameraTourAnimation"].AsString;
		_screenshotAsset = _data["ScreenshotAsset"].AsString;
	}

	/// <summary>
	/// Looks up both names through the localization manager and joins them with a colon. For
	/// example, "North" and "Gate" give "North: Gate".
	/// </summary>
	public static string GetFullArenaName(LocalizationManager loc, ArenaPrototype arena)
	{
		string worldName = loc.T(arena.WorldName);
		string regionName = loc.T(arena.RegionName);
		return worldName + ": " + regionName;
	}
}
