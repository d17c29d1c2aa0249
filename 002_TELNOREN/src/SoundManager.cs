using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class SoundManager : IEventListener
{
	//******************************************************************************************************************
	[Serializable]
	public class SoundOptions
	{
		public float volume = 1.0f;
		public float panLevel = 1.0f;		// How much panning we will apply to the sound (0 for none, 1 for full).
		public float pitch = 1.0f;
		public bool loop = false;
		public float delay = 0.0f;			// How long to wait before actually playing the sound.
		public float pan = 0.0f;
		public float minRange = 0.0f;		// Closest distance to the sound where the sound remains at max volume.
		public float maxRange = 100.0f;		// Furthest distance away from the sound where the sound is still audible.
	};

	//******************************************************************************************************************
	private class SoundChannel
	{
		public AssetHandle<AudioClip> 	assetHandle;
		public AudioSource 				audioSource = null;
		public GameObject 				audioObject = null;
		public Transform 				target = null;
		public float					timePlaying = 0.0f;

		public float clipLength
		{
			get { return inUse ? audioSource.clip.length : 0.0f; }
		}
		
		public bool inUse
		{
			get { return audioSource.clip != null; }
		}
		
		public bool is3DChannel
		{
			get { return audioObject != null; }
		}
	};

    //******************************************************************************************************************
    private class SoundDoneCB
    {
        public float timeLeft;
        public Action cb;
    }
	
	//******************************************************************************************************************
	public static readonly int InvalidSoundChannel = -1;

	//******************************************************************************************************************
	// Instance vars
	//
	
    private bool                _wasSoundEnabled = false;
	private RalveRen				_app = null;
	private float 				_soundVolume = 1.0f;
	private bool 				_soundEnabled = true;
	private int					_num3DSoundChannels = 32;
	private int					_num2DSoundChannels = 8;
	private int					_maxSameSounds = 1;
	private List<SoundChannel> 	_channels = null;
    List<SoundDoneCB> _doneCallbacks = new List<SoundDoneCB>();
    List<SoundDoneCB> _tempToDeleteCallbacks = new List<SoundDoneCB>();

    public int Num3DSoundChannels
	{
		get { return _num3DSoundChannels; }
	}

	public int Num2DSoundChannels
	{
		get { return _num2DSoundChannels; }
	}

	// SOUND ENABLED
	//
	public bool SoundEnabled
	{
		get 
		{
			bool enabled = false;
			if (_app != null)
			{
				enabled = _app.GetOptionsManager().GetBool( OptionsManager.SoundKey, _soundEnabled );
			}
			return enabled;
		}
		set 
		{
			if (_app != null)
			{
				_app.GetOptionsManager().SetBool( OptionsManager.SoundKey, value );
			}
		}
	}

	// SOUND VOLUME
	//
	public float SoundVolume
	{
		get 
		{
			float volumeLevel = 0.0f;
			if (_app != null)
			{
				volumeLevel = SoundEnabled ? _app.GetOptionsManager().GetFloat( OptionsManager.SoundVolumeKey, _soundVolume ) : 0.0f;
			}
			return volumeLevel;
		}
		set 
		{
			if (_app != null)
			{
				float newVol = Mathf.Clamp01( value );
				_app.GetOptionsManager().SetFloat( OptionsManager.SoundVolumeKey, newVol );
			}
		}
	}

    //******************************************************************************************************************
    public void Load(Json.Value json)
	{
		_soundVolume = !json[ "soundVolume" ].IsEmpty ? json[ "soundVolume" ].AsFloat : _soundVolume;
		_soundEnabled = !json[ "soundEnabled" ].IsEmpty ? json[ "soundEnabled" ].AsBoolean : _soundEnabled;
	}

    //******************************************************************************************************************
    public void ReloadData()
	{
		Action<AssetHandle<TextAsset>, object> loadHandler = (assetHandle, param) =>
		{
			try
			{
				Json.Value json = Json.Parser.Parse( assetHandle.asset.text );
				Load( json );
			}
			catch ( Exception e )
			{
				LoggingManager.LogError( "Unable to load data from source file " + Files.audioConfigFile + ": " + e.Message );
			}
			assetHandle.Release();
		};
		_app.GetDataManager().LoadAssetAsync<TextAsset>( Files.audioConfigFile, loadHandler );
	}

    //******************************************************************************************************************
    public void Setup(RalveRen app)
	{
		_app = app;
		
		EventManager em = _app.GetEventManager();
		em.AddListener( this, PhaseScenePlay.SceneStopEventName );

		_channels = new List<SoundChannel>( Num3DSoundChannels + Num2DSoundChannels );
        _wasSoundEnabled = SoundEnabled;

        for ( int i = 0; i < _num3DSoundChannels; ++i )
		{
			SoundChannel c 	= new SoundChannel();
			c.audioObject 	= new GameObject();
			c.audioObject.hideFlags = HideFlags.HideAndDontSave; 
			MonoBehaviour.DontDestroyOnLoad( c.audioObject );
			c.audioSource	= c.audioObject.AddComponent<AudioSource>();
			_channels.Add( c );
		}

		GameObject parent = AppProxy.Instance.gameObject;
		for ( int i = 0; i < _num2DSoundChannels; ++i )
		{
			SoundChannel c 	= new SoundChannel();
			c.audioObject 	= null;
			c.audioSource	= parent.AddComponent<AudioSource>();
			_channels.Add( c );		
		}
	}

	//******************************************************************************************************************
	public void Teardown()
	{
		if (_app != null)
		{
			EventManager em = _app.GetEventManager();
			em.DetachListener( this, PhaseScenePlay.SceneStopEventName );

			_app = null;
		}
		
		for ( int i = 0; i < _channels.Count; ++i )
		{
			SoundChannel c = _channels[ i ];

			if ( c.assetHandle != null )
			{
				c.assetHandle.Release();
				c.assetHandle = null;
			}

			if ( c.is3DChannel )
			{
				MonoBehaviour.Destroy( c.audioObject );
				c.audioObject = null;
				c.audioSource = null;
			}
			else
			{
                MonoBehaviour.Destroy( c.audioSource );
				c.audioSource = null;
			}
		}
		_channels.Clear();
	}

    //******************************************************************************************************************
    public void OnUpdate()
	{
        bool isSoundEnabled = SoundEnabled;
        if ( isSoundEnabled != _wasSoundEnabled )
        {
            if ( !isSoundEnabled )
            {
                StopAllChannels();
            }
            _wasSoundEnabled = isSoundEnabled;
        }

        float deltaTime = Time.deltaTime;
        for ( int i = 0; i < _channels.Count; i++ )
		{
			SoundChannel c = _channels[ i ];
			if ( c.inUse == true )
			{
				c.timePlaying += deltaTime;

				// If this was a 3D channel, then move the 
				// audio object to its target each frame.
				if ( c.is3DChannel && (c.target != null) )
				{
					c.audioObject.transform.position = c.target.position;
				}

				// If the sound is looping, then there is nothing
				// more that we need to do here.
				if ( c.audioSource.loop )
				{
					continue;
				}
				
				// Otherwise, check if sound has played to completion
				// and free up the channel and asset if it has.
				if ( c.timePlaying > c.clipLength )
				{
					c.audioSource.clip = null;
					if ( c.assetHandle != null )
					{
						c.assetHandle.Release();
						c.assetHandle = null;
					}
				}
			}
		}
        ProcessOnDoneCallbackList();
    }

    void ProcessOnDoneCallbackList()
    {
        for ( int i = 0; i < _doneCallbacks.Count; i++ )
        {
            var cbEntry = _doneCallbacks[ i ];
            cbEntry.timeLeft -= Time.deltaTime;
            if ( cbEntry.timeLeft < 0.0f )
            {
                cbEntry.cb();
                _tempToDeleteCallbacks.Add( cbEntry );
            }
        }

        if ( _tempToDeleteCallbacks.Count > 0 )
        {
            foreach ( var cbEntry in _tempToDeleteCallbacks )
            {
                _doneCallbacks.Remove( cbEntry );
            }
            _tempToDeleteCallbacks.Clear();
        }
    }

    //******************************************************************************************************************
    public void PlaySoundAt( string soundAssetName, Vector3 position, Action<int> soundLoaded, bool loop = false, float volume = 1.0f, float delay = 0.0f )
	{
		Action<AssetHandle<AudioClip>, object> loadHandler = (assetHandle, param) =>
		{
			int channel = SoundManager.InvalidSoundChannel;
			channel = PlaySoundAt( assetHandle.asset, position, loop, volume, delay );
			if ( channel != SoundManager.InvalidSoundChannel )
			{
				_channels[ channel ].assetHandle = assetHandle;
			}
			if ( soundLoaded != null )
			{
				soundLoaded( channel );
			}
		};
		_app.GetAssetManager().LoadAssetAsync<AudioClip>( soundAssetName, loadHandler );
	}

	//******************************************************************************************************************
	public int PlaySoundAt( AudioClip soundAsset, Vector3 position, bool loop = false, float volume = 1.0f, float delay = 0.0f )
	{
		CleanChannelsForSound( soundAsset.name );
		
		int channel = SoundManager.InvalidSoundChannel;
		SoundChannel c = null;
		// Search from the start of our channels for an unused channel.
		if ( TryFindFirstUnusedChannel( ref c, ref channel, true ) )
		{
			c.target = null;
			c.audioObject.transform.position = position;
			c.assetHandle = null;
			c.timePlaying = -delay;
			c.audioSource.clip = soundAsset;
			c.audioSource.loop = loop;
			float finalVol = volume * SoundVolume;
			c.audioSource.volume = finalVol;
			if ( delay > 0.00001f )
			{
				c.audioSource.PlayDelayed( delay );
			}
			else
			{
				c.audioSource.Play();
			}
		}

		// Invalid channel will be passed back if no unused channel found.
		return channel;
	}
	
	//******************************************************************************************************************
	public void PlaySoundOn( string soundAssetName, Transform target, Action<int> soundLoaded, bool loop = false, float volume = 1.0f, float delay = 0.0f )
	{
		Action<AssetHandle<AudioClip>, object> loadHandler = (assetHandle, param) =>
		{
			int channel = SoundManager.InvalidSoundChannel;
			channel = PlaySoundOn( assetHandle.asset, target, loop, volume, delay );
			if ( channel != SoundManager.InvalidSoundChannel )
			{
				_channels[ channel ].assetHandle = assetHandle;
			}
			if ( soundLoaded != null )
			{
				soundLoaded( channel );
			}
		};
		_app.GetAssetManager().LoadAssetAsync<AudioClip>( soundAssetName, loadHandler );
	}

	//******************************************************************************************************************
	public int PlaySoundOn( AudioClip soundAsset, Transform target, bool loop = false, float volume = 1.0f, float delay = 0.0f )
	{
		CleanChannelsForSound( soundAsset.name );
		
		int channel = SoundManager.InvalidSoundChannel;
		SoundChannel c = null;
		// Search from the start of our channels for an unused channel.
		if ( (target != null) && TryFindFirstUnusedChannel( ref c, ref channel, true ) )
		{
			c.target = target;
			c.audioObject.transform.position = target.position;
			c.assetHandle = null;
			c.timePlaying = -delay;
			c.audioSource.clip = soundAsset;
			c.audioSource.loop = loop;
			float finalVol = volume * SoundVolume;
			c.audioSource.volume = finalVol;
			if ( delay > 0.00001f )
			{
				c.audioSource.PlayDelayed( delay );
			}
			else
			{
				c.audioSource.Play();
			}
		}

		// Invalid channel will be passed back if no unused channel found.
		return channel;
	}
	    
	//******************************************************************************************************************
	public void PlaySound( string soundAssetName, Action<int> soundLoaded, bool loop = false, float volume = 1.0f, float delay = 0.0f, Action onDoneCallback = null )
	{
        if ( !_app.GetAssetManager().IsSetup )
        {
            return;
        }

		Action<AssetHandle<AudioClip>, object> loadHandler = (assetHandle, param) =>
		{
            if ( assetHandle.asset != null )
            {
                int channel = SoundManager.InvalidSoundChannel;

                if ( onDoneCallback != null )
                {
                    var cb = new SoundDoneCB();
                    cb.timeLeft = assetHandle.asset.length;
                    cb.cb = onDoneCallback;
                    _doneCallbacks.Add( cb );
                }

                channel = PlaySound( assetHandle.asset, loop, volume, delay );
                if ( channel != SoundManager.InvalidSoundChannel )
                {
                    _channels[ channel ].assetHandle = assetHandle;
                }
                if ( soundLoaded != null )
                {
                    soundLoaded( channel );
                }
            }
		};
		_app.GetAssetManager().LoadAssetAsync<AudioClip>( soundAssetName, loadHandler );
    }

    //******************************************************************************************************************
    public int PlaySound( AudioClip soundAsset, bool loop = false, float volume = 1.0f, float delay = 0.0f )
    {
        DebugUtils.Assert( soundAsset != null, "Null sound asset given to SoundManager:PlaySound" );
        if ( soundAsset == null )
        {
            return SoundManager.InvalidSoundChannel;
        }

        // Note: asset will be null here already if file was not can not be found.
        CleanChannelsForSound( soundAsset.name );

		int channel = SoundManager.InvalidSoundChannel;
		SoundChannel c = null;
		// Search from the end of our 2D channels for an unused channel.
		// We search in reverse since our 2D channels are at the end.
		// We want to start from the end in hopes that we will find
		// unused 3D channel and will reduce the chance that we have
		// another 2D sound taking up a 3D channel.
		if ( TryFindFirstUnusedChannel( ref c, ref channel, false ) )
		{
			c.assetHandle = null;
			c.timePlaying = -delay;
			c.audioSource.clip = soundAsset;
			c.audioSource.loop = loop;
			float finalVol = volume * SoundVolume;
			c.audioSource.volume = finalVol;
			if ( delay > 0.00001f )
			{
				c.audioSource.PlayDelayed( delay );
			}
			else
			{
				c.audioSource.Play();
			}
		}

		// Invalid channel will be passed back if no unused channel found.
		return channel;
	}

	//******************************************************************************************************************
	public void StopChannel( int channel )
	{
		SoundChannel c = _channels[ channel ];
		StopSoundChannel( c );
	}

	//******************************************************************************************************************
	public void StopAllChannels()
	{
		_channels.ForEach( (c) => StopSoundChannel( c, true ) );
	}
	
	//******************************************************************************************************************
	public bool IsChannelPlayingSound( int channel, string soundAssetName )
	{
		SoundChannel c = _channels[ channel ];
		bool playingSound = c.inUse &&
							c.audioSource.isPlaying && 
							c.audioSource.clip.name == soundAssetName;
		return playingSound; 
	}
	
	//******************************************************************************************************************
	public int GetNumChannelsSoundPlayingOn( string clipName )
	{
		int numChannels = 0;
		_channels.ForEach( ( c ) => numChannels += c.inUse && c.audioSource.isPlaying && c.audioSource.clip.name == clipName ? 1 : 0 );
		return numChannels;
	}

	//******************************************************************************************************************
	public void CleanChannelsForSound( string clipName )
	{
		List< SoundChannel > channels = _channels.FindAll( (c) => { return c.inUse && c.audioSource.isPlaying && c.audioSource.clip.name == clipName; } );
		
		// If the number of sound channels playing the same sound exceeds our allowance
		// then clean up just the first time when the most amount of time has passed 
		// playing the same sound.
		if ( channels.Count > _maxSameSounds )
		{
			// Sort sound channels by their play time to be sure which play the longest.
			channels.Sort( (a,b) => { return a.timePlaying < b.timePlaying ? -1 : a.timePlaying > b.timePlaying ? 1 : 0; } );
			
			for( int i = 0, numChannels = channels.Count - _maxSameSounds; i < numChannels; ++i )
			{
				SoundChannel c = channels[ i ];
				StopSoundChannel( c, true );
			}
		}
	}

	//******************************************************************************************************************
	private void StopSoundChannel( SoundChannel c, bool forceCleanup = false )
	{
		c.audioSource.Stop();
		c.audioSource.loop = false;
		// Have a gap or 'frame' of silence for other sounds that can
		// replace this one.  Otherwise this onemay just continue on 
		// as far as the SoundManager is reporting it.
		c.timePlaying += c.clipLength;
		
		if ( c.is3DChannel )
		{
			c.target = null;
		}
		
		if ( forceCleanup )
		{
			c.audioSource.clip = null;
			if ( c.assetHandle != null )
			{
				c.assetHandle.Release();
				c.assetHandle = null;
			}
		}
	}
		
	//******************************************************************************************************************
	private bool TryFindFirstUnusedChannel( ref SoundChannel c, ref int channel, bool isChannel3D )
	{
		int index = -1;
		
		// Search from the start of our 3D channels to find one that is not in use.
		if ( isChannel3D )
		{
			index = _channels.FindIndex( (x) => !x.inUse && x.is3DChannel == isChannel3D );
		}
		// Search from the end of our 2D channels for an unused channel.  We search
		// in reverse since our 2D channels are at the end for perference.  We want
		// to start from the end in hopes that we will find an unused 3D channel and
		// will reduce the chance that we have another 2D sound taking up a 3D channel.
		else
		{		
			index = _channels.FindLastIndex( (x) => !x.inUse && x.is3DChannel == isChannel3D );
		}
		
		// If we found an available channel, then setup the out parameters.
		if ( index >= 0)
		{
			channel = index;
			c = _channels[ index ];
		}
		
		return index >= 0; 
	}
	
	//**********************************************************************
	public bool HandleEvent( IEvent evt )
	{
		string name = evt.GetName();
        if ( name == PhaseScenePlay.SceneStopEventName )
		{
		}
		return false;
	}
}
