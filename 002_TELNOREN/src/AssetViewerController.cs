/*
 * Drives the asset viewer screen. Each frame it reads drags and pinches from a gesture listener
 * and, depending on the selected mode, moves or spins the loaded asset, orbits the camera around
 * the world origin, or turns the light rig. The camera rig is the manager's own transform, which
 * UpdateCamera places and points at the origin. Zoom distance, camera angles, asset yaw and light
 * rig angles are kept here and pushed onto scene objects by UpdateCamera, UpdateObject and
 * UpdateLights. Button callbacks forward skybox, light rig, reset and namespace changes to the
 * manager and refresh the labels.
 */
using UnityEngine;

public class AssetViewerController: UIElement 
{
  #region Members
  /// <summary>
  /// Supplies Drag and Pinch each frame; it is only read while Active is true.
  /// </summary>
  public UIGestureListener gestureListener;
  
  public UILabel skyboxNameLabel;

  public UILabel lightRigNameLabel;

  public UIWidget drawerButton;

  public UILabel namespaceLabel;

  public UISprite indicatorSprite;

  /// <summary>
  /// Indexed by rotate mode 0 to 3, and each sprite needs a UIButton on the same object because
  /// ChangeRotateMode fetches one.
  /// </summary>
  public UISprite[] rotateModeSprite;
  
  /// <summary>
  /// Duration in seconds of the drawer slide tween.
  /// </summary>
  public float drawerOpenTime = 1.0f;
  
  /// <summary>
  /// Multiplies pinch input before it is scaled by camera distance.
  /// </summary>
  public float zoomRate = 1.0f;

  /// <summary>
  /// Clamp range for the camera's distance from the origin.
  /// </summary>
  public float zoomMinimum = 1.0f;
  public float zoomMaximum = 50.0f;
  
  public static readonly string UIKey = "assetviewer";
  
  /// <summary>
  /// Scales drag input, which is further multiplied by 0.2 before use.
  /// </summary>
  public float RotateRate = 1.0f;

  /// <summary>
  /// Starts true to match the drawer's scene placement, which Start records as the open position.
  /// </summary>
  private bool _drawerIsOpen = true;
  
  /// <summary>
  /// Current camera distance from the origin, kept within zoomMinimum and zoomMaximum by pinch
  /// handling.
  /// </summary>
  private float _zoom;
  private float _initialZoom;
  private float _initialPanelX;

  /// <summary>
  /// Holds x as yaw and y as pitch in degrees, because UpdateCamera builds Euler(y, x, 0), so this
  /// starts at 30 degrees of yaw and level pitch.
  /// </summary>
  public static readonly Vector2 initialCameraRotation = new Vector2(30.0f, 0.0f);

  private Vector2 _cameraRotation = initialCameraRotation;
  
  private Vector2 _lightRigRotation = Vector2.zero;
  
  /// <summary>
  /// Selects what drags affect: 0 moves the asset, 1 spins it, 2 orbits the camera and 3 turns the
  /// light rig.
  /// </summary>
  private int _rotationMode;

  /// <summary>
  /// Yaw of the asset around world Y in degrees; it is the only rotation UpdateObject applies.
  /// </summary>
  private float _objectRotation;
  
  private AssetViewerManager _manager;
  /// <summary>
  /// Finds the manager on first use and caches it; while none exists, each access searches the
  /// scene again.
  /// </summary>
  private AssetViewerManager Manager
  {
    get 
    {
      if(_manager == null)
      {
        _manager = FindObjectOfType<AssetViewerManager>();
      }
      return _manager;
    }
  }
  
  /// <summary>
  /// Non-null only while a namespace edit is open; Update ticks it and drops it once finished.
  /// </summary>
  private TextEntryWrapper _textEntryWrapper;
  
  #endregion
  #region Unity overrides
  
  void Start()
  {
    // Initialize skybox
    UpdateSkyboxText();
    UpdateLightRigText();
    
    // The zoom starts as the manager's distance from the origin, so the camera keeps its scene
    // distance but is re-aimed by UpdateCamera at the initial angles.
    _initialZoom = Manager.gameObject.transform.position.magnitude;
    _zoom = _initialZoom;
    UpdateObject();
    UpdateCamera();
    UpdateLights();
    
    _initialPanelX = drawerButton.transform.localPosition.x;
    
    // Orbit mode is the default, and the call also tints the mode buttons to match.
    ChangeRotateMode(2);
    
    // Assert that we're using this in a scene that has a manager
    DebugUtils.Assert(Manager != null, "Could not find AssetViewerManager in scene");
  }
  
