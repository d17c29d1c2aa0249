/*
 * Draws one map tile in a campaign card and tracks two separate things about it: _state (locked,
 * new, in progress or complete, from availability and progress) and _type (a normal map, or a
 * live-event map that is open or closed). Setup must run first to store dependencies and classify
 * the map; Build then loads the name and image and applies the look, and RefreshMapState
 * re-classifies and redraws. For live-event tiles, Update counts down to the next schedule change
 * and refreshes when the timer passes zero. Effects come from the VFX manager asynchronously and
 * are kept so Teardown can end them with the image handle.
 */
using System;
using UnityEngine;

public class CampaignMapFragment : MonoBehaviour
{
	#region Inspector
	public UIButton mapButton;
	public UIProgressBar completionProgressBar;
	public UILabel completionLable;
	public UIWidget completionBar;
	public UILabel mapName;
	public UIWidget lockIcon;
	public UIWidget normalBackground;
	public UIWidget lockedBackground;
	public UIWidget completeBackground;
	public UIWidget container;

	public UITexture mapImage;
	public UISprite loadingImage;

	/// <summary>
	/// Localization key shown in place of a percentage once the map is complete.
	/// </summary>
	public string completeString;
	#endregion Inspector

	#region Inspector Event Stuff
	public UIWidget liveEventContainer;
	public UILabel liveEventTimer;
		
	public Color liveEventOpenColor;
	public Color liveEventClosedColor;

	#endregion


	/// <summary>
	/// Both effect names hold the same value, so the unlock and new-map effects look alike.
	/// </summary>
	public static readonly string newMapVFXName = "VFX_UI_Battle_Chapter_Completed_Chap_01";
	public static readonly string unlockMapVFXName = "VFX_UI_Battle_Chapter_Completed_Chap_01";
	#region Exposed Accessors
	/// <summary>
	/// Progress from the map state manager, read as 0 to 1; forced to 0 while locked.
	/// </summary>
	public float PercentComplete
	{
		get { return _percentComplete; }
	}

	public string CampaignProtoId
	{
		get { return _campaign.ProtoID; }
	}
	#endregion

	#region Private members
	private AssetHandle< Texture2D > _mapImageHandle;
	private CampaignPrototype _campaign;
	private MapPrototype _map;
	/// <summary>
	/// Index into _campaign.Maps; it also picks the schedule in the live-event time queries.
	/// </summary>
	private int _mapIndex;
	private float _percentComplete;
	private Action< MapPrototype > _onMapClicked;
	private CampaignMapFragmentState _state;

	#region Event handling
	private CampaignMapFragmentType _type;
	/// <summary>
	/// Seconds to the next open or close; set only for live-event types and read only by Update.
	/// </summary>
	private float _liveEventTimer;
	#endregion


	private LocalizationManager _loc;
	private CampaignManager _campaignManager;
	private MapStateManager _mapStateManager;

	private VFXBase _newMapVFX;
	private VFXBase _unlockMapVFX;
	#endregion

	#region Public Methods
	/// <summary>
	/// Stores everything the tile needs later and classifies it straight away, so PercentComplete
	/// is valid before Build runs.
	/// </summary>
	public void Setup( CampaignManager campaignManager, MapStateManager mapStateManager, LocalizationManager loc,
		CampaignPrototype campaign, int mapIndex, MapPrototype map, Action< MapPrototype > onMapClicked )
	{
		_onMapClicked = onMapClicked;
		_map = map;
		_mapIndex = mapIndex;
		_campaign = campaign;
		_loc = loc;
		_campaignManager = campaignManager;
		_mapStateManager = mapStateManager;

		DetermineMapState();
	}

	/// <summary>
	/// The first pass of the dynamic state is not a refresh; the caller decides whether the unlock
	/// animation plays.
	/// </summary>
	public void Build( AssetManager assetManager, bool playUnlockAnimation )
	{
		SetupStaticMapState( assetManager );
		SetupDynamicMapState( false, playUnlockAnimation );
	}

