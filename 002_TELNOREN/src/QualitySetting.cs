/*
 * Holds one graphics quality profile, built either from JSON through FromJson or restored from
 * PlayerPrefs through GetLastUsed. StoreAsLastUsed writes the core values and seven named Extra
 * options under prefixed keys, then sets a stored flag. RemembersLastUsed checks that flag, and
 * GetLastUsed reads the same keys back, so the key lists in those two methods must stay matched.
 * Extra holds further integer options keyed by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class QualitySetting
{
		
	// JSON properties
	private static readonly string PROP_NAME = "Name";

	private static readonly string PROP_ORDER = "Order";
	
	private static readonly string PROP_SHADER_LOD = "ShaderLOD";

	private static readonly string PROP_ANTIALIASING = "AntiAliasing";

	/// <summary>
	/// This key text must match both the JSON field and the PlayerPrefs key built from it; changing
	/// it leaves values saved under the old key unread.
	/// </summary>
	private static readonly string PROP_BLEND_WEIGHTS = "BlendWeigths";

	private static readonly string PROP_PIXEL_LIGHTS = "PixelLights";
	
	private static readonly string PROP_VSYNC = "VSync";	

	private static readonly string PROP_FPS = "FPS";
	
	private static readonly string PROP_MAX_TEXTURE_MIP = "MaxTextureMip";
	
	private static readonly string PROP_ANISOTROPIC_ENABLED = "AnisotropicEnabled";
	
	/// <summary>
	/// The JSON object under this key is turned into a name-to-int map for Extra.
	/// </summary>
	private static readonly string PROP_EXTRA = "Extra";

	// Makes the Unity unified QualitySetting config from JSON Values
	public static QualitySetting FromJson(Json.Value v)
	{
		// The object initializer runs after the constructor, so the converted dictionary replaces
		// the empty Extra created there.
		return new QualitySetting()
		{
			Name = v[PROP_NAME].AsString,
			Order = v[PROP_ORDER].AsInt,
			ShaderLOD = v[PROP_SHADER_LOD].AsInt,
			AntiAliasing = v[PROP_ANTIALIASING].AsInt,
			BlendWeigths = v[PROP_BLEND_WEIGHTS].AsInt,
			PixelLights = v[PROP_PIXEL_LIGHTS].AsInt,
			VSync = v[PROP_VSYNC].AsInt,
			FPS = v[PROP_FPS].AsInt,
			MaxTextureMip = v[PROP_MAX_TEXTURE_MIP].AsInt,
			AnisotropicEnabled = v[PROP_ANISOTROPIC_ENABLED].AsBoolean,
			Extra = Json.Converter.AsObjectDictionary<int>( v[PROP_EXTRA], Json.Converter.AsInt)
		};
	}

	public QualitySetting()
	{
		// Extra starts empty so that GetExtra and SetExtra work on instances not built from JSON,
		// such as the one GetLastUsed fills.
		Extra = new Dictionary<string, int>();
	}

	public string Name { get; private set; }

	public int Order { get; private set; }

	public int ShaderLOD { get; private set; }

	public int AntiAliasing { get; private set; }

	public int BlendWeigths { get; private set; }

	public int PixelLights { get; private set; }

	public int VSync { get; private set; }

	public int FPS { get; private set; }

	public int MaxTextureMip { get; private set; }

	public bool AnisotropicEnabled { get; private set; }

	public Dictionary<string, int> Extra { get; private set; }

	// Extra Settings Constants
	private static readonly string PROP_EXTRA_SHADOWS = "Shadows";

	/// <summary>
	/// Only these seven extra options are persisted by StoreAsLastUsed; any other entry in Extra is
	/// lost on a store-and-restore round trip.
	/// </summary>
	private static readonly string PROP_EXTRA_CAMERA_BLOOM = "CameraBloom";

	private static readonly string PROP_EXTRA_RESOLUTION_SCALE = "ResolutionScale";

	private static readonly string PROP_EXTRA_MAX_VFX_PARTICLES = "MaxVFXParticles";

	private static readonly string PROP_EXTRA_MAX_ENV_PARTICLES = "MaxEnvParticles";

	private static readonly string PROP_EXTRA_ALLOW_LOCAL_BUNDLES = "allowLocalBundles";

	private static readonly string PROP_EXTRA_ALLOW_PERSISTENT_ASSETS = "allowPersistentAssets";

	// To prevent clashes, we prepend PLAYERPREF_PREFIX to keys of any QualitySetting preferences
	private static readonly string PLAYERPREF_PREFIX = "PLAYER_PREF_";

	// Storages of "extra" meta-information
	private static readonly string META_FRIENDLY_SETTING_NAME = "PLAYER_PREF_FRIENDLY_QS_NAME";

	/// <summary>
	/// Both meta keys already contain the prefix text and are used directly rather than through
	/// PREFIX; the stored flag counts only when it equals 1.
	/// </summary>
	private static readonly string META_LAST_QUALITY_SETTING_IS_STORED = "PLAYER_PREF_LAST_QS_IS_STORED";

	// Callers shouldn't be aware that this class is adding a prefix to the data being save
	// into PlayerPrefs
	private static string PREFIX (string property)
	{
		// For example, "Shadows" becomes the key "PLAYER_PREF_Shadows".
		return PLAYERPREF_PREFIX + property;
	}

	public bool GetExtra (string otherOption, out int value)
	{
		value = 0;

		bool exists = false;
		// When the option is missing, TryGetValue sets value to 0, so callers get false and 0.
		exists = Extra.TryGetValue(otherOption, out value);
		
		return exists;
	}

	private void SetExtra (string otherOption, int value)
	{
		// Dictionary.Add throws if the key already exists; GetLastUsed calls this only on a fresh
		// instance, once per key.
		Extra.Add (otherOption, value);
	}

	private static void UpdateExtraSetting (QualitySetting setting, string key)
	{
		int extra;

		// Deleting the key when the option is absent stops a value stored for an earlier setting
		// from being read back for this one.
		if (setting.GetExtra (key, out extra)) {
			PlayerPrefs.SetInt (PREFIX (key), extra);
		} else {
			PlayerPrefs.DeleteKey (PREFIX (key));
		}
	}

	private static void RetrieveExtraSetting (string key, QualitySetting setting)
	{
		// A missing key leaves the option out of Extra instead of adding it as 0.
		if (PlayerPrefs.HasKey(PREFIX(key))) {
			setting.SetExtra(key, PlayerPrefs.GetInt(PREFIX(key)));
		}
	}

	public static bool RemembersLastUsed ()
	{
		return PlayerPrefs.HasKey (META_LAST_QUALITY_SETTING_IS_STORED) &&
			PlayerPrefs.GetInt (META_LAST_QUALITY_SETTING_IS_STORED) == 1;
	}

	public static QualitySetting GetLastUsed (out string qualitySettingName)
	{
		// When nothing is remembered, the caller gets null together with this placeholder name.
		qualitySettingName = "(no setting stored)";
		QualitySetting lastUsed = null;
		if (RemembersLastUsed ()) {
			qualitySettingName = PlayerPrefs.GetString (META_FRIENDLY_SETTING_NAME);
		
			lastUsed = new QualitySetting ();
			lastUsed.Name = PlayerPrefs.GetString (PREFIX (PROP_NAME));
			// Order is not written by StoreAsLastUsed, so a restored profile always gets the fixed
			// value 200.
			lastUsed.Order = 200;
			lastUsed.ShaderLOD = PlayerPrefs.GetInt (PREFIX (PROP_SHADER_LOD));
			lastUsed.AntiAliasing = PlayerPrefs.GetInt (PREFIX (PROP_ANTIALIASING));
			lastUsed.BlendWeigths = PlayerPrefs.GetInt (PREFIX (PROP_BLEND_WEIGHTS));
			lastUsed.PixelLights = PlayerPrefs.GetInt (PREFIX (PROP_PIXEL_LIGHTS));
			lastUsed.VSync = PlayerPrefs.GetInt (PREFIX (PROP_VSYNC));
			lastUsed.FPS = PlayerPrefs.GetInt (PREFIX (PROP_FPS));
			lastUsed.MaxTextureMip = PlayerPrefs.GetInt (PREFIX (PROP_MAX_TEXTURE_MIP));
			// The flag is saved as 1 or 0; any stored value other than 1 reads back as false.
			lastUsed.AnisotropicEnabled =
				PlayerPrefs.GetInt (PREFIX (PROP_ANISOTROPIC_ENABLED)) == 1 ? true : false;

			RetrieveExtraSetting(PROP_EXTRA_SHADOWS, lastUsed);
			RetrieveExtraSetting(PROP_EXTRA_CAMERA_BLOOM, lastUsed);
			RetrieveExtraSetting(PROP_EXTRA_RESOLUTION_SCALE, lastUsed);
			RetrieveExtraSetting(PROP_EXTRA_MAX_VFX_PARTICLES, lastUsed);
			RetrieveExtraSetting(PROP_EXTRA_MAX_ENV_PARTICLES, lastUsed);
			RetrieveExtraSetting(PROP_EXTRA_ALLOW_LOCAL_BUNDLES, lastUsed);
			RetrieveExtraSetting(PROP_EXTRA_ALLOW_PERSISTENT_ASSETS, lastUsed);
		}
		
		return lastUsed;
	}
	
	public static void StoreAsLastUsed (string settingName, QualitySetting setting)
	{
		// A null setting writes nothing, so any earlier stored values and the flag stay as they
		// were.
		if (setting != null) {
			// The friendly name is stored apart from setting.Name and comes back through the out
			// parameter of GetLastUsed.
			PlayerPrefs.SetString (META_FRIENDLY_SETTING_NAME, settingName);
			PlayerPrefs.SetInt (META_LAST_QUALITY_SETTING_IS_STORED, 1);
			
			PlayerPrefs.SetString (PREFIX (PROP_NAME), setting.Name);
			PlayerPrefs.SetInt (PREFIX (PROP_SHADER_LOD), setting.ShaderLOD);
			PlayerPrefs.SetInt (PREFIX (PROP_ANTIALIASING), setting.AntiAliasing);
			PlayerPrefs.SetInt (PREFIX (PROP_BLEND_WEIGHTS), setting.BlendWeigths);
			PlayerPrefs.SetInt (PREFIX (PROP_PIXEL_LIGHTS), setting.PixelLights);
			PlayerPrefs.SetInt (PREFIX (PROP_VSYNC), setting.VSync);
			PlayerPrefs.SetInt (PREFIX (PROP_FPS), setting.FPS);
			PlayerPrefs.SetInt (PREFIX (PROP_MAX_TEXTURE_MIP), setting.MaxTextureMip);
			PlayerPrefs.SetInt (PREFIX (PROP_ANISOTROPIC_ENABLED), setting.AnisotropicEnabled ? 1 : 0);
			
			// These seven keys must match the RetrieveExtraSetting calls in GetLastUsed.
			UpdateExtraSetting(setting, PROP_EXTRA_SHADOWS);
			UpdateExtraSetting(setting, PROP_EXTRA_CAMERA_BLOOM);
			UpdateExtraSetting(setting, PROP_EXTRA_RESOLUTION_SCALE);
			UpdateExtraSetting(setting, PROP_EXTRA_MAX_VFX_PARTICLES);
			UpdateExtraSetting(setting, PROP_EXTRA_MAX_ENV_PARTICLES);
			UpdateExtraSetting(setting, PROP_EXTRA_ALLOW_LOCAL_BUNDLES);
			UpdateExtraSetting(setting, PROP_EXTRA_ALLOW_PERSISTENT_ASSETS);
		}
	}

}
