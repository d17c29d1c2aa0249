/*
 * Shows one campaign's card: its image, name, description, average map completion, lock state and
 * live-event countdown, with one child map tile for each entry in the campaign's map list. Setup
 * stores the campaign, starts the image load and builds the tiles, then applies the lock and event
 * state. RefreshCampaignInfo re-runs the state logic and refreshes every tile; Update calls it
 * when the event timer runs out. Teardown releases the image and tears down the tiles, and the
 * image callback checks for that so a late load is released instead of shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CampaignInfoFragment : MonoBehaviour
{
	public UITexture campaignImage;
	public UISprite loadingImage;
	public UILabel campaignName;
	public UILabel campaignCompletion;
	public UILabel campaignDescription;
	public UIGrid campaignMaps;
	public UIScrollView campaignMapScrollView;
	public UIWidget normalBackground;
	public UIWidget eventBackground;
	public UIWidget scrim;
	public UIWidget completeContainer;
	public UILabel lockedLabel;

	public UILabel liveEventTimer;
	public UIWidget liveEventContainer;

	public string campaignBattlePrefabName;
	public string campaignRequiredString;

	public Color liveEventOpenColor;
	public Color liveEventClosedColor;

	#region Enums
	/// <summary>
	/// Drives the card's look: Normal uses the normal background, and both live-event states use
	/// the event background and run the countdown in Update.
	/// </summary>
	private enum CampaignInfoState
	{
		Normal,
		LiveEventClosed,
		LiveEventOpen
	}

	#endregion
	
	#region Exposed accessors

	public CampaignPrototype CampaignProto
	{
		get { return _campaign; }
	}

	/// <summary>
	/// Seconds left on the countdown: until closing while open, until opening while closed.
	/// </summary>
	public float LiveEventTimeRemaining
	{
		get { return _liveEventTimer; }
	}


	public bool IsLiveEvent
	{
		get { return _state != CampaignInfoState.Normal; }
	}

	#endregion

	#region Private members

	/// <summary>
	/// Tiles in the same order as the campaign's map list; null after Teardown, so the focus
	/// handlers check for it.
	/// </summary>
	private List<CampaignMapFragment> _maps;

	/// <summary>
	/// Held only so Teardown can release the loaded image.
	/// </summary>
	private AssetHandle<Texture2D> _imageAsset;
	private CampaignPrototype _campaign;
	private CampaignInfoState _state;
	private float _liveEventTimer;

	private LocalizationManager _loc;

	/// <summary>
	/// Call once before any refresh or focus call, because those read the fields set here. The
	/// image loads asynchronously, so OnImageLoaded may run after the tiles are built.
	/// </summary>
	public void Setup( RalveRen app, CampaignPrototype campaign, Action<MapPrototype> onMapClicked )
	{
		_maps = new List<CampaignMapFragment>();
		_campaign = campaign;

		_loc = app.GetLocalizationManager();

		app.GetAssetManager().LoadAssetAsync<Texture2D>( campaign._Image, OnImageLoaded );

		SetupMapsForCampaign( app, onMapClicked );
		SetupCampaignState( app, false );

		campaignName.text = app.GetLocalizationManager().T( campaign._Name );
	}

	#endregion

	/// <summary>
	/// Each map gets a prefab instance parented under the grid with its local transform reset, then
	/// Setup on the tile before Build, since Setup works out the state that Build draws. Completion
	/// is the mean of tile percentages; with tiles at 0.5, 1.0 and 0 the sum 1.5 divided by 3 gives
	/// 0.5, shown as 50. Locked tiles report 0 and pull the mean down.
	/// </summary>
	private void SetupMapsForCampaign( RalveRen app, Action<MapPrototype> onMapClicked )
	{
		UnityEngine.Object prefab = Resources.Load( campaignBattlePrefabName );
		var transform = campaignMaps.transform;

		ProtoDBManager protoDb = app.GetProtoDB();
		CampaignManager campaignManager = app.GetCampaignManager();
		MapStateManager mapStateManager = app.GetProfile().MapStateManager;
		AssetManager assetManager = app.GetAssetManager();
		var totalCompletion = 0f;
		var mapCount = 0;

		for( var i = 0; i < _campaign.Maps.Length; i++ )
		{
			// Always false here, so Build applies the final look straight away and plays no unlock
			// effect.
			var playNewMapVFX = false;
			var normalMapId = _campaign.Maps[ i ].NormalMapID;

			MapPrototype map = protoDb.GetPrototype< MapPrototype >( "Map", normalMapId );
			var go = Instantiate( prefab ) as GameObject;
			Transform t = go.transform;
			t.parent = transform;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			t.localRotation = Quaternion.identity;

			var cmf = go.GetComponent< CampaignMapFragment >();
			cmf.Setup( campaignManager, mapStateManager, _loc, _campaign, i, map, onMapClicked );
			cmf.Build( assetManager, playNewMapVFX );

			_maps.Add( cmf );
			totalCompletion += cmf.PercentComplete;
			mapCount++;
		}

		// The grid has to lay out the new children before the scroll view can measure them, so
		// reposition first and reset the scroll position after.
		campaignMaps.repositionNow = true;
		campaignMaps.Reposition();
		campaignMapScrollView.ResetPosition();

		// Content that can scroll sideways starts from its left edge; content that fits stays
		// centred. The second reset applies the new pivot.
		if( campaignMapScrollView.shouldMoveHorizontally )
		{
			campaignMapScrollView.contentPivot = UIWidget.Pivot.TopLeft;
		}
		else
		{
			campaignMapScrollView.contentPivot = UIWidget.Pivot.Center;
		}

		campaignMapScrollView.ResetPosition();

		//Don't do a divide by zero
		//The tables for this should account for 
		//This silent failing
		if( mapCount > 0 )
		{
			totalCompletion /= mapCount;
		}

		campaignCompletion.text = app.GetLocalizationManager().T( "tf_completion_pct", "0", Mathf.FloorToInt( totalCompletion * 100 ).ToString() );
	}

	/// <summary>
	/// Uses the global app instance rather than a passed one, so it can be called from Update.
	/// </summary>
	public void RefreshCampaignInfo()
	{
		RalveRen app = RalveRen.Instance;

		SetupCampaignState( app, true );

		RefreshMaps();
	}

	public void RefreshMaps()
	{
		for( var i = 0; i < _maps.Count; i++ )
		{
			CampaignMapFragment cmf = _maps[ i ];
			cmf.RefreshMapState();
		}
	}

	/// <summary>
	/// Normal campaigns may be locked by availability; live-event campaigns are never marked locked
	/// here and are only open or closed by schedule. ForceUnlockAll treats a scheduled event as
	/// open. A type other than these two leaves _state unchanged.
	/// </summary>
	private void SetupCampaignState( RalveRen app, bool isRefresh )
	{
		bool isCampaignLocked = false;

		if( _campaign.Type == CampaignType.Normal )
		{
			_state = CampaignInfoState.Normal;
			isCampaignLocked = !app.GetCampaignManager().IsCampaignAvailable( _campaign );
		}
		else if( _campaign.Type == CampaignType.LiveEvent )
		{
			// Stays 0, so the label shows zero until Update sees the whole-second value change.
			long timeLeft = 0;
			if( CampaignPrototype.IsCampaignOpen( _campaign, ServerTime.Now ) || app.GetCampaignManager().ScheduleManager.ForceUnlockAll )
			{
				_state = CampaignInfoState.LiveEventOpen;
				_liveEventTimer = CampaignPrototype.GetTimeUntilCampaignCloses( _campaign, ServerTime.Now );
				liveEventTimer.color = liveEventOpenColor;
			}
			else if( CampaignPrototype.IsCampaignClosed( _campaign, ServerTime.Now ) )
			{
				_state = CampaignInfoState.LiveEventClosed;
				_liveEventTimer = CampaignPrototype.GetTimeUntilCampaignOpens( _campaign, ServerTime.Now );
				liveEventTimer.color = liveEventClosedColor;
			}
			else
			{
				DebugUtils.Assert( false, "Campaign not open nor closed!" );
			}

			UpdateLiveEventTime( timeLeft );
		}

		// The event countdown only shows for an event campaign that is not locked; the scrim
		// covers locked campaigns and closed events.
		liveEventContainer.gameObject.SetActive( _state != CampaignInfoState.Normal && !isCampaignLocked );
		
		completeContainer.gameObject.SetActive( !isCampaignLocked );

		lockedLabel.enabled = isCampaignLocked;
		normalBackground.enabled = _state == CampaignInfoState.Normal;
		eventBackground.enabled = _state != CampaignInfoState.Normal;

		scrim.gameObject.SetActive( isCampaignLocked || _state == CampaignInfoState.LiveEventClosed );

		// Cleared first so a refresh never leaves old text when neither branch below sets it.
		campaignDescription.text = string.Empty;

		if( isCampaignLocked )
		{
			//Get the name of the required campaign
			if( !string.IsNullOrEmpty( _campaign.RequiredCampaign ) )
			{
				CampaignPrototype reqCampaign = app.GetProtoDB().GetPrototype< CampaignPrototype >( _campaign.RequiredCampaign );
				var campaignName = app.GetLocalizationManager().T( reqCampaign._Name );
				var required = app.GetLocalizationManager().T( campaignRequiredString, "campaign", campaignName );
				campaignDescription.text = required;
			}
		}
		else
		{
			if( !string.IsNullOrEmpty( _campaign._Description ) )
			{
				campaignDescription.text = app.GetLocalizationManager().T( _campaign._Description );
			}
		}
	}

	/// <summary>
	/// Nulling _campaign tells a pending OnImageLoaded to release its asset. Disabling the
	/// component stops Update.
	/// </summary>
	public void Teardown()
	{
		if( _imageAsset != null )
		{
			_imageAsset.Release();
			_imageAsset = null;
		}

		if( _maps != null )
		{
			_maps.ForEach( x => x.Teardown() );
			_maps.Clear();
			_maps = null;
		}

		_campaign = null;
		_loc = null;

		base.enabled = false;
	}

	/// <summary>
	/// Turns on scrolling and lets each tile re-enable clicks by its own lock state; unfocus turns
	/// both off.
	/// </summary>
	public void OnCampaignFocused()
	{
		if( _maps != null )
		{
			_maps.ForEach( x => x.OnCampaignMapFocused() );
		}

		campaignMapScrollView.enabled = true;
	}

	public void OnCampaignUnfocused()
	{
		if( _maps != null )
		{
			_maps.ForEach( x => x.OnCampaignMapUnfocused() );
		}

		campaignMapScrollView.enabled = false;
	}

	#region Callbacks

	private void OnImageLoaded( AssetHandle< Texture2D > asset, object param )
	{
		// Unity's overloaded null check is true for destroyed objects, and _campaign is null after
		// Teardown.
		if( this == null || _campaign == null ) //was destroyed or torn down before load completed
		{
			asset.Release();
			return;
		}

		_imageAsset = asset;

		// Starts hidden and fades in over 0.3 s with ease-out while the loading sprite fades out.
		campaignImage.alpha = 0;
		campaignImage.mainTexture = asset.asset as Texture2D;

		var tweener = TweenAlpha.Begin( campaignImage.gameObject, 0.3f, 1.0f );
		TweenAlpha.Begin( loadingImage.gameObject, 0.3f, 0.0f );

		tweener.method = UITweener.Method.QuadOut;
	}

	/// <summary>
	/// Unscaled time keeps the countdown running while the game is paused or time-scaled.
	/// Truncating to whole seconds means the label changes once per second: going from 6.01 to 5.99
	/// gives 6 then 5 and writes 5. Below zero, the state is recomputed, which reloads the timer
	/// for the next phase.
	/// </summary>
	protected void Update()
	{
		if( _state != CampaignInfoState.Normal )
		{
			float dt = Time.unscaledDeltaTime;

			long previous = (long)_liveEventTimer;

			_liveEventTimer -= dt;

			long current = (long)_liveEventTimer;

			if( _liveEventTimer < 0 )
			{
				RefreshCampaignInfo();
			}
			else if( previous != current )
			{
				UpdateLiveEventTime( current );
			}
		}
	}

	#endregion

	private void UpdateLiveEventTime( long timeRemaining )
	{
		var displayString = TimeHelpers.FormatTimeRemaining( _loc, timeRemaining );
		liveEventTimer.text = displayString;
	}
}