	/// <summary>
	/// The handle is kept only when the texture is applied, so Teardown releases only applied
	/// images.
	/// </summary>
	private void OnMapImageLoaded( AssetHandle< Texture2D > handle, object param )
	{
		// the widget might have been destroyed before we got here.
		if( this != null && handle.asset != null )
		{
			_mapImageHandle = handle;
			mapImage.alpha = 0;
			mapImage.mainTexture = handle.asset as Texture2D;

			var tweener = TweenAlpha.Begin( mapImage.gameObject, 0.3f, 1.0f );
			loadingImage.alpha = 0;

			tweener.method = UITweener.Method.QuadOut;
		}
	}

	/// <summary>
	/// Lock comes from availability or visibility and is ignored when the map state manager forces
	/// everything unlocked. Unlocked maps are graded by progress: about 0 gives New, 0.4 gives
	/// Normal, and 1.0 or more gives Complete. Mathf.Approximately keeps tiny float noise near zero
	/// counting as New.
	/// </summary>
	private void DetermineMapState()
	{
		CampaignMap campaignMap = _campaign.Maps[ _mapIndex ];

		_type = CampaignMapFragmentType.Normal;

		// The live-event type is read from the map entry, not from the campaign, so maps in one
		// campaign can differ.
		if( campaignMap.Type == CampaignType.LiveEvent )
		{
			if( CampaignPrototype.IsCampaignMapOpen( _campaign, _mapIndex, ServerTime.Now ) || _campaignManager.ScheduleManager.ForceUnlockAll )
			{
				_type = CampaignMapFragmentType.LiveEventOpen;
			}
			else if( CampaignPrototype.IsCampaignMapClosed( _campaign, _mapIndex, ServerTime.Now ) )
			{
				_type = CampaignMapFragmentType.LiveEventClosed;
			}
			else
			{
				DebugUtils.Assert( false, "Map is neither open nor closed" );
			}
		}

		// Stays false unless the block below sets it, and is checked against the force-unlock flag
		// before use.
		var isLocked = false;

		{
			isLocked = !_campaignManager.IsMapAvailableInCampaign( _campaign, _mapIndex, _map.ProtoID ) ||
			    !_campaignManager.IsCampaignMapVisible( _campaign, _mapIndex );
		}

		if( isLocked && !_mapStateManager.ForceUnlockAll )
		{
			_state = CampaignMapFragmentState.Locked;
			_percentComplete = 0;
		}
		else
		{
			_percentComplete = _mapStateManager.GetProgressForMap( _map );

			if( Mathf.Approximately( _percentComplete, 0.0f ) )
			{
				_state = CampaignMapFragmentState.New;
			}
			else if( _percentComplete < 1.0f )
			{
				_state = CampaignMapFragmentState.Normal;
			}
			else
			{
				_state = CampaignMapFragmentState.Complete;
			}
		}
	}

	public void RefreshMapState()
	{
		DetermineMapState();
		SetupDynamicMapState( true, false );
	}

	/// <summary>
	/// Name and image depend only on the prototypes, so they are set once in Build and not on
	/// refresh.
	/// </summary>
	private void SetupStaticMapState( AssetManager assetManager )
	{
		CampaignMap backendMap = _campaign.Maps[ _mapIndex ];

		mapName.text = _loc.T( _map.Name );

		string mapImage = backendMap.MapImage;

		if( !string.IsNullOrEmpty( mapImage ) )
		{
			assetManager.LoadAssetAsync< Texture2D >( mapImage, OnMapImageLoaded );
		}
	}

