using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Plays the background music on one audio source of the app object. Named tracks come from the
/// "music" object of the audio config data file ({ "backgroundMusicAssetLoading": { "AssetName": ...,
/// "VolumePercent": ... }, ... }), requested once the data manager is set up. A new track replaces the
/// old one and fades in over the time asked.
/// </summary>
public class MusicManager
{
	#region Public types

	/// <summary>
	/// An audio asset and the volume, in percent, to play it at.
	/// </summary>
	public class MusicTrack
	{
		public string AssetName;
		public float VolumePercent;

		public MusicTrack(string assetName, float volumePercent)
		{
			AssetName = assetName;
			VolumePercent = volumePercent;
		}

		/// <summary>
		/// Reads { "AssetName": name, "VolumePercent": 0-100 } (volume defaults to 100), or a bare
		/// asset name.
		/// </summary>
		public static MusicTrack Parse(Json.Value v)
		{
			if (v.IsString)
			{
				return new MusicTrack(v.AsString, 100f);
			}
			float volume = v["VolumePercent"].IsNull ? 100f : v["VolumePercent"].AsFloat;
			return new MusicTrack(v["AssetName"].AsString, volume);
		}
	}

	#endregion

	#region Private fields

	private static readonly string MusicEnabledKey = "Options.Music";
	private static readonly string MusicSection = "music";

	private RalveRen _app;
	private AudioSource _source;
	private Dictionary<string, MusicTrack> _tracks = new Dictionary<string, MusicTrack>();
	private bool _tracksRequested = false;

	private MusicTrack _currentTrack;
	private AssetHandle<AudioClip> _currentHandle;
	private float _fadeTime;
	private float _fadeElapsed;
	private bool _musicEnabled = true;

	#endregion

	public MusicManager()
	{
	}

	#region Public properties

	/// <summary>
	/// Kept in the options; switching it off stops the music, on starts the current track again.
	/// </summary>
	public bool MusicEnabled
	{
		get { return _musicEnabled; }
		set
		{
			_musicEnabled = value;
			if (_app != null)
			{
				_app.GetOptionsManager().SetBool(MusicEnabledKey, value);
			}

			if (_source == null)
			{
				return;
			}
			if (!value)
			{
				_source.Stop();
			}
			else if (_source.clip != null && !_source.isPlaying)
			{
				_source.volume = TargetVolume(_currentTrack);
				_source.Play();
			}
		}
	}

	#endregion

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		_musicEnabled = app.GetOptionsManager().GetBool(MusicEnabledKey, true);
		_source = AppProxy.Instance != null ? AppProxy.Instance.gameObject.AddComponent<AudioSource>() : null;
		_tracks.Clear();
		_tracksRequested = false;
	}

	public void Teardown()
	{
		if (_source != null)
		{
			_source.Stop();
			Object.Destroy(_source);
			_source = null;
		}
		ReleaseCurrent();
		_currentTrack = null;
		_tracks.Clear();
		_app = null;
	}

	/// <summary>
	/// Requests the track table when it can, and moves a fade along.
	/// </summary>
	public void OnUpdate()
	{
		RequestTracks();

		if (_source == null || _fadeTime <= 0f)
		{
			return;
		}

		_fadeElapsed += Time.unscaledDeltaTime;
		float t = Mathf.Clamp01(_fadeElapsed / _fadeTime);
		_source.volume = Mathf.Lerp(0f, TargetVolume(_currentTrack), t);
		if (t >= 1f)
		{
			_fadeTime = 0f;
		}
	}

	#endregion

	#region Public methods

	public bool HasMusicTrack(string name)
	{
		RequestTracks();
		return name != null && _tracks.ContainsKey(name);
	}

	public MusicTrack GetMusicTrack(string name)
	{
		MusicTrack track;
		return (name != null && _tracks.TryGetValue(name, out track)) ? track : null;
	}

	/// <summary>
	/// Plays the track, its volume rising from silence over fadeIn seconds. The track already playing
	/// is left alone unless overrideExisting asks to start it again.
	/// </summary>
	public void PlayMusic(MusicTrack track, bool loop = true, float fadeIn = 0f, bool overrideExisting = false)
	{
		if (track == null || string.IsNullOrEmpty(track.AssetName) || _source == null)
		{
			return;
		}
		if (!overrideExisting && _currentTrack != null && _currentTrack.AssetName == track.AssetName && _source.isPlaying)
		{
			return;
		}

		_fadeTime = Mathf.Max(0f, fadeIn);
		_fadeElapsed = 0f;
		StartTrack(track, loop);
	}

	#endregion

	#region Private methods

	private void StartTrack(MusicTrack track, bool loop)
	{
		_source.Stop();
		ReleaseCurrent();
		_currentTrack = track;

		if (track == null)
		{
			return;
		}

		_currentHandle = _app.GetAssetManager().LoadAssetAsync<AudioClip>(track.AssetName, (AssetHandle<AudioClip> handle, object param) =>
		{
			if (_source == null || _currentTrack != track || handle == null || handle.asset == null)
			{
				return;
			}

			_source.clip = handle.asset;
			_source.loop = loop;
			_source.volume = _fadeTime > 0f ? 0f : TargetVolume(track);
			if (_musicEnabled)
			{
				_source.Play();
			}
		});
	}

	private void ReleaseCurrent()
	{
		if (_currentHandle != null)
		{
			_currentHandle.Release();
			_currentHandle = null;
		}
	}

	private float TargetVolume(MusicTrack track)
	{
		return track == null ? 1f : Mathf.Clamp01(track.VolumePercent / 100f);
	}

	private void RequestTracks()
	{
		if (_tracksRequested || _app == null)
		{
			return;
		}

		AssetManager dataManager = _app.GetDataManager();
		if (dataManager == null || !dataManager.IsSetup)
		{
			return;
		}

		_tracksRequested = true;
		dataManager.LoadAssetAsync<TextAsset>(Files.audioConfigFile, (AssetHandle<TextAsset> handle, object param) =>
		{
			if (handle == null || handle.asset == null)
			{
				return;
			}
			try
			{
				Json.Value music = Json.Parser.Parse(handle.asset.text)[MusicSection];
				music.ForeachObject((string key, Json.Value v) =>
				{
					_tracks[key] = MusicTrack.Parse(v);
				});
			}
			catch (System.Exception ex)
			{
				LoggingManager.LogError("MusicManager: unable to read music tracks: " + ex.Message);
			}
			handle.Release();
		});
	}

	#endregion
}
