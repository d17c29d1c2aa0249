/*
 * Chooses and applies Android graphics quality settings described in a Json file. Setup resets the
 * state and may reapply the setting remembered from the last run. ReloadData then starts a chain
 * of callbacks that loads and parses the file into a device table and a quality table, picks a
 * device profile, and applies its highest-ordered supported level. Most later changes go through
 * SetQualityLevel, which falls back to a supported level, pushes the values into Unity's
 * QualitySettings, Shader, Screen and Application, queues a change event, and remembers the
 * choice. Most lookups read the dictionaries that Setup creates and Teardown nulls, so Setup has
 * to come first.
 */
using UnityEngine;

using Xenon;

using System;
using System.Collections.Generic;
using Json;

// Object that contains all the quality settings loaded from the Json file
public class QualitySettingsManager : IManagedLifespan
{
    /// <summary>
    /// These are the bounds for the applied frame rate: an FPS of 120 becomes 60, and 15 becomes
    /// 30.
    /// </summary>
    public static readonly int MinFrameRate = 30;
    public static readonly int MaxFrameRate = 60;
    /// <summary>
    /// This event is queued with the name of the level actually applied as its payload.
    /// </summary>
    public static readonly string QualitySettingChangedEventName = "QualitySettingChanged";
    /// <summary>
    /// This device key is kept when no Devices entry matches. GetSupportedQualityLevels then
    /// returns it as the only level.
    /// </summary>
    private static readonly string DefaultDeviceName = "AndroidNotFound";
    public static readonly string LAST_PLAYER_TYPE_KEY = "LAST_PLAYER";

    /// <summary>
    /// This is set to true only after a file has parsed and a level has been applied. A parse
    /// failure leaves it as it was.
    /// </summary>
    public bool IsLoaded
    {
        get;
        private set;
    }

    public string QualitySettingsLevel
    {
        get { return _currentQualityLevel; }
        set { SetQualityLevel(value); }
    }

    public string DeviceName
    {
        get { return _deviceName; }
    }

    public int FrameRate
    {
        get { return _currentFPS; }
    }

    private Dictionary<string, QualitySetting> _qualities;
    private Dictionary<string, DeviceQuality> _devices;

    private string _currentQualityLevel;

    private string _deviceName = string.Empty;

    private BaseApp _app;
    /// <summary>
    /// This is the screen resolution at construction. Resolution scaling multiplies it, not the
    /// current resolution, so repeated quality changes don't shrink the screen step by step.
    /// </summary>
    private Resolution _initResolution;
    private int _currentFPS;

    public QualitySettingsManager()
    {
        _initResolution = Screen.currentResolution;
        IsLoaded = false;
    }

    public void Setup(BaseApp hostApp)
    {
        _app = hostApp;

        _qualities = new Dictionary<string, QualitySetting>();
        _devices = new Dictionary<string, DeviceQuality>();
        // Starting from the default name means device lookups find nothing until a load matches a
        // real profile.
        _deviceName = DefaultDeviceName;
        _currentQualityLevel = string.Empty;

        // The remembered setting is applied at once, before any Json loads. _currentQualityLevel
        // takes the remembered name through the out parameter.
        if (QualitySetting.RemembersLastUsed())
        {
            //Use the quality setting that was remembered from the last run
            QualitySetting lastQuality = QualitySetting.GetLastUsed(out _currentQualityLevel);

            //Go ahead and use it if the preference is set.
            SetupQualityLevel(lastQuality);
        }
    }

    public void Teardown(BaseApp hostApp)
    {
        _app = null;

        if (_qualities != null)
        {
            _qualities.Clear();
            _qualities = null;
        }

        if (_devices != null)
        {
            _devices.Clear();
            _devices = null;
        }
    }

