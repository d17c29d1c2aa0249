/*
 * Gives static access to the project data folder path and the streaming-assets folder path,
 * reading each from Unity's Application on first request and caching it in a static field. It also
 * offers static getters typed for manifests, the proto database and several data managers.
 */
using UnityEngine;

public class EditorProtoDBManager
{
    /// <summary>
    /// An empty string marks a path that has not been read yet; if Application returned empty, the
    /// value would be read again on every call.
    /// </summary>
    private static string _dataPath = string.Empty;
    private static string _streamingAssetPath = string.Empty;

    public static string GetDataPath() {
        if (string.IsNullOrEmpty (_dataPath)) {
            _dataPath = Application.dataPath;
        }

        return _dataPath;
    }


    public static string GetStreamingAssetPath() {
        if (string.IsNullOrEmpty (_streamingAssetPath)) {
            _streamingAssetPath = Application.streamingAssetsPath;
        }

        return _streamingAssetPath;
    }

    public static AssetManifest GetAssetManifest()
    {
        AssetManifest manifest = null;

        return manifest;
    }

    public static AssetManifest GetDataManifest()
    {
        AssetManifest manifest = null;

        return manifest;
    }


    public static ProtoDBManager GetProtoDBManager()
    {
        ProtoDBManager dbManager = null;

        return dbManager;
    }

    public static ProgressionDataManager GetProgressionDataManager()
    {
        ProgressionDataManager dataManager = null;

        return dataManager;
    }

    public static GlobalConfigManager GetGlobalConfigManager()
    {
        GlobalConfigManager dataManager = null;

        return dataManager;
    }

    public static CharacterAttributeIndex GetCharacterAttributeIndex()
    {
        CharacterAttributeIndex dataManager = null;

        return dataManager;
    }
}
