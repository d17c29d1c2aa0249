using Json;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Root object for the localization manager for RALTARIO and provides methods to access the localization data.
/// Part of the Presentation layer.
/// Will load from the streaming assets as default for the offline edge case where the user is offline and we need to boot into the game.
/// Subsequent loads need to be from the cached/server versions.
/// </summary>
public class LocalizationManager {
    /// <summary>
    /// The delegate used when the LocalizedTextToLanguageMapping is loaded.
    /// </summary>
    public delegate void LocalizedTextToLanguageMappingLoadedCallback();

    /// <summary>
    /// The delegate used when the localization database is loaded.
    /// </summary>
    public delegate void LocalizationDBLoadedCallback(string err);

    static Dictionary<string, int> aur;

    public static System.Globalization.CultureInfo currentCulture { get; set; }

    public bool TextIsLoaded { get { return _textIsLoaded; } }

    /// <summary>
    /// Whether the LocalizedTextToLanguageMapping is currently loading.
    /// </summary>
    private bool _loadingMappingFile = false;
    /// <summary>
    /// Whether the Localized text file is currently loading.
    /// </summary>
    private bool _loadingLocalizedTextFile = false;

    /// <summary>
    /// True if localization data has been loaded via a call to LoadLocalizedText() and no call to Teardown()
    /// </summary>
    private bool _textIsLoaded = false;

    /// <summary>
    /// Mapping of localized text response key strings -> real strings.
    /// </summary>
    private Dictionary<string, string> _localizedTextToLanguageMapping = new Dictionary<string, string>();
    /// <summary>
    /// Cache of localized strings already looked up.
    /// </summary>
    private Dictionary<string, string> _localizationDB = new Dictionary<string, string>();
    /// <summary>
    /// Indicator for marking cached translations in QA builds
    /// </summary>
    private bool _enableQALanguage = false;
    private Json.Value _lastLoc;
    private AssetManager _assetManager;

    public LocalizationManager() {

    }


    /// <summary>
    /// Sets up the LocalizationManager. Should always be called when the game starts.
    /// </summary>
    public void Setup(RalveRen app) {
        // Must run before LoadDefaultLoc and before any lookup, because the asset manager is
        // needed by the later async loads and Teardown nulls it.
        _assetManager = app.GetDataManager();
        // Parses the bundled strings file so T() has a table to read even if no server or cached
        // file is ever loaded.
        LoadDefaultLoc();
        _enableQALanguage = app.GetGlobalConfig().enableQALanguage;
        // A null language hits the default case of SetCulture, so the culture is always set to
        // en-US here.
        SetCulture(null);       // Will default to en-US
    }

    private void LoadDefaultLoc() {
        string locRaw = StreamingAssetsLoader.GetFileAsString(Files.defaultStringsFile);

        _lastLoc = Json.Parser.Parse(locRaw);
    }

    public void Teardown() {
        _assetManager = null;
        _localizationDB.Clear();
        _localizedTextToLanguageMapping.Clear();
        _loadingLocalizedTextFile = false;
        _loadingMappingFile = false;
        _textIsLoaded = false;
        // Reloads the bundled strings so T() still works after teardown; _lastLoc is never left
        // null.
        LoadDefaultLoc();
    }

    /// <summary>
    /// Loads the LocalizedTextToLanguageMapping file, overwriting any one that was there previously.
    /// </summary>
    /// <param name="localizedTextMappingFile">The LocalizedTextToLanguageMapping file.</param>
    /// <param name="loadedCallback">The delegate to call when the mapping file has been loaded.</param>
    public void LoadMappingFile(AssetManifest assetManifest, string localizedTextMappingFile, bool useLocalAssets, LocalizedTextToLanguageMappingLoadedCallback loadedCallback) {
        // Only one mapping load may be in flight; a second call is dropped and its callback never
        // fires.
        if (_loadingMappingFile) {
            Debug.LogError("Attempting to load LocalizedTextToMapping already in progress.");
            return;
        }

        _loadingMappingFile = true;
        _assetManager.LoadAssetAsync<TextAsset>(localizedTextMappingFile, OnLocalizedTextMappingJsonLoaded, loadedCallback, false, false);
    }