    /// <summary>
    /// This returns true in every case. The real outcome arrives later through FinishReloadData and
    /// OnQualitySettingsFileLoaded, which set IsLoaded.
    /// </summary>
    public bool ReloadData(string qualitySettingsFile)
    {
        bool result = true;

        AndroidQualitySettings.ReloadData(_app, qualitySettingsFile, FinishReloadData);

        return result;
    }

    // Callback for when Json files are loaded and ready to be parsed
    void FinishReloadData(string qualitySettingsFile)
    {
            // This is the second step of the chain: it loads the file asynchronously as a
            // TextAsset for OnQualitySettingsFileLoaded to parse. It needs _app, which Teardown
            // clears.
            _app.GetDataManager().LoadAssetAsync<TextAsset>(qualitySettingsFile, OnQualitySettingsFileLoaded, null);
    }

    private void OnQualitySettingsFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
    {
        // root starts as Json null, so a parse exception leaves it null. The block below is then
        // skipped: the old tables stay and IsLoaded is not set.
        Json.Value root = Json.Factory.Null;

        try
        {
            // Parse the json data
            root = Parser.Parse(assetHandle.asset.text);
        }
        catch (Exception ex)
        {
            Debug.LogError("Unable to load quality settings file: " + ex.Message);
        }

        if (!root.IsNull)
        {
            // Both tables are rebuilt from scratch, so entries from an earlier load don't survive
            // a reload.
            _devices.Clear();
            _qualities.Clear();

            _devices = new Dictionary<string, DeviceQuality>();
            root["Devices"].ForeachObject((string key, Json.Value value) =>
            {
                _devices.Add(key, Converter.AsObject<DeviceQuality>(value, DeviceQuality.FromJson));
            });

            _qualities = new Dictionary<string, QualitySetting>();
            root["Qualities"].ForeachObject((string key, Json.Value value) =>
            {
                _qualities.Add(key, Converter.AsObject<QualitySetting>(value, QualitySetting.FromJson));
            });

            //// When the Json is loaded, parse and set the quality and FPS for the android device
            string deviceModel = SystemInfo.deviceModel;
            string deviceModelOrg = SystemInfo.deviceModel;
            string deviceName = TELNORENUtilities.GetDeviceCodeName();

            // The profile key comes from the detected quality class, not from the model name. For
            // example, a detected Low gives the key AndroidLow. The model and code names are only
            // logged.
            deviceModel = "Android" + QualityDetection.GetQualitySettingCached().ToString();

            LoggingManager.Log("======> Device Model name: " + deviceModelOrg + "\n======> Device Code name:" + deviceName + "\n======> Device QualitySettings profile: " + deviceModel + "\n======> Memory: " + SystemInfo.systemMemorySize + " MB");


            // Without a match, _deviceName keeps its previous value, which after Setup is the
            // default name.
            if (_devices.ContainsKey(deviceModel))
            {
                _deviceName = deviceModel;
            }

            List<string> sortedQualities = GetOrderedSupportedQualityLevels();
            // The last entry of the ascending sort is the level with the highest Order.
            string qualityLevel = sortedQualities[sortedQualities.Count - 1];

            // DAMAGE CONTROL: for the few, brave souls who tried what they knew was beyond their limits... 
            float cutoffSize_GB = 1.0f - 0.1f;           // 1GB
            // systemMemorySize is in megabytes, so dividing by 1024 gives gigabytes, which are
            // compared against 0.9. For example, 900 MB gives about 0.88, so the popup shows and
            // the level is forced down; 1024 MB gives 1.0 and passes.
            float fSysMemSize = SystemInfo.systemMemorySize / 1024f;
            if (fSysMemSize < cutoffSize_GB)
            {
                LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
                // The popup offers quit or continue, but this code doesn't wait for the answer. It
                // goes straight on to apply the forced level.
                GenericConfirmController.ShowPopup(
                    localizationManager.T("tf_android_low_memory_title"),
                    localizationManager.T("tf_android_low_memory_body"),
                    (PopupBehaviour popup) =>
                    {
                        Application.Quit();
                    },
                    localizationManager.T("tf_android_quit_ok_button"),
                    PopupManager.ClosePopup,
                    localizationManager.T("tf_continue"),
                    false, UILayerEnums.AndroidDialogLayer, true, 99999);

                // If the device doesn't list this name, SetQualityLevel replaces it with the
                // highest supported level.
                qualityLevel = "androidlow";
            }


            // IsLoaded is set only after this call, so listeners of the change event still see it
            // as false.
            SetQualityLevel(qualityLevel);

            IsLoaded = true;
        }
    }