  void Update()
  {
    if(Manager != null)
    {
  	  if(_textEntryWrapper != null)
	  {
		_textEntryWrapper.Update();
		if(_textEntryWrapper.IsFinished)
		{
		  // Clearing the wrapper lets OnTapNamespace open a new one.
		  _textEntryWrapper = null;
		}
	  }
	  
	  UpdateGestureHandling();
      UpdateAssetStateIndicator();
    }
  }
  
  #endregion
  #region Private helpers
  
  // Mode 0 translates the asset, mode 1 rotates the asset
  // Mode 2 orbits the camera, mode 3 rotates the lightrig
  private void UpdateGestureHandling()
  {
  	if(gestureListener.Active)
	{
	  // With RotateRate 1, a drag of (10, 0) becomes (2, 0), which means 2 degrees in the rotation
	  // modes.
	  Vector2 dragAmt = gestureListener.Drag * RotateRate * 0.2f;
	  if(dragAmt.sqrMagnitude != 0.0f)
	  {
  	    switch(_rotationMode)
  	    {
  	      case 0:
  	      {
            // The rig's right vector is flattened onto the ground plane, so horizontal drags move
            // the asset sideways while vertical drags move it along world up.
            Vector3 fastScreenRight = new Vector3(Manager.transform.right.x, 0.0f, Manager.transform.right.z).normalized;
			fastScreenRight = (fastScreenRight * dragAmt.x) + (Vector3.up * dragAmt.y);
			if(Manager.AssetInstance != null)
			{
              // Scaling by 0.01 and by zoom makes the move grow with distance: drag (2, 0) at zoom
              // 20 moves the asset 0.4 units.
              Manager.AssetInstance.transform.position += fastScreenRight * 0.01f * _zoom;
            }
        	UpdateObject();
  	      }
  	      break;
  	      
  	      case 1:
  	      {
            _objectRotation -= dragAmt.x;
            UpdateObject();
  	      }
        break;
  	  
  	      case 2:
  	      {
            _cameraRotation.x += dragAmt.x;
			// Pitch is kept within plus or minus 80 degrees so the orbit never reaches straight up
			// or down, where LookAt with a world up vector loses its orientation.
			_cameraRotation.y = Mathf.Clamp(_cameraRotation.y + dragAmt.y, -80.0f, 80.0f);
            UpdateCamera();
  	      }
  	      break;
  	      
  	      case 3:
  	      {
            _lightRigRotation.x -= dragAmt.x;
			// The light rig uses the same yaw and pitch layout as the camera, with inverted drag
			// directions.
			_lightRigRotation.y = Mathf.Clamp(_lightRigRotation.y - dragAmt.y, -80.0f, 80.0f);
            UpdateLights();
  	      }
  	      break;
  	      
  	    }
  	  }
      
      // figure out the length accelration based on the distance to the model
      float distToZero = Manager.transform.position.magnitude;
      // Pinch is scaled by the current distance so zoom speed is proportional to it, and the minus
      // sign makes a positive pinch move closer: pinch 1 at distance 20 with zoomRate 1 gives
      // -0.2.
      float zoomAmt = gestureListener.Pinch * distToZero * zoomRate * -0.01f;
      if(zoomAmt != 0.0f)
	  {
		_zoom = Mathf.Clamp(_zoom + zoomAmt, zoomMinimum, zoomMaximum);
		UpdateCamera();
	  }
	}
  }  
  
  private void UpdateCamera()
  {
    // Rotates a forward vector of length zoom by pitch and yaw, so angles (30, 0) at zoom 20 place
    // the rig at about (10, 0, 17.3).
    Manager.transform.position = Quaternion.Euler(_cameraRotation.y, _cameraRotation.x, 0.0f) * (Vector3.forward * _zoom);
    Manager.transform.LookAt(Vector3.zero);
  }
  
  private void UpdateObject()
  {
    if(Manager.AssetInstance != null)
	{
      // Overwrites the whole rotation with pure yaw, so any other tilt on the instance is
      // discarded.
      Manager.AssetInstance.transform.rotation = Quaternion.Euler(0.0f, _objectRotation, 0.0f);
    }
  }
  
  private void UpdateLights()
  {
    if(Manager.ActiveLightRig != null)
	{
      Manager.ActiveLightRig.transform.rotation = Quaternion.Euler(_lightRigRotation.y, _lightRigRotation.x, 0.0f);
    }
  }
  