	/// <summary>
	/// A tile counts as locked for display when its state is Locked or its event is closed, so a
	/// closed event shows greyed out with no progress even if the map is available. Example:
	/// progress 0.456 shows "45%" because of the floor. With the unlock animation, the tile first
	/// shows the locked look and the VFX completion callback switches it to normal. The visibility
	/// lines after it still run at once from the real state.
	/// </summary>
	private void SetupDynamicMapState( bool isRefresh, bool playUnlockAnimation )
	{
		switch( _state )
		{
			case CampaignMapFragmentState.New:
			case CampaignMapFragmentState.Normal:
			{
				completionLable.text = Mathf.FloorToInt( _percentComplete * 100 ) + "%";
				completionLable.color = UIStyleguide.TitleColor.Color;
				completionLable.effectStyle = UILabel.Effect.Outline;
				break;
			}
			case CampaignMapFragmentState.Locked:
			{
				completionLable.text = string.Empty;
				completionLable.effectStyle = UILabel.Effect.None;
				break;
			}
			case CampaignMapFragmentState.Complete:
			{
				completionLable.text = _loc.T(completeString);
				completionLable.effectStyle = UILabel.Effect.None;
				break;
			}
		}

		completionProgressBar.value = _percentComplete;

		switch ( _type )
		{
			case CampaignMapFragmentType.Normal:
				break;
			case CampaignMapFragmentType.LiveEventOpen:
				_liveEventTimer = CampaignPrototype.GetTimeUntilCampaignMapCloses( _campaign, _mapIndex, ServerTime.Now );
				liveEventTimer.color = liveEventOpenColor;
				break;
			case CampaignMapFragmentType.LiveEventClosed:
				_liveEventTimer = CampaignPrototype.GetTimeUntilCampaignMapOpens( _campaign, _mapIndex, ServerTime.Now );
				liveEventTimer.color = liveEventClosedColor;
				break;
		}

		bool isMapLocked = ( _state == CampaignMapFragmentState.Locked || _type == CampaignMapFragmentType.LiveEventClosed );

		mapImage.Desaturated = isMapLocked;
		normalBackground.enabled = ( _state == CampaignMapFragmentState.New || _state == CampaignMapFragmentState.Normal );
		lockedBackground.enabled = ( isMapLocked );
		completeBackground.enabled = ( _state == CampaignMapFragmentState.Complete );

		if( playUnlockAnimation )
		{
			lockedBackground.enabled = true;
			normalBackground.enabled = false;
			mapImage.Desaturated = true;

			Action< VFXBase > changeState = ( vfx ) =>
			{
				lockedBackground.enabled = false;
				normalBackground.enabled = true;
				mapImage.Desaturated = false;

				PostUnlockAction();
			};

			PlayVFX( true, unlockMapVFXName, changeState );
		}
		else
		{
			PostUnlockAction();
		}

		lockIcon.enabled = isMapLocked;
		completionBar.enabled = _state == CampaignMapFragmentState.Complete;
		completionLable.enabled = !isMapLocked;
		completionProgressBar.gameObject.SetActive( !isMapLocked );

		mapButton.isClickEnabled = !isMapLocked;
		liveEventContainer.gameObject.SetActive( _type != CampaignMapFragmentType.Normal && !isMapLocked );
	}

	/// <summary>
	/// A New map gets the new-map effect only after any unlock effect finishes, so the two do not
	/// overlap.
	/// </summary>
	private void PostUnlockAction()
	{
		if ( _state == CampaignMapFragmentState.New )
		{
			PlayVFX( false, newMapVFXName, ( v ) => {} );
		}
	}