    /// <summary>
    /// This sorts every level in the Qualities table by ascending Order, whatever the device
    /// supports.
    /// </summary>
    public List<string> GetOrderedQualityLevels()
    {
        List<string> result = new List<string>(_qualities.Keys);
        // Subtracting the Order values sorts ascending: Orders 3 and 1 compare as 2, so the second
        // one sorts first.
        result.Sort((a, b) => {
            QualitySetting qA = GetQualitySetting(a);
            QualitySetting qB = GetQualitySetting(b);
            return qA.Order - qB.Order;
        });
        return result;
    }

    public List<string> GetOrderedSupportedQualityLevels()
    {
        // Copying the list keeps the sort from reordering the device's own SupportedLevels list,
        // which GetSupportedQualityLevels returns directly.
        List<string> result = new List<string>(GetSupportedQualityLevels());
        result.Sort((a, b) => {
            QualitySetting qA = GetQualitySetting(a);
            QualitySetting qB = GetQualitySetting(b);
            return qA.Order - qB.Order;
        });
        return result;
    }

    string GetLastPlayerType()
    {
        string lastpt = PlayerPrefs.GetString(LAST_PLAYER_TYPE_KEY, string.Empty);

        return lastpt;
    }

    public void SetLastPlayerType(string t)
    {
        PlayerPrefs.SetString(LAST_PLAYER_TYPE_KEY, t);
    }

    /// <summary>
    /// This compares GetPlayerType with the value that SetLastPlayerType stored in PlayerPrefs.
    /// </summary>
    public bool HasPlayerTypeChanged()
    {
        string lastplayertype = GetLastPlayerType();
        string currplayertype = GetPlayerType();

        return currplayertype != lastplayertype;
    }

    /// <summary>
    /// The platform is resolved in three steps: from the matched device's AssetPath, else from the
    /// last stored type, else from the platform for "Full". Unlike the other lookups, this one
    /// tolerates null tables.
    /// </summary>
    public string GetPlayerType()
    {
        DeviceQuality device = null;
        if (_devices != null && !string.IsNullOrEmpty(_deviceName))
        {
            _devices.TryGetValue(_deviceName, out device);
        }

        string playerType = device == null ? string.Empty : Platforms.GetBundlePlatform(device.AssetPath);
        LoggingManager.Log("Bundles type : " + playerType);

        if (string.IsNullOrEmpty(playerType))
        {
            playerType = GetLastPlayerType();
            if (string.IsNullOrEmpty(playerType))
            {
                playerType = Platforms.GetBundlePlatform("Full");
            }
        }

        return playerType;
    }

    public bool IsQualityLevelSupported(string qualityLevel)
    {
        bool result = false;

        DeviceQuality device;
        // An unmatched device supports nothing, so in that case every request takes the fallback
        // in SetQualityLevel.
        if (_devices.TryGetValue(_deviceName, out device))
        {
            result = device.SupportedLevels.Contains(qualityLevel);
        }

        return result;
    }

    /// <summary>
    /// This reads an integer option from the Extra table of the active level. value is 0 and the
    /// result is false when there is no active setting or no such key.
    /// </summary>
    public bool GetExtra(string otherOption, out int value)
    {
        QualitySetting currentQualitySetting = GetCurrentQualitySetting();
        value = 0;
        bool result = false;

        if (currentQualitySetting != null)
        {
            result = currentQualitySetting.Extra.TryGetValue(otherOption, out value);
        }

        return result;
    }

