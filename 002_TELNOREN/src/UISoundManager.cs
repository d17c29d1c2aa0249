using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Sets up listening to UI playing sound events.  When we receive one of these events,
/// we'll store the event name and use it to lookup in the UISounds.txt file the asset
/// to play from a bundle, the delay time, and the volume percent.
/// The other complicated thing to manage is that all of these clips *might* come from the
/// same bundle so we need to load + cache the bundle and when we're tearing down the manager
/// we should release that cached bundle.
/// </summary>
[ValidateAssetManifestElement("AssetName", followKeyMethod: false)]
[DataSource("UISounds", "Data/UISounds.txt", "*")]
public class UISoundManager : IEventListener
{
    // Keep a cached asset bundle handle to all of the audio clips.
    AssetHandle<AudioClip> _persistentBundleCacheHandle = null;

    // Event lookup to dispense sounds
    Dictionary<string, MusicManager.MusicTrack> _uiEventToSound;
    /// <summary>
    /// Null until Setup; Teardown nulls it again, so ReloadData or PlaySound after Teardown would
    /// dereference null.
    /// </summary>
    RalveRen _app = null;

    //===========================================================================
    public UISoundManager()
    {
        IsLoaded = false;
    }

    public static readonly string PlayUISoundEventName = "PlayUISound";
    public bool IsLoaded { get; private set; }

    //===========================================================================
    public void Setup(RalveRen app)
    {
        _app = app;
        _persistentBundleCacheHandle = null;

        // A fresh map per Setup; PlaySound treats a null map as "not set up yet" and returns
        // silently.
        _uiEventToSound = new Dictionary<string, MusicManager.MusicTrack>();

        EventManager eventManager = app.GetEventManager();
        eventManager.AddListener(this, PlayUISoundEventName);
    }

    //===========================================================================
    public void Teardown()
    {
        if (_persistentBundleCacheHandle != null)
        {
            _persistentBundleCacheHandle.Release();
            _persistentBundleCacheHandle = null;
        }

        if (_uiEventToSound != null)
        {
            _uiEventToSound.Clear();
            _uiEventToSound = null;
        }

        if (_app != null)
        {
            EventManager eventManager = _app.GetEventManager();
            eventManager.DetachListener(this, PlayUISoundEventName);
            _app = null;
        }
    }

    //===========================================================================
    public bool ReloadData()
    {
        bool fileLoaded = true;
        // Loading is asynchronous, so the map stays empty and IsLoaded false until the callback
        // runs; the returned true only means the request was issued.
        _app.GetDataManager().LoadAssetAsync<TextAsset>(Files.uiSoundFile, OnUISoundFileLoaded);
        return fileLoaded;
    }

    //===========================================================================
    private void OnUISoundFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
    {
        Json.Value json = Json.Factory.Null;
        try
        {
            json = Json.Parser.Parse(assetHandle.asset.text);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Unable to load UI sound file: " + ex.Message);
        }

        // On a parse failure json stays Null, so the previous entries and IsLoaded are kept rather
        // than wiped.
        if (!json.IsNull)
        {
            // Cleared first so a reload replaces the table; Dictionary.Add would throw on a key
            // already present.
            _uiEventToSound.Clear();

            json.ForeachObject(delegate(String key, Json.Value value)
            {
                _uiEventToSound.Add(key, MusicManager.MusicTrack.Parse(value));
            });

            IsLoaded = true;
        }

        // Released on both the success and failure paths, since the parsed data no longer needs
        // the text asset.
        assetHandle.Release(); // Release the asset file
    }

    //===========================================================================
    public void PlaySound(string uiEvent, float delay = 0.0f, System.Action onDoneCallback = null)
    {
        if (_uiEventToSound == null)
        {
            return; // Called before we are setup
        }

        MusicManager.MusicTrack soundData;
        if (_uiEventToSound.TryGetValue(uiEvent, out soundData) &&
            !string.IsNullOrEmpty(soundData.AssetName))
        {
            // Only the first played sound's asset is loaded here; the handle is held until
            // Teardown releases it, so later clips rely on that one cached load.
            if (_persistentBundleCacheHandle == null)
            {
                // Load, but don't release it.  We're just caching this bundle persistently for audio clips.
                _persistentBundleCacheHandle = _app.GetAssetManager().LoadAssetAsync<AudioClip>(soundData.AssetName, delegate(AssetHandle<AudioClip> handle, object param) { });
            }

            // Unknown events or entries with an empty AssetName fall through without playing
            // anything or calling onDoneCallback.
            _app.GetSoundManager().PlaySound(soundData.AssetName, null, false, soundData.VolumePercent, delay, onDoneCallback);
        }
    }

    //===========================================================================
    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name == PlayUISoundEventName)
        {
            // data is the sound to play
            string uiEvent = evt.GetData() as string;
            if (!string.IsNullOrEmpty(uiEvent))
            {
                PlaySound(uiEvent);
            }
        }

        // Returning false lets other listeners still receive the same event.
        return false; // Does not consume event.
    }
}
