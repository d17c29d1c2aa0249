/*
 * Maps each watchtower room name to an ordered list of hero proto IDs read from a JSON data file,
 * then picks matching owned characters for a room. Setup must run before ReloadData or any lookup,
 * because it supplies the app and the dictionary. ReloadData loads the file asynchronously, so
 * IsLoaded turns true only after the callback parses the file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WatchtowerRoomManager
{
    private RalveRen _app = null;
    private Dictionary<string, List<string>> _roomData;

    public WatchtowerRoomManager()
    {
        IsLoaded = false;
    }

    public bool IsLoaded { get; private set; }

    public void Setup(RalveRen app)
    {
        _app = app;
        _roomData = new Dictionary<string, List<string>>();
    }

    public void Teardown()
    {
        if (_roomData != null)
        {
            _roomData.Clear();
            _roomData = null;
        }

        _app = null;
    }

    public void ReloadData()
    {
        _app.GetDataManager().LoadAssetAsync<TextAsset>(Files.watchtowerRoomsFile, this.OnWatcherTowerRoomsFileLoaded);
    }

    /// <summary>
    /// A parse failure is logged and leaves the previous room data and IsLoaded unchanged. In every
    /// case the text asset handle is released afterwards.
    /// </summary>
    private void OnWatcherTowerRoomsFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
    {
        Json.Value json = Json.Factory.Null;
        try
        {
            json = Json.Parser.Parse(assetHandle.asset.text);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Unable to load watchtower rooms file: " + ex.Message);
        }

        if (!json.IsNull)
        {
            _roomData.Clear();

            json.ForeachObject(delegate(String room, Json.Value v)
            {
                // The order of IDs under "heroes" is the order in which characters are picked
                // later.
                List<String> heroIds = Json.Converter.AsStringList(v["heroes"], null);
                _roomData.Add(room, heroIds);
            });

            IsLoaded = true;
        }

        assetHandle.Release(); // Release the asset file
    }

    /// <summary>
    /// Returns an empty list for an unknown room. Each owned character is used at most once,
    /// because it is removed from the remaining copy once it matches. So a repeated proto ID
    /// matches a second owned copy or nothing. For example, IDs [a, a, b] with one owned "a" and
    /// one owned "b" give [a, b].
    /// </summary>
    public List<CharacterInstance> GetCharacterInstancesForRoom(string roomName, int maxCount)
    {
        List<CharacterInstance> result = new List<CharacterInstance>(maxCount);

        List<string> protoIdList = null;
        bool keyFound = _roomData.TryGetValue(roomName, out protoIdList);
        if (keyFound)
        {
            CharacterManager characterManager = _app.GetProfile().CharacterManager;
            // The lookup works on a copy, so removing matches never changes the profile's owned
            // list.
            List<CharacterInstance> remaining = new List<CharacterInstance>(characterManager.OwnedCharacters);

            for (int i = 0, iMax = protoIdList.Count; i < iMax; ++i)
            {
                string protoId = protoIdList[i];
                CharacterInstance foundCharacter = remaining.Find(x => x.ProtoID == protoId);
                if (foundCharacter != null)
                {
                    result.Add(foundCharacter);
                    remaining.Remove(foundCharacter);
                    if (result.Count == maxCount)
                        break;

                    // Stop once we run out of characters to add
                    if (remaining.Count == 0)
                        break;
                }
            }
        }

        return result;
    }
}
