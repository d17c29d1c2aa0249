/*
 * Builds and drives an interactive campaign map. GenerateMap loads the map and campaign
 * prototypes, opens the frame UI and starts the Generate coroutine. Generate preloads node and
 * link assets in two phases, instantiates the visible nodes under a node-root transform it creates
 * and fits map bounds around them. It then links the nodes and finally calls the caller's
 * callback. Tap, Drag and EndDrag only set the shared scroll target and direction fields
 * (_scrollToPos, _scrollDir); Update moves the node root toward that target each frame and pulls
 * it back when the map leaves its bounds. Setup must run before any map is viewed. Teardown stores
 * the last campaign, map and node in options, and ViewPreviousMap reads them back.
 */
#define DEBUG

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class MapManager : MonoBehaviour
{
    /// <summary>
    /// Threshold on the squared per-frame movement: anything under 0.0001 squared, which is 0.01
    /// units, counts as stopped.
    /// </summary>
    private const float kEpsilon = (float)0.0001;
    /// <summary>
    /// Serves twice in Tap: as the number of off-node taps needed to trigger the glitch effect, and
    /// as the largest distance from the first of those taps that still counts.
    /// </summary>
    private const int kTapsForGlitch = 5;
    /// <summary>
    /// UI layer index used both to append the map frame UI and to remove it again.
    /// </summary>
    private const int _mapFrameLayer = (int)UILayerEnums.MapFrameUI;

    /// <summary>
    /// The Previous* keys are option keys that Teardown writes and ViewPreviousMap reads back to
    /// restore the last map view.
    /// </summary>
    public static readonly string ViewMapEventName = "ViewMap";
    public static readonly string PreviousCampaignKey = "PreviousCampaign";
    public static readonly string PreviousMapKey = "PreviousMap";
    public static readonly string PreviousNodeKey = "PreviousNode";

    /// <summary>
    /// SelectNode queues this event with the forceCameraSnap flag as its payload.
    /// </summary>
    public static readonly string MapNodeFocusEventName = "MapNodeSeleced";
    public static readonly string MapNodeUnfocusEventName = "MapNodeDeseleced";
    public static readonly string UnlockNextChapter = "MapUnlockNewChapter";
    /// <summary>
    /// True from the moment GenerateMap starts the coroutine until Generate finishes and sets the
    /// state back to Idle.
    /// </summary>
    public bool IsLoading { get { return (_state == MapManagerState.Loading); } }
    /// <summary>
    /// Must be assigned before Tap, Drag or EndDrag run, because all three cast rays from this
    /// camera.
    /// </summary>
    public Camera MapCamera { get; set;}

    /*
     * Function that's used to clamp an offset so that it works within the center of the map
     * Example starting scene has the map rendered to the right.  
     * there'll need to be a specialized offset to be returned so that it looks centered within the space to the left of the UI.
     * */
    public Vector2 mapCameraOffset
    {
        // Returns zero unless both the frame UI and a selected node exist; otherwise returns an x
        // offset in a -1..1 range that shifts the view toward the centre of the area the frame
        // leaves free.
        get
        {
            Vector2 mapOffset = Vector2.zero;
            if (_mapUI != null && _selectedNode != null)
            {
                Vector3[] frameCorners = _mapUI.mapFrame.localCorners;

                // Corner 2 minus corner 0 on x gives the frame's width in UI units.
                float mapFrameWidth = frameCorners[2].x - frameCorners[0].x;
                // Converts screen pixels into the same UI units as the frame width, so the two
                // widths can be compared.
                float ratioScale = UIRoot.GetPixelSizeAdjustment(_mapPanelUI);
                float mapWidth = Screen.width * ratioScale;
                float widthOffset = (mapWidth - mapFrameWidth) * 0.5f;
                // Turns the half-gap into the -1..1 range: screen width 1000 and frame width 600
                // give a half-gap of 200, then 200/1000*2-1 = -0.6, so x becomes 0.6.
                widthOffset = widthOffset / mapWidth * 2.0f - 1.0f;
                mapOffset.x = -widthOffset;
                mapOffset.y = 0;
            }
            return mapOffset;
        }
    }
    public MapNodeItem SelectedNode { get { return _selectedNode; } }
    public MapPrototype CurrentMap { get { return _currentMap; } }
    public CampaignPrototype CurrentCampaign { get { return _currentCampaign; } }
    public FloatersUIController FloatersUI { get { return _floaters; } }

    /// <summary>
    /// Gates Tap, Drag and EndDrag; Setup sets it, Teardown clears it, and SetInputEnabled toggles
    /// it in between.
    /// </summary>
    private bool _enableInput = false;
    /// <summary>
    /// Every movement is component-multiplied by this; the default (0,0,1) keeps only z, so the map
    /// scrolls along one axis unless the inspector changes it.
    /// </summary>
    public Vector3 scrollFactors = Vector3.forward;
    /// <summary>
    /// Speed of the per-frame approach to the scroll target, and the multiplier that turns a final
    /// drag delta into a fling distance in ScrollMap.
    /// </summary>
    public float scrollDamping = 5.0f;
    /// <summary>
    /// Copied from this object's layer in Setup; used as the raycast mask for node taps and applied
    /// to the whole map hierarchy after loading.
    /// </summary>
    private int _mapNodeLayer = 0;

    /// <summary>
    /// Node items keyed by node id; GenerateMap creates the collection if it is missing, and
    /// Teardown nulls it.
    /// </summary>
    private Dictionary<string, MapNodeItem> _nodes = null;
    /// <summary>
    /// Every link created by CreateLink, used for refreshes and for the GetLinks* queries.
    /// </summary>
    private List<MapNodeLink> _links = null;
    private MapNodeItem _selectedNode = null;

    public bool forceShowAllNodes = false;

    /// <summary>
    /// Cloned handles that keep preloaded assets alive; released at the start of each Generate and
    /// in Teardown.
    /// </summary>
    private List<AssetHandle<UnityEngine.Object>> _assetHandles = new List<AssetHandle<UnityEngine.Object>>();

    [System.Serializable]
    public class BackgroundParallax
    {
        public Transform background;
    }

    private enum MapManagerState
    {
        Loading,
        Idle,
    }

    /// <summary>
    /// The first entry serves as the plane for tap and drag raycasts and as the glitch effect's
    /// attachment point.
    /// </summary>
    public BackgroundParallax[] backgroundParallaxes;
    public Transform mapRoot;
    public Texture2D defaultMapTexture;
    public string mapScreenGlitchVFX;
    public string mapTapVFX;

    /// <summary>
    /// Only Loading and Idle are used; GenerateMap asserts Idle before it starts a new load.
    /// </summary>
    private MapManagerState _state    = MapManagerState.Idle;
    /// <summary>
    /// Running Generate enumerator, kept so Teardown can stop it; cleared when Generate completes.
    /// </summary>
    private IEnumerator _loadingFunc  = null;
    private MapPrototype _currentMap  = null;
    private CampaignPrototype _currentCampaign = null;
    private RalveRen _app               = null;

    /// <summary>
    /// Expressed in node-root local space; Update shifts it by the node root's world position
    /// before testing it against mapRoot.
    /// </summary>
    private Bounds _mapBounds = new Bounds(Vector3.zero, Vector3.zero);
    private Transform _nodeRoot = null;
    /// <summary>
    /// World-space plane hit from the previous drag event, used to compute the per-event drag
    /// delta.
    /// </summary>
    private Vector3   _prevDragPos = Vector3.zero;
    /// <summary>
    /// Local position the node root eases toward when not dragging.
    /// </summary>
    private Vector3   _scrollToPos = Vector3.zero;
    /// <summary>
    /// Per-frame movement applied while dragging; it keeps being reapplied every frame until the
    /// next drag event replaces it.
    /// </summary>
    private Vector3   _scrollDir = Vector3.zero;
    private bool      _isDragging = false;
    /// <summary>
    /// Set by CenterMapOnPoint and cleared after one Update, so a programmatic recentre skips the
    /// boundary pull-back for one frame.
    /// </summary>
    private bool      _isForced   = false;
    /// <summary>
    /// When set, the next Update jumps straight to the target instead of easing toward it.
    /// </summary>
    private bool      _isForcedPosition = false;
    private bool      _isMapLoaded = false;
    private MapFrameUIController _mapUI = null;
    private GameObject _mapPanelUI = null;

    /// <summary>
    /// Background quad whose texture and colour are set through a property block; the shader
    /// property ids below are cached in Setup.
    /// </summary>
    private MeshRenderer _mapBgQuad;
    private MaterialPropertyBlock _mapPropertyBlock;
    private int _Color;
    private int _MainTex;
    /// <summary>
    /// Smallest and largest node x over all nodes in the map prototype, set by GenerateNodes.
    /// </summary>
    private float _mapMaxWidth;
    private float _mapMinWidth;

    private GameObject _planet;

    /// <summary>
    /// World position of the first tap in the current series of off-node taps.
    /// </summary>
    private Vector3 _lastTap;
    /// <summary>
    /// Counts down from kTapsForGlitch; the glitch effect fires when it reaches zero.
    /// </summary>
    private int _numTapsInArea;

    private FloatersUIController _floaters = null;

#region Unity
    /// <summary>
    /// Disabled until Setup, so Update cannot run before the node root and bounds exist.
    /// </summary>
    void Awake()
    {
        //enable
        enabled = false;
    }

    /// <summary>
    /// Each frame either snaps to a forced position or moves the node root by the drag delta or by
    /// an eased step toward the target, with rubber-band damping when the map is out of bounds.
    /// </summary>
    void Update()
    {
        // Stays idle until Generate has finished building nodes and bounds.
        if (!_isMapLoaded)
            return;

        // Snap path: moves the whole remaining distance in one frame and clears the flag so it
        // happens only once.
        if(_isForcedPosition)
        {    
            _isForcedPosition = false;
            // The snap skips bounds damping and scrollDamping, and leaves _isForced set for the
            // next frame.
            Vector3 moveTo = _scrollToPos - _nodeRoot.localPosition;
            moveTo = Vector3.Scale(moveTo, scrollFactors);
            TranslateMap(moveTo);
        }
        else
        {
            Vector3 dir;
            if (_isDragging)
            {
                dir = _scrollDir;
            }
            else
            {
                // Not dragging: the remaining distance to the target becomes the step, scaled down
                // by scrollDamping further on.
                dir = _scrollToPos - _nodeRoot.localPosition;
            }
            dir = Vector3.Scale(dir, scrollFactors);

            // check against the map's boundaries
            Bounds bounds = new Bounds(_nodeRoot.position + _mapBounds.center,
                _mapBounds.size);

            // The rubber band applies only when mapRoot lies outside the moved bounds and no
            // forced recentre is pending.
            if (!_isForced && !bounds.Contains(mapRoot.position))
            {
                float distance = 0.0f;
                Vector3 intersectToMap = bounds.center - mapRoot.position;

                Ray ray = new Ray(mapRoot.position, intersectToMap);
                // Distance along the ray from mapRoot to where it enters the bounds, which
                // measures how far the map has left its area.
                bounds.IntersectRay(ray, out distance);
                const float kDampingscale = 25.0f;
                // Maps the overshoot into 0..1, with 1 at the edge and 0 at 25 or more units out:
                // a distance of 5 gives 20/25 = 0.8.
                float clampedDistance = Mathf.Clamp(kDampingscale - distance, 0.0f, kDampingscale);
                float scaleDistance = clampedDistance / kDampingscale;
                if (_isDragging)
                {
                    // clampedDistance / kDampingscale * ( 2.0f-(clampedDistance / kDampingscale) )
                    float damping = -scaleDistance * (scaleDistance - 2.0f);
                    // Drag resistance: scale 0.8 gives -0.8*(0.8-2) = 0.96 and scale 0 gives 0, so
                    // dragging slows to nothing about 25 units past the edge.
                    dir *= damping;
                }
                else
                {
                    float damping = 2.0f*(1.0f-scaleDistance);
                    // Pull-back replaces the step with a push toward the bounds centre; the
                    // damping is 0 at the edge and 2 at 25 units out, so farther overshoot returns
                    // faster.
                    dir = Vector3.Scale(intersectToMap.normalized * kDampingscale, scrollFactors) * damping;
                }
            }
        
            // Consumes the one-frame exemption set by CenterMapOnPoint.
            _isForced = false;

            float sqrSpeed = dir.sqrMagnitude;
            // A squared magnitude cannot be negative, so in practice only steps above kEpsilon
            // move the map.
            if (sqrSpeed < -kEpsilon || sqrSpeed > kEpsilon)
            {
                if(_isDragging)
                {
                    // Stores the damped step, so while out of bounds the damping compounds each
                    // frame until a new drag event resets the direction.
                    _scrollDir = dir;
                }
                else
                {
                    // Frame-rate scaled easing: with damping 5 and a 0.02 s frame, the map covers
                    // 10% of the remaining distance per frame.
                    dir *= scrollDamping * Time.deltaTime;
                }
                TranslateMap(dir);
                sqrSpeed = dir.sqrMagnitude;
                if( !(sqrSpeed < -kEpsilon) && !(sqrSpeed > kEpsilon) )
                {
                    // Once the step has become negligible, pins the target to the current position
                    // and clears the direction so motion stops.
                    _scrollToPos = _nodeRoot.localPosition;
                    _scrollDir = Vector3.zero; 
                }
            }
        }
    }

    /// <summary>
    /// Teardown returns early when the component is already disabled, so destruction after an
    /// explicit Teardown does nothing more.
    /// </summary>
    void OnDestroy()
    {
        Teardown();
    }
    #endregion

#region Public Functions
    /// <summary>
    /// Re-enables Update, resets all scroll and selection state, creates the node root and sets up
    /// the background; it must run before ViewMap or ViewPreviousMap.
    /// </summary>
    public void Setup(MeshRenderer mapBG)
    {
        //Bring the script back to life
        enabled = true;

        // Caches the app singleton; Teardown nulls it, so Setup must run again after every
        // Teardown.
        _app = RalveRen.Instance;
        _isDragging = false;
        _isForced = false;
        _isForcedPosition = false;
        _isMapLoaded = false;
        _enableInput = true;
        _selectedNode = null;
        _currentMap = null;
        _mapBounds = new Bounds(Vector3.zero, Vector3.zero);
        _state = MapManagerState.Idle;
        // Nodes take this object's layer, so the raycast in Tap only hits map nodes placed on it.
        _mapNodeLayer = gameObject.layer;
        {
            // Fresh transform under mapRoot that holds every node and link; Update scrolls the map
            // by moving it.
            GameObject nodeRootObj = new GameObject();
            _nodeRoot = nodeRootObj.transform;
            _nodeRoot.parent = mapRoot;
        }
        // Needs backgroundParallaxes populated, since the reset also adjusts each background.
        ResetNodeRootPosition();

        //Set up the taps
        _numTapsInArea = kTapsForGlitch;

        // Scene lookup; null if no such controller exists.
        _floaters = FindObjectOfType<FloatersUIController>();

        _mapBgQuad = mapBG;
        _mapPropertyBlock = new MaterialPropertyBlock();
        // Property ids are cached once so the background updates avoid string lookups.
        _Color = Shader.PropertyToID("_Color");
        _MainTex = Shader.PropertyToID("_MainTex");

        // Needs the property block and quad set just above.
        ShowDefaultBG();
    }

    /// <summary>
    /// Persists the last view, then releases UI, the loading coroutine, asset handles, nodes,
    /// links, the node root and the planet; returns at once when already disabled.
    /// </summary>
    public void Teardown()
    {
        // Guards against a double teardown, for example an explicit call followed by OnDestroy.
        if(!enabled)
        {
            return;
        }

        enabled = false;
        _isMapLoaded = false;
        _isDragging = false;
        _enableInput = false;

        //caching for the last time the user opened a map UI
        if(_app != null)
        {
            // Saves state before the fields are nulled below, so ViewPreviousMap can restore this
            // campaign, map and node.
            if(_currentCampaign != null)
            {
                _app.GetOptionsManager().SetStringSlow(PreviousCampaignKey, _currentCampaign.ProtoID);
            }
            if(_currentMap != null)
            {
                _app.GetOptionsManager().SetStringSlow(PreviousMapKey, _currentMap.ProtoID);
            }
            if(_selectedNode != null)
            {
                _app.GetOptionsManager().SetStringSlow(PreviousNodeKey, _selectedNode.NodeId);
            }
        }

        _selectedNode = null;
        _currentMap = null;
        _currentCampaign = null;

        //remove UI
        DismissMapUI();
        DismissMapPanelUI();

        //stop loading
        if (_loadingFunc != null)
        {
            // Stops the in-flight Generate so it cannot build nodes after its containers are
            // released.
            if(_app != null && _app.CoroutineRunner != null)
            {
                _app.CoroutineRunner.StopCoroutine(_loadingFunc);
            }
            _loadingFunc = null;
        }

        // Handles may be null here, unlike the release loop in Generate.
        for(int i = 0, imax = _assetHandles.Count; i < imax; i++)
        {
            AssetHandle<UnityEngine.Object> handle = _assetHandles[i];
            if(handle != null)
            {
                handle.Release();
            }
        }
        _assetHandles.Clear();

        //elements
        if (_nodes != null)
        {
            // Tears down and destroys node objects before the dictionary reference is dropped.
            DestroyNodes();
            _nodes = null;
        }
        if (_links != null)
        {
            DestroyLinks();
            _links = null;
        }

        // Destroying the node root also removes any children still parented to it.
        if(_nodeRoot != null)
        {
            GameObject.Destroy(_nodeRoot.gameObject);
            _nodeRoot = null;
        }
        if(_planet != null)
        {
            GameObject.Destroy(_planet);
            _planet = null;
        }

        _floaters = null;

        //neutralize
        _app = null;
    }

    public void SetInputEnabled(bool inputEnabled)
    {
        _enableInput = inputEnabled;
    }

    /// <summary>
    /// Puts the node root back at the origin with identity rotation and unit scale, resets scroll
    /// state and zeroes each background's x and z.
    /// </summary>
    private void ResetNodeRootPosition()
    {
        _nodeRoot.localPosition = Vector3.zero;
        _nodeRoot.localRotation = UnityEngine.Quaternion.identity;
        _nodeRoot.localScale = Vector3.one;

        // Aligns the target with the reset position so Update does not scroll back to the old
        // target.
        _scrollToPos = _nodeRoot.localPosition;
        _scrollDir = Vector3.zero;

        for(int i = 0; i < backgroundParallaxes.Length; i++)
        {
            BackgroundParallax parallax = backgroundParallaxes[i];
            // Scaling by (0,1,0) keeps only the y coordinate, so each background returns to x = 0
            // and z = 0 at its height.
            parallax.background.localPosition = Vector3.Scale(parallax.background.localPosition, Vector3.up);
        }
    }

    /// <summary>
    /// Selects a node hit by the tap; otherwise plays a tap effect and counts repeated taps near
    /// one spot toward a glitch effect.
    /// </summary>
    public void Tap(Vector2 e)
    {
        if(!_enableInput)
        {
            return;
        }

        // The tap uses screen coordinates here, as RayCastOnMap does for the same value.
        Ray ray = MapCamera.ScreenPointToRay(e);
        MapNodeItem newSelection = null;
        RaycastHit hit;
        // Ray length 100, masked to the node layer only.
        if(Physics.Raycast(ray, out hit, 100, (1 << _mapNodeLayer)))
        {
            GameObject nodeGO = hit.collider.gameObject;
            newSelection = nodeGO.GetComponent<MapNodeItem>();
        }
        //clicked off, try glitch
        else
        {
            Vector3 hitPosition;
            // The return value is ignored; when the ray misses the plane, hitPosition is zero.
            RayCastOnMap(e, out hitPosition);

            //the distance of the taps have to be closer than 5.
            if(_numTapsInArea == kTapsForGlitch)
            {
                // A full counter marks the first tap of a series, so it becomes the anchor point.
                _lastTap = hitPosition;
            }
            // Five taps all within 5 units of the anchor count down 5, 4, 3, 2, 1 to 0; the first
            // tap counts too, since its distance is 0.
            if(Vector3.Distance(_lastTap, hitPosition) < kTapsForGlitch)
            {
                _numTapsInArea--;
            }
            else
            {
                // A tap too far away restarts the count, but the anchor stays at the old point.
                _numTapsInArea = kTapsForGlitch;
            }

            // On reaching zero the counter is refilled, so the next series starts at the tap after
            // this one.
            if(_numTapsInArea == 0)
            {
                _numTapsInArea = kTapsForGlitch;

                _app.GetVFXManager().CreateEffect<VFXBase>(mapScreenGlitchVFX, (VFXBase v, System.Object param) => {
                    Transform parallaxTransform = backgroundParallaxes[0].background;  //only glitchy-glitch the first parallax
                    v.SetAttactmentPoints(parallaxTransform, null);
                    v.StartEffect( parallaxTransform.position, Vector3.zero);
                });
                _app.GetUISoundManager().PlaySound("FalseTap5Times", 0f, null);
            }

            // The plain tap effect and sound play on every off-node tap, including the one that
            // triggers the glitch.
            _app.GetVFXManager().CreateEffect<VFXBase>(mapTapVFX, (VFXBase v, System.Object param) => {
                v.SetAttactmentPoints(null, null);
                v.StartEffect(hitPosition, Vector3.zero);
            });
            _app.GetUISoundManager().PlaySound("FalseTap", 0f, null);
        }

        // Off-node taps pass null, and SelectNode returns immediately for null, so the current
        // selection stays.
        SelectNode(newSelection, MapPanelPvEUIController.DifficultyLevel.Easy, false);
    }

    /// <summary>
    /// Deselects the previous node, selects the new one, queues the focus event, opens the panel
    /// for that node and centres the map on it; it does nothing for null or for the node already
    /// selected.
    /// </summary>
    public void SelectNode(MapNodeItem item, MapPanelPvEUIController.DifficultyLevel difficultyLevel = MapPanelPvEUIController.DifficultyLevel.Easy, bool forceCameraSnap = false)
    {
        if(item == null || item == _selectedNode)
        {
            return;
        }

        //close down current selection
        if(_selectedNode != null && item != _selectedNode)
        {
            // The deselect callback fires before the field changes, so the old node is still
            // current during its callback.
            _selectedNode.OnMapNodeDeselected();
        }

        _selectedNode = item;

        // open up
        if(_selectedNode != null)
        {
            _selectedNode.OnMapNodeSelected();

            // The focus event is queued before the panel is built.
            _app.GetEventManager().QueueEvent(new ObjectEvent(MapNodeFocusEventName, forceCameraSnap));

            // Caps the requested difficulty by battles completed on the node: requesting level 2
            // with 1 battle completed opens level 1.
            int playerFinishedDifficultyLevel = _app.GetProfile().MapStateManager.GetNumBattlesCompleteOnNode(item.Map, item.NodeId);
            int canPlayDifficultyLevel = Mathf.Min( (int)difficultyLevel, playerFinishedDifficultyLevel);
            ShowMapPanelUI(_currentMap, _selectedNode.NodeId, (MapPanelPvEUIController.DifficultyLevel)canPlayDifficultyLevel);

            // The node root moves opposite to the node's offset, so negating the node's local
            // position brings that node to the root's origin.
            CenterMapOnPoint(-_selectedNode.transform.localPosition, forceCameraSnap);
        }
    }

    public void DeselectNode(bool forceCameraSnap)
    {
        SelectNode(null, MapPanelPvEUIController.DifficultyLevel.Easy, forceCameraSnap);
    }

    /// <summary>
    /// Intersects a screen ray with the plane through the first background, using that background's
    /// up vector as the normal; returns false, with pos zero, when the ray misses the plane.
    /// </summary>
    private bool RayCastOnMap(Vector2 screenPos, out Vector3 pos)
    {
        Ray ray = MapCamera.ScreenPointToRay(screenPos);
        Transform bg = backgroundParallaxes[0].background.transform;
        // Always uses the first parallax entry, so the array must contain at least one element.
        Plane plane = new Plane(bg.up, bg.position);

        pos = Vector3.zero;
        float rayDist;
        // Plane.Raycast returns false for rays parallel to the plane or pointing away from it.
        bool hitPlane = plane.Raycast(ray, out rayDist);
        if(hitPlane)
        {
            pos = ray.GetPoint(rayDist);
        }

        return hitPlane;
    }

    /// <summary>
    /// Turns successive plane hits into a per-event delta that Update applies every frame while
    /// dragging.
    /// </summary>
    public void Drag(Vector2 e)
    {
        if(!_enableInput)
        {
            return;
        }
        Vector3 prevPos = Vector3.zero;
        // The first drag event has no previous hit, so it produces a zero delta and only records
        // the hit point.
        bool prevIsDragging = _isDragging;

        _isDragging = true;
        Vector3 hitPosition;
        if(RayCastOnMap(e, out hitPosition))
        {
            if(prevIsDragging)
            {
                // Delta is previous hit minus current hit, both in world space on the background
                // plane.
                prevPos = _prevDragPos - hitPosition;
            }
            _prevDragPos = hitPosition;
        }
        // The drag is restricted to the axes enabled in scrollFactors before being passed on.
        prevPos = Vector3.Scale(prevPos, scrollFactors);
        ScrollMap(prevPos);
    }

    /// <summary>
    /// Computes the final delta like Drag, but clears dragging first, so ScrollMap treats it as a
    /// fling.
    /// </summary>
    public void EndDrag(Vector2 e)
    {
        if (!_enableInput)
        {
            return;
        }
        Vector3 prevPos = Vector3.zero;
        bool prevIsDragging = _isDragging;

        // Clearing the flag before ScrollMap switches ScrollMap to setting a fling target ahead of
        // the current position.
        _isDragging = false;
        Vector3 hitPosition;
        if (RayCastOnMap(e, out hitPosition))
        {
            if(prevIsDragging)
            {
                prevPos = _prevDragPos - hitPosition;
            }
            _prevDragPos = hitPosition;
        }
        prevPos = Vector3.Scale(prevPos, scrollFactors);
        ScrollMap(prevPos);
    }

    /// <summary>
    /// Sets the drag direction, and when not dragging also sets a target ahead by dir times
    /// scrollDamping.
    /// </summary>
    public void ScrollMap(Vector3 dir)
    {
        _scrollDir = dir;
        // Fling example: a final delta of 0.2 with scrollDamping 5 puts the target 1 unit beyond
        // the current position.
        _scrollToPos = _nodeRoot.localPosition + (_isDragging ? Vector3.zero : dir * scrollDamping);
    }

    private void TranslateMap(Vector3 dir)
    {
        _nodeRoot.localPosition += dir;
    }


    /// <summary>
    /// Returns the item for the id, or null after a failed assert when the id is missing.
    /// </summary>
    public MapNodeItem FindMapNode(string nodeId)
    {
        MapNodeItem nodeItem = null;
        // TryGetValue leaves nodeItem null when the id is absent.
        bool found = _nodes.TryGetValue(nodeId, out nodeItem);
        DebugUtils.Assert(found, "Unable to find node ", nodeId);
        return nodeItem;
    }

    /// <summary>
    /// Either selects the node, which centres the map through SelectNode, or only centres on it;
    /// returns the item found.
    /// </summary>
    public MapNodeItem CenterMapOnNode(string nodeId, bool selectNode, MapPanelPvEUIController.DifficultyLevel difficultyLevel, bool forceCameraSnap)
    {
        MapNodeItem nodeItem = null;
        bool found = _nodes.TryGetValue(nodeId, out nodeItem);
        DebugUtils.Assert(found, "Unable to find node ", nodeId);

        // SelectNode ignores the node that is already selected, so in that case no recentre
        // happens.
        if (selectNode)
        {
            SelectNode(nodeItem, difficultyLevel, forceCameraSnap);
        }
        else
        {
            CenterMapOnPoint(-nodeItem.transform.localPosition, forceCameraSnap);
        }

        return nodeItem;
    }

    /// <summary>
    /// Sets a new scroll target and marks it forced, which suppresses the boundary pull-back for
    /// one frame.
    /// </summary>
    public void CenterMapOnPoint(Vector3 position, bool forceCameraSnap)
    {
        _scrollToPos = position;
        _isForced = true;
        // With forceCameraSnap, the next Update jumps straight to the target.
        _isForcedPosition = forceCameraSnap;
    }

    /// <summary>
    /// Rebuilds the map saved by the last Teardown and reopens its previously selected node if that
    /// node still exists.
    /// </summary>
    public void ViewPreviousMap(System.Action completeCallback, bool showPanel, ReturningToMapType returnToMap)
    {
        // Reads the keys written in Teardown; a null map id trips the assert in GenerateMap.
        string campaignProtoId = _app.GetOptionsManager().GetStringSlow(PreviousCampaignKey, null);
        string mapProtoId = _app.GetOptionsManager().GetStringSlow(PreviousMapKey, null);
        string prevSelectedNodeId = _app.GetOptionsManager().GetStringSlow(PreviousNodeKey, null);

        GenerateMap(campaignProtoId, mapProtoId, () =>
        {
            // Returning from battle skips the refresh to current state, leaving nodes and links in
            // the state they were built with.
            if (returnToMap != ReturningToMapType.FromBattle)
            {
                RefreshAllNodesToCurrent();
                RefreshAllLinksToCurrent();
            }

            //if there was a node just opened, then open it back up again!
            if (!string.IsNullOrEmpty(prevSelectedNodeId))
            {
                MapNodeItem prevNodeItem;
                if(_nodes.TryGetValue(prevSelectedNodeId, out prevNodeItem))
                {
                    // Forces a snap even if the node is already selected and SelectNode skips the
                    // recentre.
                    _isForcedPosition = true;
                    // The node is selected, which opens its panel, only when not returning from
                    // battle; otherwise the map is only centred on it.
                    CenterMapOnNode(prevNodeItem.NodeId, (returnToMap != ReturningToMapType.FromBattle), 
                        MapPanelPvEUIController.DifficultyLevel.Easy, forceCameraSnap: true);
                }
                else
                {
                    // The stored node id no longer matches a built node, so the key is removed and
                    // the next restore skips it.
                    _app.GetOptionsManager().Remove(PreviousNodeKey);
                }
            }

            if (completeCallback != null)
            {
                completeCallback();
            }
        });
    }

    /// <summary>
    /// Starts the state-change animation on every node, marks the map state as read, then calls the
    /// callback at once without waiting for the animations.
    /// </summary>
    public void TryPlayMapChangeAnimations(System.Action completionCallback)
    {
        //call for an animation
        if (_app != null)
        {
            MapStateManager mapStateManager = _app.GetProfile().MapStateManager;
            // Animations are triggered before the state is marked read.
            ShowStateChangeAnimationOnAllNodes();
            //set to read
            mapStateManager.MarkMapStateRead();
        }

        // Runs whether or not _app is set.
        if(completionCallback != null)
        {
            completionCallback();
        }
    }

    /// <summary>
    /// Builds the given map and refreshes every node and link to its current state before calling
    /// completeCallback.
    /// </summary>
    public void ViewMap(string campaignProtoId, string mapProtoId, System.Action completeCallback)
    {
        GenerateMap(campaignProtoId, mapProtoId, () =>
        {
            RefreshAllNodesToCurrent();
            RefreshAllLinksToCurrent();
            if (completeCallback != null)
            {
                completeCallback();
            }
        });
    }
    #endregion
#region Helpers
    /// <summary>
    /// Clears the old map, resolves the map and campaign prototypes, shows the frame UI and starts
    /// the Generate coroutine in the Loading state.
    /// </summary>
    private void GenerateMap(string campaignProtoId, string mapProtoId, System.Action completeCallback)
    {
        //checks
        DebugUtils.Assert(!string.IsNullOrEmpty(mapProtoId), "Trying to generate a map without providing a map proto id");
        // A second GenerateMap while Generate is still running trips this assert.
        DebugUtils.Assert(_state == MapManagerState.Idle, "Trying to generate a map ", mapProtoId, " while still loading");

        // Containers are created on first use and after Teardown has nulled them.
        if(_nodes == null)
        {
            _nodes = new Dictionary<string, MapNodeItem>();
        }
        if(_links == null)
        {
            _links = new List<MapNodeLink>();
        }

        // DestroyMap clears _currentMap, so the prototype is looked up only after this call.
        DestroyMap();

        //start generating
        _currentMap = _app.GetProtoDB().GetPrototype<MapPrototype>(mapProtoId);

        //remember the current campaign
        if (string.IsNullOrEmpty(campaignProtoId))
        {
            // Without a campaign id, the campaign is derived from the map.
            _currentCampaign = _app.GetCampaignManager().GetCampaignForMap(mapProtoId);
        }
        else
        {
            _currentCampaign = _app.GetProtoDB().GetPrototype<CampaignPrototype>(campaignProtoId);
        }

        // Must follow the prototype lookups, since the frame UI reads both _currentMap and
        // _currentCampaign.
        ShowMapUI();

        // Opening the second map records that it was seen and queues the preload start event.
        if(mapProtoId == Files.secondMapProtoID)
        {
            _app.GetOptionsManager().SetBoolSlow(PhasePreloadManagerLoad.HAS_SEEN_MAP_2, true);
            _app.GetEventManager().QueueEvent( new ObjectEvent(PhasePreloadManagerLoad.StartPreloadingEventName, null) );
        }

        // Loading is set before the coroutine starts, so IsLoading is true for its whole run.
        _state = MapManagerState.Loading;
        _loadingFunc = Generate(_currentMap, completeCallback);

        // Runs on the app's coroutine runner rather than on this component.
        _app.CoroutineRunner.StartCoroutine(_loadingFunc);
    }

    /// <summary>
    /// Destroys nodes and links, clears the current map, empties the bounds, resets scrolling and
    /// closes the node panel; the frame UI stays open.
    /// </summary>
    public void DestroyMap()
    {
        _isMapLoaded = false;
        DestroyNodes();
        DestroyLinks();
        _currentMap = null;
        // Bounds collapse to a point at the origin until SetupAllNodes rebuilds them.
        _mapBounds.SetMinMax(Vector3.zero, Vector3.zero);
        ResetNodeRootPosition();
        DismissMapPanelUI();
    }

    /// <summary>
    /// Every built node plays its state-change animation; nothing happens when no nodes exist.
    /// </summary>
    public void ShowStateChangeAnimationOnAllNodes()
    {
        if(_nodes != null && _nodes.Count > 0)
        {
            foreach(KeyValuePair<string, MapNodeItem> node in _nodes)
            {
                node.Value.ShowStateChangeAnimation();
            }
        }
    }

    /// <summary>
    /// Every built node jumps to its current state without animation.
    /// </summary>
    public void RefreshAllNodesToCurrent()
    {
        if (_nodes != null && _nodes.Count > 0)
        {
            foreach (KeyValuePair<string, MapNodeItem> node in _nodes)
            {
                node.Value.RefreshToCurrentState();
            }
        }
    }

    /// <summary>
    /// Only links whose two ends are both unlocked are connected; links touching a locked node are
    /// left as they are.
    /// </summary>
    public void RefreshAllLinksToCurrent()
    {
        if(_links != null && _links.Count > 0)
        {
            VFXManager vfxManager = _app.GetVFXManager();
            for(int i = 0; i < _links.Count; i++)
            {
                MapNodeLink link = _links[i];
                // Uses the nodes' current state, whereas GenerateLinks uses the previous state.
                if(link.LinkStart.CurrentNodeState != MapNodeState.Locked && link.LinkEnd.CurrentNodeState != MapNodeState.Locked)
                {
                    link.ConnectMapNodes(vfxManager, null, true);
                }
            }
        }
    }

    /// <summary>
    /// Linear search returning the first handle with a matching asset name; handle is null when
    /// none is found.
    /// </summary>
    public bool TryGetAssetHandle(string assetName, out AssetHandle<UnityEngine.Object> handle)
    {
        // A null entry in the list would throw here, because the predicate reads x.assetName
        // directly.
        int index = _assetHandles.FindIndex((AssetHandle<UnityEngine.Object> x) => { return x.assetName == assetName; });
        handle = null;
        bool found = (index >= 0);
        if(found)
        {
            handle = _assetHandles[index];
        }
        return found;
    }

    /// <summary>
    /// Coroutine: preloads base assets, instantiates nodes, preloads what those nodes request, then
    /// sets up nodes, background and links before marking the map loaded.
    /// </summary>
    private IEnumerator Generate(MapPrototype map, System.Action completeCallback)
    {
        //---------------------------------------------
        //reset the asset loading
        for (int i = 0, imax = _assetHandles.Count; i < imax; i++)
        {
            // Handles from the previous map are released before new ones are requested.
            AssetHandle<UnityEngine.Object> handle = _assetHandles[i];
            handle.Release();
        }
        _assetHandles.Clear();

        //---------------------------------------------
        string planetAsset = _currentMap.MapBackground;

        // A set, so node types that share one asset are requested only once.
        HashSet<string> assetNames = new HashSet<string>(); ;
        assetNames.Add("MapNodeLink");
        if (!string.IsNullOrEmpty(planetAsset))
        {
            assetNames.Add(planetAsset);
        }
        // Adds a node asset for every node in the prototype, not only the visible ones that
        // GenerateNodes will build.
        GetMapNodeAssets(map, _app.GetGlobalConfig(), assetNames);

        bool preloadingComplete = false;
        // The callback clones each handle into _assetHandles and raises the flag the loop below
        // polls.
        _app.GetPreloadManager().GetTask(_app, new List<string>(assetNames), delegate (List<AssetHandle<UnityEngine.Object>> handles) 
            {
                for (int i = 0, imax = handles.Count; i < imax; i++)
                {
                    AssetHandle<UnityEngine.Object> clonedHandle = handles[i].Clone();
                    _assetHandles.Add(clonedHandle);
                }
                preloadingComplete = true;
            });
        
        // Waits one frame at a time until the preload callback has run.
        while(!preloadingComplete)
        {
            yield return null;
        }

        // The set is reused to collect the extra assets the instantiated nodes ask for.
        assetNames.Clear();

        //---------------------------------------------
        GenerateNodes(map, assetNames);

        // Bounds restart as a unit box at the origin, so the encapsulated bounds always include
        // the origin.
        _mapBounds.center = Vector3.zero;
        _mapBounds.extents = Vector3.one;

        //---------------------------------------------
        //now preload all the node items
        preloadingComplete = false;
        // Second phase loads the assets gathered from the nodes by GetMapNodeItemAssets.
        _app.GetPreloadManager().GetTask(_app, new List<string>(assetNames), delegate (List<AssetHandle<UnityEngine.Object>> handles)
        {
            for (int i = 0, imax = handles.Count; i < imax; i++)
            {
                AssetHandle<UnityEngine.Object> clonedHandle = handles[i].Clone();
                _assetHandles.Add(clonedHandle);
            }
            preloadingComplete = true;
        });

        while (!preloadingComplete)
        {
            yield return null;
        }

        // Nodes are set up only after their extra assets are held, and links only after nodes are
        // placed.
        SetupAllNodes(map);

        ShowMapBG();
        
        //---------------------------------------------
        GenerateLinks(map);

        // Applies the node layer to everything under mapRoot, including the newly created nodes
        // and links.
        NGUITools.SetLayer(mapRoot.gameObject, _mapNodeLayer);

        //done
        _loadingFunc = null;
        // Idle and loaded are set before the callback, so the callback sees a fully loaded map.
        _state = MapManagerState.Idle;
        _isMapLoaded = true;

        if (completeCallback != null)
        {
            completeCallback();
        }
    }

    /// <summary>
    /// Records the x range of all prototype nodes, then instantiates only the nodes visible at the
    /// player's checkpoint and collects their extra asset names.
    /// </summary>
    private void GenerateNodes(MapPrototype map, HashSet<string> assetNames)
    {
        AssetManager assetManager = _app.GetAssetManager();
        GlobalConfigManager configManager = _app.GetGlobalConfig();
        MapStateManager mapState = _app.GetProfile().MapStateManager;

        // With no nodes these stay at float.MaxValue and float.MinValue.
        float minWidth = float.MaxValue;
        float maxWidth = float.MinValue;
        foreach(KeyValuePair<string, MapNode> pair in map.Nodes)
        {
            float posX = pair.Value.Position.x;
            minWidth = Mathf.Min(minWidth, posX);
            maxWidth = Mathf.Max(maxWidth, posX);
        }

        _mapMinWidth = minWidth;
        _mapMaxWidth = maxWidth;

        // Visible node ids come from the player's map state, not from the full prototype.
        var nodes = mapState.GetVisibleNodesInCheckpoint(map);

        for (int i = 0, imax = nodes.Count; i < imax; i++)
        {
            string nodeId = nodes[i];
            // The indexer throws if a visible id is missing from the prototype.
            var node = map.Nodes[nodeId];

            AddMapNode(map, node, nodeId, assetManager, configManager, mapState, assetNames);
        }
    }

    /// <summary>
    /// Adds the prefab asset name for every node in the prototype to assetNames.
    /// </summary>
    private void GetMapNodeAssets(MapPrototype map, GlobalConfigManager globalConfig, HashSet<string> assetNames)
    {
        foreach (KeyValuePair<string, MapNode> pair in map.Nodes)
        {
            MapNode node = pair.Value;
            string nodeId = pair.Key;

            bool isBoss = (nodeId == map.BossNode);

            // PvE is the default; the boss override applies only to PvE nodes, and any other type
            // keeps the PvE asset.
            string addAssetName = globalConfig.mapNodePvEAssetName;
            switch (node.Type)
            {
                case MapNodeType.PvE:
                    if (isBoss)
                    {
                        addAssetName = globalConfig.mapNodeBossAssetName;
                    }
                    break;
                case MapNodeType.PvP:
                    addAssetName = globalConfig.mapNodePvPAssetName;
                    break;
                case MapNodeType.LiveEvent:
                    addAssetName = globalConfig.mapNodeEventAssetName;
                    break;
            }

            assetNames.Add(addAssetName);
        }
    }

    /// <summary>
    /// Picks the prefab for the node's type, finds its preloaded handle and instantiates the node.
    /// </summary>
    private void AddMapNode(MapPrototype map, MapNode node, string nodeId, AssetManager assetManager, GlobalConfigManager globalConfig, MapStateManager mapState, HashSet<string> assetNames)
    {
        bool isBoss = (nodeId == map.BossNode);

        bool isAdded = true;

        if(!isAdded)
        {
            return;
        }

        // The same choice as GetMapNodeAssets, so the handle should already be in _assetHandles.
        string assetName = globalConfig.mapNodePvEAssetName;
        switch (node.Type)
        {
            case MapNodeType.PvE:
                if (isBoss)
                {
                    assetName = globalConfig.mapNodeBossAssetName;
                }
                break;
            case MapNodeType.PvP:
                assetName = globalConfig.mapNodePvPAssetName;
                break;
            case MapNodeType.LiveEvent:
                assetName = globalConfig.mapNodeEventAssetName;
                break;
        }

        AssetHandle<UnityEngine.Object> handle;
        bool found = TryGetAssetHandle(assetName, out handle);
        // A missing handle skips this node, so it ends up neither built nor linked.
        DebugUtils.Assert(found, "Unable to find ", assetName, " that should have been preloaded!");
        if(found)
        {
            LoadMapNode(handle, map, nodeId, assetNames);
        }
    }

    /// <summary>
    /// Instantiates the node prefab, gathers any extra assets it needs and registers it under its
    /// id.
    /// </summary>
    private void LoadMapNode(AssetHandle<UnityEngine.Object> handle, MapPrototype map, string nodeId, HashSet<string> assetNames)
    {
        // Instantiated without a parent; SetupAllNodes later hands the node root to each item.
        GameObject newGO = GameObject.Instantiate(handle.asset) as GameObject;
        MapNodeItem nodeItem = newGO.GetComponent<MapNodeItem>();

        // saving out for any assets that need additional assets!
        nodeItem.GetMapNodeItemAssets(assetNames);

        // Dictionary.Add throws on a duplicate node id.
        _nodes.Add(nodeId, nodeItem);
    }

    /// <summary>
    /// Sets up every node under the node root and grows the map bounds around each node.
    /// </summary>
    private void SetupAllNodes(MapPrototype map)
    {   
        // Reused box for each node in turn.
        Bounds nodeRootBounds = new Bounds();
        foreach(KeyValuePair<string, MapNodeItem> pair in _nodes)
        {
            MapNodeItem valueItem = pair.Value;
            valueItem.Setup(_nodeRoot, map, pair.Key, _app, this);

            Collider nodeCollider = valueItem.GetComponent<Collider>();
            Vector3 nodeDimensions = (nodeCollider == null) ? Vector3.zero : nodeCollider.bounds.size;
            nodeRootBounds.center = valueItem.transform.localPosition;
            // Extents are set to the full collider size, so each box is twice the collider's size;
            // nodes without a collider add only their position.
            nodeRootBounds.extents = nodeDimensions;

            // Encapsulate adds to the unit box set in Generate.
            _mapBounds.Encapsulate(nodeRootBounds);
        }
    }

    /// <summary>
    /// Tears down and destroys every node object, then empties the dictionary; the dictionary
    /// itself is kept.
    /// </summary>
    private void DestroyNodes()
    {
        if (_nodes != null)
        {
            foreach (KeyValuePair<string, MapNodeItem> pair in _nodes)
            {
                MapNodeItem nodeItem = pair.Value;
                if(nodeItem != null)
                {
                    GameObject go = nodeItem.gameObject;
                    // Teardown runs before Destroy, which Unity defers to the end of the frame.
                    nodeItem.Teardown();
                    GameObject.Destroy(go);
                }
            }
            _nodes.Clear();
        }
    }

    /// <summary>
    /// Creates one link per dependency edge and connects or locks it according to the previous
    /// state of its two nodes.
    /// </summary>
    private void GenerateLinks(MapPrototype map)
    {
        //Loading links
        MapStateManager mapState = _app.GetProfile().MapStateManager;
        VFXManager vfxManager = _app.GetVFXManager();

        // look up system to line up demand with dependency
        MapNodeState previousNodeState;
        MapNodeState currentReqState;
        MapNodeLink newLink;

        AssetHandle<UnityEngine.Object> mapHandle;
        // The link prefab was requested in Generate's first preload phase.
        TryGetAssetHandle("MapNodeLink", out mapHandle);
        UnityEngine.Object linkObject = mapHandle.asset;

        // Keys are end node ids; each value lists the start node ids that lead to that end node.
        foreach (KeyValuePair<string, MapNodeDependency> pair in map.Dependencies)
        {
            string endNodeId = pair.Key;
            previousNodeState = mapState.GetPreviousNodeState(map, endNodeId);

            for(int j = 0, jMax = pair.Value.Dependencies.Length; j < jMax; ++j)
            {
                string startNodeId = pair.Value.Dependencies[j];
                newLink = CreateLink(startNodeId, endNodeId, linkObject);
                // Edges touching a node that was not built, for example one not visible, are
                // skipped.
                if(newLink == null)
                {
                    continue;
                }
                currentReqState = mapState.GetPreviousNodeState(map, startNodeId);
                // Connected only when neither end was locked in the previous state; otherwise
                // drawn as locked.
                if(currentReqState != MapNodeState.Locked && previousNodeState != MapNodeState.Locked)
                {
                    newLink.ConnectMapNodes(vfxManager, null, true);
                }
                else
                {
                    newLink.ConnectLockedMapNodes();
                }
            }
        }
    }

    /// <summary>
    /// Instantiates a link at the start node, sets it up between the two items and records it;
    /// returns null when either node is missing.
    /// </summary>
    private MapNodeLink CreateLink(string startNodeId, string endNodeId, UnityEngine.Object linkObject) 
    {
        MapNodeItem startItem = null;
        _nodes.TryGetValue(startNodeId, out startItem);
        MapNodeItem endItem = null;
        _nodes.TryGetValue(endNodeId, out endItem);

        // TryGetValue leaves missing ids null, which is how hidden nodes are excluded.
        if (startItem == null || endItem == null)
        {
            return null;
        }

        GameObject newGO = GameObject.Instantiate(linkObject) as GameObject;
        Transform linkTransform = newGO.transform;
        linkTransform.parent = _nodeRoot.transform;
        // Placed 0.1 units below the start node.
        linkTransform.localPosition = startItem.transform.localPosition + Vector3.down * 0.1f;
        linkTransform.localRotation = Quaternion.identity;
        linkTransform.localScale = Vector3.one;

        MapNodeLink link = newGO.GetComponent<MapNodeLink>();
        link.Setup(startItem, endItem);

        // Recorded so DestroyLinks and the GetLinks* queries can find it.
        _links.Add(link);

        return link;
    }

    /// <summary>
    /// Tears down and destroys every link, then empties the list.
    /// </summary>
    private void DestroyLinks()
    {
        if(_links != null)
        {
            for (int i = 0; i < _links.Count; i ++ )
            {
                MapNodeLink link = _links[i];
                if(link != null)
                {
                    link.Teardown();
                    // A Unity-destroyed object compares equal to null here, so an already
                    // destroyed link is not destroyed twice.
                    if(link.gameObject != null)
                    {
                        GameObject.Destroy(link.gameObject);
                    }
                }
            }

            _links.Clear();
        }
    }

    /// <summary>
    /// Closes any node panel, then creates the frame UI for the campaign type or refreshes the
    /// frame that already exists.
    /// </summary>
    private void ShowMapUI()
    {
        // Must run while _mapUI is still set, because DismissMapPanelUI needs it.
        DismissMapPanelUI();

        MapFrameUIControllerParams mapParams = new MapFrameUIControllerParams();
        mapParams.campaign = _currentCampaign;
        mapParams.mapId = _currentMap.ProtoID;

        // Only a new frame chooses its UI key; an existing frame is refreshed with the new
        // campaign and map.
        if (_mapUI == null)
        {
            string mapUIKey = string.Empty;
            // PvP and survival campaigns log an error and leave the key empty.
            switch (_currentCampaign.Type)
            {
                case CampaignType.Normal:
                    mapUIKey = MapPveFrameUIController.UIKey;
                    break;
                case CampaignType.LiveEvent:
                    mapUIKey = MapLiveEventFrameUIController.UIKey;
                    break;
                case CampaignType.PvP:
                    LoggingManager.LogError("MapManager: Pvp campaign doesn't exist anymore");
                    break;
                case CampaignType.SurvivalMode:
                    LoggingManager.LogError("MapManager: Survival mode campaign doesn't exist anymore");
                    break;
            }

            // The new frame is appended to the map frame layer and later removed from it in
            // DismissMapUI.
            GameObject newGO = _app.GetUIManager().AppendToLayer(_mapFrameLayer, mapUIKey, mapParams);
            _mapUI = newGO.GetComponent<MapFrameUIController>();
        }
        else
        {
            _mapUI.RefreshMapFrame(mapParams);
        }
    }

    /// <summary>
    /// Replaces the node panel under the frame's panel anchor; for PvE and live-event nodes it then
    /// loads the panel with the node's data.
    /// </summary>
    public void ShowMapPanelUI(MapPrototype map, string nodeId, MapPanelPvEUIController.DifficultyLevel difficultyLevel)
    {        
        //determine what kind of panel and toasty details to load
        MapNode node = map.Nodes[nodeId];

        string resourcePath = string.Empty;

        // Setup is deferred into a delegate because it needs _mapPanelUI, which exists only after
        // instantiation below.
        System.Action overridePanelProperties = null;
        switch (node.Type)
        {
            case MapNodeType.PvE:
            case MapNodeType.LiveEvent:
                resourcePath = MapPanelPvEV2UIController.UIKey;
                overridePanelProperties = delegate ()
                {
                    MapPanelPvEV2UIController panelPve = _mapPanelUI.GetComponent<MapPanelPvEV2UIController>();
                    MapNode innerNode = map.Nodes[nodeId];
                    panelPve.Load(_app, this, map, nodeId, innerNode);
                    panelPve.InvokeOnEnter(0, this);
                };
                break;
            case MapNodeType.PvP:
                LoggingManager.LogError("MapManager: No more pvp node");
                break;
        }

        // The old panel is closed before the new one is created under the same anchor.
        DismissMapPanelUI();
		// Needs the frame UI, so ShowMapUI must have run first.
		_mapPanelUI = RalveRen.Instance.GetUIManager().InstantiateUIElement(resourcePath, _mapUI.mapPanelPosition.transform);
        if (overridePanelProperties != null)
        {
            overridePanelProperties();
        }
        // Queued after the panel exists and has been loaded.
        _app.GetEventManager().QueueEvent(new ObjectEvent(MapFrameUIController.MapPanelDebugUpdateName, null));
    }

    /// <summary>
    /// Closes the node panel first, then removes the frame from its layer and forgets it.
    /// </summary>
    private void DismissMapUI()
    {
        DismissMapPanelUI();
        if(_mapUI != null)
        {
            _app.GetUIManager().RemoveFromLayer(_mapFrameLayer, _mapUI.gameObject);
            _mapUI = null;
        }
    }

    /// <summary>
    /// Calls the panel's exit hook and clears everything under the panel anchor; does nothing
    /// unless both the panel and the frame exist.
    /// </summary>
    private void DismissMapPanelUI()
    {
        // Both are needed: the frame owns the anchor whose children are cleared.
        if (_mapPanelUI != null && _mapUI != null)
        {
            UIElement element = _mapPanelUI.GetComponent<UIElement>();
            if (element != null)
            {
                element.InvokeOnExit();
            }
            // Clears every child under the anchor, not only the tracked panel.
            FrameworkHelpers.ClearChildrenUnderRootObject(_mapUI.mapPanelPosition.transform);
            _mapPanelUI = null;
        }
    }

    /// <summary>
    /// Links leaving startItem whose end node was locked in the previous state.
    /// </summary>
    public List<MapNodeLink> GetLinksForNode(MapNodeItem startItem)
    {
        List<MapNodeLink> links = _links.FindAll((MapNodeLink x) =>
        {
            return (x.LinkStart == startItem) && (x.LinkEnd.PreviousNodeState == MapNodeState.Locked);
        });
        return links;
    }

    /// <summary>
    /// Every link that starts at startItem.
    /// </summary>
    public List<MapNodeLink> GetLinksFromNode(MapNodeItem startItem)
    {
        List<MapNodeLink> links = _links.FindAll((MapNodeLink x) =>
        {
            return (x.LinkStart == startItem);
        });
        return links;
    }

    /// <summary>
    /// Every link that ends at endItem.
    /// </summary>
    public List<MapNodeLink> GetLinksToNode(MapNodeItem endItem)
    {
        List<MapNodeLink> links = _links.FindAll((MapNodeLink x) =>
        {
            return (x.LinkEnd == endItem);
        });
        return links;
    }
    /// <summary>
    /// Turns a 2D prototype position into a point on the XZ plane.
    /// </summary>
    public Vector3 GetNodePositionOnMap(Vector2 pos)
    {
        float posX = pos.x; 
        float posY = pos.y;

        float sign = Mathf.Sign(posX);
        float maxValue = (sign < 0) ? _mapMinWidth : _mapMaxWidth;
        if(Mathf.Approximately(maxValue, 0))
        {
            maxValue = 1f;
        }

        // Prototype y becomes world z, and world y is always 0.
        Vector3 newPos = new Vector3(posX, 0f, posY);

        return newPos;
    }

    /// <summary>
    /// Shows the default background at once, then swaps in the map's own background when its async
    /// load finishes.
    /// </summary>
    public void ShowMapBG()
    {
        ShowDefaultBG();
        if(!string.IsNullOrEmpty(CurrentMap.MapBackground))
        {
            _app.GetAssetManager().LoadAssetAsync<UnityEngine.Texture2D>(CurrentMap.MapBackground, delegate (AssetHandle<UnityEngine.Texture2D> handle, System.Object p)
            {
                // The quad may be gone by the time the load returns, so it is checked first.
                if (handle.asset != null && _mapBgQuad != null)
                {
                    _mapPropertyBlock.Clear();
                    _mapPropertyBlock.SetColor(_Color, Color.white);
                    _mapPropertyBlock.SetTexture(_MainTex, handle.asset);
                    _mapBgQuad.SetPropertyBlock(_mapPropertyBlock);
                }
            });
        }
    }

    /// <summary>
    /// Black tint with the default texture; needs Setup to have created the property block and
    /// cached the quad.
    /// </summary>
    public void ShowDefaultBG()
    {
        _mapPropertyBlock.Clear();
        _mapPropertyBlock.SetColor(_Color, Color.black);
        _mapPropertyBlock.SetTexture(_MainTex, defaultMapTexture);
        _mapBgQuad.SetPropertyBlock(_mapPropertyBlock);
    }
    #endregion
}