    public bool GetExtraBool(string otherOption, out bool value)
    {
        int result;
        bool found = GetExtra(otherOption, out result);
        // A missing option reads as true while the method returns false. A found option is true
        // for any nonzero value: 0 gives false and 2 gives true.
        value = found ? result != 0 : true;
        return found;
    }

    /// <summary>
    /// This returns the device's own list, not a copy. Without a matching device, it returns a new
    /// one-entry list holding the default name.
    /// </summary>
    public List<string> GetSupportedQualityLevels()
    {
        DeviceQuality device = null;
        _devices.TryGetValue(_deviceName, out device);

        if (device == null)
        {
            //  Default if no device could be fitted
            return new List<string> { DefaultDeviceName };
        }

        return device.SupportedLevels;
    }

    public QualitySetting GetCurrentQualitySetting()
    {
        QualitySetting result = null;
        // This gives null when the current name has no Qualities entry, for example right after a
        // Setup that left it empty.
        _qualities.TryGetValue(_currentQualityLevel, out result);

        return result;
    }

    public QualitySetting GetQualitySetting(string qualityLevel)
    {
        QualitySetting result = null;
        _qualities.TryGetValue(qualityLevel, out result);

        return result;
    }

    public void SetQualityLevel(string qualityLevel)
    {
        // Asking for the current level skips re-applying and the event, but the request is still
        // stored below.
        if (_currentQualityLevel != qualityLevel)
        {
            bool isSupported = IsQualityLevelSupported(qualityLevel);

            if (isSupported)
            {
                _currentQualityLevel = qualityLevel;
            }
            else
            {
                // An unsupported name falls back to the highest-Order supported level. For
                // example, with low, med and high at Orders 1, 2 and 3, a request for ultra gives
                // high.
                List<string> sortedQualities = GetOrderedSupportedQualityLevels();
                _currentQualityLevel = sortedQualities[sortedQualities.Count - 1];
            }

            QualitySetting qualitySetting = GetCurrentQualitySetting();
            SetupQualityLevel(qualitySetting);

            // The event carries the level actually applied, which may differ from the one
            // requested.
            _app.GetEventManager().QueueEvent(new ObjectEvent(QualitySettingChangedEventName, _currentQualityLevel));
        }

        // This stores the requested name only when it exists in Qualities, even if a different
        // level was applied above.
        QualitySetting setting = null;
        if (_qualities.TryGetValue(qualityLevel, out setting))
        {
            QualitySetting.StoreAsLastUsed(qualityLevel, setting);
        }
    }

    public void IncrementQualitySetting()
    {
        MoveQualityLevel(1);
    }

    public void DecrementQualitySetting()
    {
        MoveQualityLevel(-1);
    }

    private void MoveQualityLevel(int direction)
    {
        List<string> supportedQualities = GetOrderedSupportedQualityLevels();
        // The index is -1 when the current level isn't in the supported list, and the method
        // returns without a change.
        int levelIndex = supportedQualities.IndexOf(_currentQualityLevel);

        if (levelIndex < 0)
        {
            // Not in the list? An error, ignore it.
            return;
        }

        // Clamp the index position between bounds.
        int newLevel = Mathf.Clamp(levelIndex + direction, 0, supportedQualities.Count - 1);
        // +1 moves toward a higher Order and -1 toward a lower one. For example, with three levels
        // and the current one at index 2, +1 clamps back to 2, so nothing changes.
        if (newLevel == levelIndex)
        {
            //  Already at alowest/highest level.
            return;
        }

        SetQualityLevel(supportedQualities[newLevel]);
    }