  private void UpdateAssetStateIndicator()
  {
    if(Manager != null)
	{
      // Red means the last version-file fetch failed, yellow means the URL is valid but no asset
      // is loaded yet, and green means an asset instance exists.
      if(!Manager.ValidUrl)
	  {
        indicatorSprite.color = Color.red;
	  }
	  else if(Manager.AssetInstance == null)
	  {
        indicatorSprite.color = Color.yellow;
      }
	  else
	  {
        indicatorSprite.color = Color.green;
      }
    }
  }
  
  #endregion
  #region UIElement overrides
  
  protected override void OnEnter(int direction, object param)
  {
    // Shows the namespace the manager last saved under the same options key, or "Default" if none
    // is stored.
    namespaceLabel.text = RalveRen.Instance.GetOptionsManager().GetStringSlow(AssetViewerManager.namespacePlayerPrefKey, "Default");
  }
  
  protected override void OnExit(int direction)
  {
    if(_textEntryWrapper != null)
	{
      _textEntryWrapper.Close();
    }
  }
  
  #endregion
  #region UI Callbacks
  
  public void OnTapNamespace()
  {
    if(_textEntryWrapper == null)
    {
      // Only one entry is open at a time, and the finished text is passed to PublishNewNamespace.
      _textEntryWrapper = new TextEntryWrapper(namespaceLabel, PublishNewNamespace, true);
    }
  }
  
  public void OnToggleSkybox()
  {
  	if(Manager != null)
	{
    	Manager.ToggleSkybox();
	}
	UpdateSkyboxText();
  }
  
  public void OnToggleLightRig()
  {
	Manager.ToggleLightRig();
	UpdateLightRigText();
  }
  
  public void OnToggleDrawer()
  {
  	_drawerIsOpen = !_drawerIsOpen;
	Vector3 tweenPos = drawerButton.transform.localPosition;
	// The closed position is x = 0 and the open one restores the recorded x; each toggle starts a
	// fresh tween from wherever the drawer currently is.
	tweenPos.x = _drawerIsOpen ? _initialPanelX : 0.0f;
	TweenPosition.Begin(drawerButton.gameObject, drawerOpenTime, tweenPos);
  }
  
  public void OnSelectRotateMode0()
  {
    ChangeRotateMode(0);
  }
  
  public void OnSelectRotateMode1()
  {
    ChangeRotateMode(1);
  }
  
  public void OnSelectRotateMode2()
  {
    ChangeRotateMode(2);
  }
  
  public void OnSelectRotateMode3()
  {
    ChangeRotateMode(3);
  }
  
  public void OnReset()
  {
	// ResetAssetTransform sets identity rotation, which matches the zero yaw assigned below, so
	// UpdateObject is not needed here.
	if(Manager.AssetInstance != null)
	{
      Manager.ResetAssetTransform();
    }
	
	_objectRotation = 0.0f;
	_cameraRotation = initialCameraRotation;
	_lightRigRotation = Vector2.zero;
	_zoom = _initialZoom;
    UpdateCamera();
    UpdateLights();
  }
  
  private void PublishNewNamespace(string text)
  {
    // The manager ignores an unchanged value; a new one is saved and restarts version polling.
    Manager.CurrentNamespace = text;
  }
  
  #endregion
  #region Private helpers
  
  private void UpdateSkyboxText()
  {
    Cubemap cmap = Manager.CurrentSkybox;
    // Null entries in the manager's skybox list show as "No Skybox".
    if(cmap != null)
	{
      skyboxNameLabel.text = cmap.name;	    
    }
	else
	{
      skyboxNameLabel.text = "No Skybox";
    }
  }
  
  private void UpdateLightRigText()
  {
  	GameObject lightRigObj = Manager.CurrentLightRig;
  	if(lightRigObj != null)
	{
      lightRigNameLabel.text = lightRigObj.name;	
	}
	else
	{
      lightRigNameLabel.text = "No Lightrig";
	}
  }
  
  private void ChangeRotateMode(int mode)
  {
    _rotationMode = mode;
    for(int i = 0; i < rotateModeSprite.Length; i++)
    {
      UIButton button = rotateModeSprite[i].GetComponent<UIButton>();
      // The selected mode is tinted white and all others grey.
      Color tint = i == _rotationMode ? Color.white : Color.grey;
      rotateModeSprite[i].color = tint;      
      // Setting the button's default colour keeps hover and press states returning to this tint,
      // and UpdateColor applies it at once.
      button.defaultColor = tint;
      button.UpdateColor(true);
    }
  }
  
  #endregion
}