	/// <summary>
	/// The effect is created asynchronously, so the tile may be gone when the callback runs. It is
	/// put on the UI layer, parented to the container at the container's world position, and sorted
	/// in front of the map image. It is stored in the unlock or new field so Teardown can end it
	/// early.
	/// </summary>
	private void PlayVFX( bool isUnlock, string vfxName, Action< VFXBase > completionCallback )
	{
		RalveRen.Instance.GetVFXManager().CreateEffect< VFXBase >( vfxName, ( VFXBase v, object param ) => 
		{
			if( this != null )
			{
				NGUITools.SetLayer( v.gameObject, LayerMask.NameToLayer( "UI" ) );

				Vector3 pos = container.transform.position;

				v.SetAttactmentPoints( null, null );
				v.StartEffect( pos, Vector3.zero );

				v.transform.parent = container.transform;
				v.transform.position = pos;
				if ( isUnlock )
				{
					_unlockMapVFX = v;
				}
				else
				{
					_newMapVFX = v;
				}

				UIParticleSorter sorter = v.GetComponent< UIParticleSorter >();

				if( sorter == null )
				{
					sorter = v.gameObject.AddComponent< UIParticleSorter >();
					// Continuous sorting only applies to sorters added here; existing ones keep
					// their own setting.
					sorter.continuous = true;
				}

				sorter.targetToSortOn = mapImage;
				sorter.position = UIParticleSorter.Position.InFront;
				v.completionCallback = completionCallback;
			
				v.gameObject.SetActive( true );
			}
			else
			{
				// The fragment was destroyed before the effect was created, immediately end effect so it
				// can return to pools.
				v.EndEffect();
			}
		}, null ); 
	}

	/// <summary>
	/// Restores clicks using the same lock rule as SetupDynamicMapState.
	/// </summary>
	public void OnCampaignMapFocused()
	{
		var isMapLocked = ( _state == CampaignMapFragmentState.Locked || _type == CampaignMapFragmentType.LiveEventClosed );
		mapButton.isClickEnabled = !isMapLocked;
	}

	public void OnCampaignMapUnfocused()
	{
		mapButton.isClickEnabled = false;
	}

	/// <summary>
	/// Ends any live effects and releases the image, then drops references and disables the
	/// component so Update stops.
	/// </summary>
	public void Teardown()
	{
		if( _mapImageHandle != null )
		{
			_mapImageHandle.Release();
			_mapImageHandle = null;
		}

		if( _newMapVFX != null )
		{
			_newMapVFX.EndEffect();
			_newMapVFX = null;
		}

		if ( _unlockMapVFX != null )
		{
			_unlockMapVFX.EndEffect();
			_unlockMapVFX = null;
		}

		_onMapClicked = null;
		_map = null;
		_campaign = null;
		_loc = null;
		_campaignManager = null;
		_mapStateManager = null;

		base.enabled = false;
	}

	public void OnCampaignMapClicked()
	{
		// Disables the button that raised this event so a second click cannot select the map again
		// before the callback acts.
		UIButton.current.isEnabled = false;

		if( _onMapClicked != null )
		{
			_onMapClicked( _map );
		}
	}
	#endregion

	#region Callbacks
	/// <summary>
	/// Same countdown as the campaign card: the label changes on whole-second boundaries and the
	/// tile re-evaluates once the timer goes below zero.
	/// </summary>
	protected void Update()
	{
		if( _type != CampaignMapFragmentType.Normal )
		{
			float dt = Time.unscaledDeltaTime;

			long previous = (long)_liveEventTimer;

			_liveEventTimer -= dt;

			long current = (long)_liveEventTimer;

			if( _liveEventTimer < 0 )
			{
				RefreshMapState();
			}
			else if( previous != current )
			{
				UpdateLiveEventTime( current );
			}
		}
	}

	private void UpdateLiveEventTime( long timeRemaining )
	{
		var displayString = TimeHelpers.FormatTimeRemaining( _loc, timeRemaining );
		liveEventTimer.text = displayString;
	}
	#endregion

	#region Enums
	/// <summary>
	/// Progress and lock grading; locked maps never become New, Normal or Complete until unlocked.
	/// </summary>
	public enum CampaignMapFragmentState
	{
		New,
		Normal,
		Locked,
		Complete
	}

	/// <summary>
	/// Schedule status of a live-event map, separate from progress.
	/// </summary>
	public enum CampaignMapFragmentType
	{
		Normal,
		LiveEventOpen,
		LiveEventClosed
	}
	#endregion
}