    /// <summary>
    /// Called when the LocalizedTextMapping Json has been loaded and stored.
    /// </summary>
    /// <param name="assetHandle">Mapping asset.</param>
    /// <param name="param">Loaded callback.</param>
    void OnLocalizedTextMappingJsonLoaded(AssetHandle<TextAsset> assetHandle, object param) {
        _loadingMappingFile = false;
        var asset = assetHandle.asset;
        Json.Value v = Json.Parser.Parse(asset.text);

        // Clear before adding because Dictionary.Add throws on a duplicate key, which a reload
        // would otherwise hit.
        _localizedTextToLanguageMapping.Clear();
        v.ForeachObject((string key, Json.Value value) => {
            // A repeated key inside the JSON object would still make Add throw.
            _localizedTextToLanguageMapping.Add(key, value.AsString);
        });


        // The callback travels through the asset loader as an untyped param and is recovered by
        // cast; any other type silently skips it.
        LocalizedTextToLanguageMappingLoadedCallback callback = param as LocalizedTextToLanguageMappingLoadedCallback;

        if (callback != null) {
            callback();
        }
    }

    public void LoadFromRawJson(string raw) {
        // Sets the in-progress flag but nothing here clears it, so a later LoadLocalizedText call
        // is refused until Teardown runs.
        _loadingLocalizedTextFile = true;
        _lastLoc = Json.Parser.Parse(raw);
        // Lookups already cached from the old table must be dropped, or T() would keep returning
        // stale strings.
        _localizationDB.Clear();
        _textIsLoaded = true;
    }

    /// <summary>
    /// Loads the localized text into memory.
    /// </summary>
    /// <param name="assetManifest">Asset manifest.</param>
    /// <param name="localizedDBFile">Language file name.</param>
    /// <param name="useLocalAssets">If set to <c>true</c> use local assets, false will load cached assets of file.</param>
    public void LoadLocalizedText(AssetManifest assetManifest, string localizedDBFile, bool useLocalAssets, LocalizationDBLoadedCallback loadedCallback) {
        if (_loadingLocalizedTextFile) {
            Debug.LogError("Attempting to load LocalizedText already in progress.");
            return;
        }

        _loadingLocalizedTextFile = true;
        _assetManager.LoadAssetAsync<TextAsset>(localizedDBFile, OnLocalizedDBFileLoaded, loadedCallback, false, false);
    }

    /// <summary>
    /// Called when the localized DB file has been loaded and stored.
    /// </summary>
    /// <param name="assetHandle">Text asset.</param>
    /// <param name="param">Loaded callback.</param>
    void OnLocalizedDBFileLoaded(AssetHandle<TextAsset> assetHandle, object param) {
        string err = string.Empty;
        try {
            if (assetHandle != null && assetHandle.asset != null) {
                byte[] bytes = assetHandle.asset.bytes;
                // Parses from raw bytes rather than text, starting at offset 0 and covering the
                // whole buffer.
                _lastLoc = Json.Compiler.Parse(bytes, bytes.Length, 0u);
                // Cleared only on a successful parse; on failure the previous table and its cache
                // stay in use.
                _localizationDB.Clear();

            } else {
                throw new System.NullReferenceException("AssetHandle or asset from assetHandle is null for the Localization file");
            }
        } catch (System.Exception e) {
            LoggingManager.LogError("Unable to load localization: " + e.Message);
        }
        _loadingLocalizedTextFile = false;
        // The callback runs even when loading threw, and err stays empty in both cases, so callers
        // cannot tell failure from success by err.
        LocalizationManager.LocalizationDBLoadedCallback callback = param as LocalizationManager.LocalizationDBLoadedCallback;
        if (callback != null) {
            callback(err);
        }

        // Set after the callback, so code inside the callback still sees TextIsLoaded as its prior
        // value on first load.
        _textIsLoaded = true;
    }