    // Validation and setup of quality and frame rate
    private void SetupQualityLevel(QualitySetting setting)
    {
        // This is called both from Setup with a remembered setting and from SetQualityLevel.
        QualityDefines.QualitySetting qs = QualityDetection.GetQualitySettingCached();

        // The keyword is enabled here and is never disabled in this class, so it stays on after a
        // later switch to another level.
        if (qs == QualityDefines.QualitySetting.Low && SystemInfo.graphicsDeviceName.Contains("Adreno"))
        {
            // Push low specular setting to low for Adreno GPU computer's increased cost.
            Shader.EnableKeyword("LOW_SPECULAR_INTENSITY_ON");
        }

        // Negative ShaderLOD values become 0, and the global is written only when it differs.
        int lod = Mathf.Clamp(setting.ShaderLOD, 0, int.MaxValue);
        if (Shader.globalMaximumLOD != lod)
        {
            Shader.globalMaximumLOD = lod;
        }

        //Check allowed anti-aliasing levels
        int clampedAntiAlias = 0;
        // Only 0, 2, 4 and 8 pass through. Any other value, such as 3 or 16, leaves
        // clampedAntiAlias at 0.
        switch (setting.AntiAliasing)
        {
            case 0:
                {
                    clampedAntiAlias = 0;
                }
                break;
            case 2:
                {
                    clampedAntiAlias = 2;
                }
                break;
            case 4:
                {
                    clampedAntiAlias = 4;
                }
                break;
            case 8:
                {
                    clampedAntiAlias = 8;
                }
                break;
        }
        QualitySettings.antiAliasing = clampedAntiAlias;

        // 2 and 4 select two or four bones. Every other value, including 0 and 3, gives one bone.
        switch (setting.BlendWeigths)
        {
            case 2:
                {
                    QualitySettings.blendWeights = BlendWeights.TwoBones;
                }
                break;
            case 4:
                {
                    QualitySettings.blendWeights = BlendWeights.FourBones;
                }
                break;
            default:
                {
                    QualitySettings.blendWeights = BlendWeights.OneBone;
                }
                break;
        }

        // Pixel lights are kept to 0–8, vSync to 0–2, and dropped texture mip levels to 0–8.
        QualitySettings.pixelLightCount = Mathf.Clamp(setting.PixelLights, 0, 8);
        QualitySettings.vSyncCount = Mathf.Clamp(setting.VSync, 0, 2);
        QualitySettings.masterTextureLimit = Mathf.Clamp(setting.MaxTextureMip, 0, 8);
        QualitySettings.anisotropicFiltering = setting.AnisotropicEnabled ?
                AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;

        //Adjust external screen resolution
        bool graphicsOpenGl = SystemInfo.graphicsDeviceVersion.Contains("OpenGL");
        bool unityIsUnchanged = Application.unityVersion == "5.3.4f1";

        // Scaling is skipped only when the device runs OpenGL and the engine version equals the
        // one string checked. Every other combination may rescale.
        if (!graphicsOpenGl || !unityIsUnchanged)
        {
            int specifiedResolutionScale = 100;
            // Without a ResolutionScale entry, nothing changes. The percentage is capped at 100:
            // 75 on a 1920x1080 start gives 1440x810, and 150 keeps 1920x1080.
            if (setting.GetExtra("ResolutionScale", out specifiedResolutionScale))
            {
                float resolutionScale = Mathf.Clamp01(specifiedResolutionScale / 100.0f);
                int newWidth = (int)(_initResolution.width * resolutionScale);
                int newHeight = (int)(_initResolution.height * resolutionScale);
                Screen.SetResolution(newWidth, newHeight, true);

                LoggingManager.Log("Adjusting resolution by scale " + resolutionScale + " to: " + newWidth + "x" + newHeight);
            }
        }

        // The FPS is clamped into MinFrameRate..MaxFrameRate before it becomes the target.
        _currentFPS = Mathf.Clamp(setting.FPS, MinFrameRate, MaxFrameRate);
        Application.targetFrameRate = _currentFPS;
    }
}