    /// <summary>
    /// Gets the list of available languages that have been loaded.
    /// </summary>
    /// <returns>The list of available languages.</returns>
    public List<string> GetAvailableLanguages() {
        return new List<string>(_localizedTextToLanguageMapping.Keys);
    }

    private string Concat(params string[] args) {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < args.Length; i++) {
            sb.Append(args[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Returns the localized string associated with the StringID.
    /// </summary>
    /// <returns>The localized string, or the StringID in brackets if it can't find one.</returns>
    /// <param name="stringID">String ID.</param>
    public string T(string stringID, params string[] args) {
        DebugUtils.Assert(stringID != null, "Null string fed to localization");
        string result = null;

        // A cache hit gets the QA marker; a first lookup that fills the cache does not, so marked
        // text means "served from cache".
        if (!_localizationDB.TryGetValue(stringID, out result)) {
            Json.Value value = _lastLoc[stringID];
            if (!value.IsNull) {
                result = value.AsString;
                _localizationDB[stringID] = result;
            } else {
                // Missing IDs come back as "[id]", e.g. "[shop_title]", and are not cached, so
                // they are looked up again every call.
                result = Concat("[", stringID, "]");
            }
        } else if (_enableQALanguage) {
            result = "******" + result + "******";
        }

        // optional, parameters to replace
        for (int i = 0; i < args.Length; i += 2) {
            var key = Concat("{", args[i], "}");
            var val = args[i + 1];
            // Replaces every occurrence, and later pairs run on the result of earlier ones, so a
            // value containing "{key}" can be replaced again.
            result = result.Replace(key, val);
        }

        return result;
    }

    public string GetLocalizedTextFilename(string language) {
        LoggingManager.Log(Concat("Localizationmanager.GetLocalizedTextFilename(", language, ")"));
        string filename = null;

        // Unknown languages fall back to the "Default" entry; if neither exists this throws rather
        // than returning null.
        _localizedTextToLanguageMapping.TryGetValue(language, out filename);


        if (filename == null) {
            LoggingManager.Log(Concat("No localized text found for ", language, ". Trying default"));
            _localizedTextToLanguageMapping.TryGetValue("Default", out filename);

            if (filename == null) {
                throw new Exception("No default localized text file found");
            }
        }

        return filename;
    }

    public static void SetCulture(string language) {
        // Both "Chinese" and "ChineseSimplified" map to zh-CN; any unlisted name, including null,
        // falls back to en-US.
        switch (language) {
            case "Portuguese":
                currentCulture = CultureInfo.GetCultureInfo("pt-BR");
                break;
            case "ChineseSimplified":
                currentCulture = CultureInfo.GetCultureInfo("zh-CN");
                break;
            case "ChineseTraditional":
                currentCulture = CultureInfo.GetCultureInfo("zh-TW");
                break;
            case "English":
                currentCulture = CultureInfo.GetCultureInfo("en-US");
                break;
            case "French":
                currentCulture = CultureInfo.GetCultureInfo("fr-FR");
                break;
            case "Japanese":
                currentCulture = CultureInfo.GetCultureInfo("ja-JP");
                break;
            case "Korean":
                currentCulture = CultureInfo.GetCultureInfo("ko-KR");
                break;
            case "Russian":
                currentCulture = CultureInfo.GetCultureInfo("ru-RU");
                break;
            case "Spanish":
                currentCulture = CultureInfo.GetCultureInfo("es-ES");
                break;
            case "Chinese":
                currentCulture = CultureInfo.GetCultureInfo("zh-CN");
                break;
            case "Italian":
                currentCulture = CultureInfo.GetCultureInfo("it-IT");
                break;
            case "German":
                currentCulture = CultureInfo.GetCultureInfo("de-DE");
                break;
            default:
                currentCulture = CultureInfo.GetCultureInfo("en-US");
                break;
        }
    }

    public List<string> GetSupportedLanguage() {
        List<string> languages = new List<string>();

        languages.AddRange(_localizedTextToLanguageMapping.Keys);

        return languages;
    }
}
