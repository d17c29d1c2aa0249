/*
 * Owns the asset viewer's scene content: the chosen skybox, the chosen light rig and an asset
 * downloaded from a URL built from the current namespace. Start restores the saved namespace,
 * skybox and light rig from the options store, and every change is written back. While no load is
 * running and a namespace is set, Update starts PollAssetVersion about every 2.5 seconds. That
 * coroutine fetches a version text file and, when its version differs from the loaded one,
 * downloads the asset bundle through Unity's cache keyed by that version, then replaces and
 * recentres the instance. Changing CurrentNamespace rebuilds the base URL and restarts polling
 * with the version cleared.
 */
#define DEBUG

using UnityEngine;
using System.Collections;
using System;

public class AssetViewerManager: MonoBehaviour
{
  #region Members
  
  public Camera mainCamera;
  /// <summary>
  /// Name of the asset bundle file, and with ".txt" appended, of the version file beside it.
  /// </summary>
  public static readonly string assetViewerFilename = "ViewerTarget";
  public static readonly string namespacePlayerPrefKey = "AssetViewerLastUsedNamespace";
  public static readonly string lightRigPlayerPrefKey = "AssetViewerLastUsedLightRigId";
  public static readonly string skyboxPlayerPrefKey = "AssetViewerLastUsedSkyboxId";
  
  /// <summary>
  /// Template copied into a new material each time a skybox is applied.
  /// </summary>
  public Material cubemapMaterial;
  
  /// <summary>
  /// Null entries are allowed and mean the skybox is turned off.
  /// </summary>
  public Cubemap[] skyboxes;
  
  public GameObject[] lightRigs;

  /// <summary>
  /// Defaults of 1 are replaced in Start by the stored ids, wrapped into the array ranges.
  /// </summary>
  private int _currentSkyboxId = 1;
  
  private int _currentLightRigId = 1;
  
  /// <summary>
  /// -1 means nothing is loaded, so any published version differs and triggers a download.
  /// </summary>
  private int _currentAssetVersion = -1;
  
  private string _baseUrl = String.Empty;
  
  private string _currentNamespace = String.Empty;
  
  private static readonly float pollVersionDelay = 2.5f;

  #endregion

  public string CurrentNamespace
  {
    get { return _currentNamespace; }
    
    set
    {
      // Only a real change saves the value and restarts polling.
      if(_currentNamespace != value)
      {
        _currentNamespace = value;
        OnCurrentNamespaceChanged();
      }
    }
  }
  
  /// <summary>
  /// True when the last version-file request returned without error.
  /// </summary>
  public bool ValidUrl
  {
    get; private set;
  }
  
  public GameObject AssetInstance
  {
    get; private set;
  }
  
  public GameObject ActiveLightRig
  {
    get; private set;
  }
  
  public Cubemap CurrentSkybox
  {
    // The id stays in range because every assignment wraps it with the array length.
    get { return skyboxes[_currentSkyboxId]; }
  }
  
  public GameObject CurrentLightRig
  {
    get { return lightRigs[_currentLightRigId]; }
  }
  
  public void ToggleSkybox()
  {
    // Cycles through all entries: with three skyboxes, id 2 wraps to 0.
    _currentSkyboxId = (_currentSkyboxId + 1) % skyboxes.Length;
    ApplySkybox();
  }
  
  public void ToggleLightRig()
  {
    _currentLightRigId = (_currentLightRigId + 1) % lightRigs.Length;
    ApplyLightRig();
  }
  
  #region Unity overrides
  
  void Start()
  {
    OptionsManager options = RalveRen.Instance.GetOptionsManager();
    CurrentNamespace = options.GetStringSlow(namespacePlayerPrefKey, RalveRen.Instance.GetGlobalConfig().assetViewerUploadNamespace);
	
	// The stored id is wrapped by the array length, so a stored 4 with three skyboxes selects 1.
	_currentSkyboxId = options.GetIntSlow(skyboxPlayerPrefKey, 1) % skyboxes.Length;
    ApplySkybox();
    
    _currentLightRigId = options.GetIntSlow(lightRigPlayerPrefKey, 1) % lightRigs.Length;
    ApplyLightRig();
  }
  
  private float _pollVersionTicker = 0.0f;
  private bool _isLoading = false;
  
  void Update()
  {
    // If we're not currently loading the asset, and we have a valid namespace,
    // check over time if there's a new version released
    if(!_isLoading && _currentNamespace != String.Empty)
    {
      _pollVersionTicker += Time.deltaTime;
      if(_pollVersionTicker > pollVersionDelay)
      {
        // Started by name so OnCurrentNamespaceChanged can stop it with StopCoroutine by the same
        // name.
        StartCoroutine("PollAssetVersion");
        _pollVersionTicker = 0.0f;
      }
    }
  }
  
  #endregion
  #region Asset Download
  
  private void OnCurrentNamespaceChanged()
  {
    RalveRen app = RalveRen.Instance;
    OptionsManager options = app.GetOptionsManager();
    options.SetStringSlow(namespacePlayerPrefKey, _currentNamespace);
    GlobalConfigManager globalConfig = app.GetGlobalConfig();
    // All version and bundle URLs are built from this base, so it must be set before polling
    // restarts.
    _baseUrl = FileUtils.MakeFilePath(globalConfig.assetViewerDownloadBaseURL, _currentNamespace);
    
    StopCoroutine("PollAssetVersion");
    // Clearing the version forces the restarted poll to download whatever the new namespace
    // publishes.
    _currentAssetVersion = -1;
    StartCoroutine("PollAssetVersion");
  }
  
  // This code relies heavily on Unity's http caching and WWW wrapper. Reading resources at specific
  // paths mean they are cached and therefore rewritten when alongside a new version
  private IEnumerator PollAssetVersion()
  {
    _isLoading = true;
    
    // First, check the timestamp
    string metaUrl = FileUtils.MakeFilePath(_baseUrl, assetViewerFilename + ".txt?t=" + System.DateTime.Now.Ticks);
    LoggingManager.Log("Checking config at URL: " + metaUrl);
    WWW wwwMeta = new WWW(metaUrl);
    yield return wwwMeta;
    
    if(wwwMeta.error != null)
    {
      LoggingManager.Log("AssetViewer cannot find an asset json at the specified namespace " + _currentNamespace);
      ValidUrl = false;
    }
    else
    {
      ValidUrl = true;
      Json.Value assetConfig = Json.Parser.Parse(wwwMeta.text);
      // The version file must be JSON with an integer "version" field.
      int assetVersion = assetConfig["version"].AsInt;
      
      LoggingManager.Log("Version compare: " + assetVersion + " (available) : " + _currentAssetVersion + " (current)");
      if(assetVersion != _currentAssetVersion)
      {
        if(_previousAssetBundle != null)
        {
          // Unloading with true also releases the assets loaded from the previous bundle before
          // the new one is fetched.
          _previousAssetBundle.Unload(true);
          _previousAssetBundle = null;
        }
        
        string assetUrl = FileUtils.MakeFilePath(_baseUrl, assetViewerFilename);
        // The version is the cache key, so a version already downloaded is served from the local
        // cache and a new one is downloaded.
        using(WWW wwwAsset = WWW.LoadFromCacheOrDownload(assetUrl, assetVersion))
        {
          yield return wwwAsset;
          
          if(wwwAsset.error != null)
          {
            Debug.LogError("WWW asset download had an error: " + wwwAsset.error);
          }
          else
          {
            GameObject prefab = wwwAsset.assetBundle.mainAsset as GameObject;
            if(prefab == null)
            {
              Debug.LogError("Prefab extracted from assetviewer assetbundle was null");
            }
            else
            {
			  // The previous instance's rotation is carried over so the user's spin survives a
			  // reload, while position is recentred.
			  Quaternion previousRotation = Quaternion.identity;
              if(AssetInstance != null)
              {
                previousRotation = AssetInstance.transform.rotation;
                Destroy(AssetInstance);
              }
              
              AssetInstance = SpawnAndCenterPrefab(prefab);
			  AssetInstance.transform.rotation = previousRotation;
              // The version is recorded only after a successful spawn, so a failed download or
              // empty prefab is retried on the next poll.
              _currentAssetVersion = assetVersion;
            }
            
            // The bundle is kept even when its prefab is null, so the next version change still
            // unloads it.
            _previousAssetBundle = wwwAsset.assetBundle;
          }
        }
      }
    }
    
    _isLoading = false;
  }
  
  #endregion
  #region Private helpers
  
  private AssetBundle _previousAssetBundle;
  
  /// <summary>
  /// Spawns the prefab at the origin and shifts it so the combined centre of its meshes lands on
  /// the origin. The bounds start as a zero-size box at the origin, so the origin is always inside
  /// them. Each mesh's bounds are offset only by its transform's local position. Example: one mesh
  /// with centre (0, 1, 0) and extents 1 under a child at (2, 0, 0) spans (1, 0, -1) to (3, 2, 1);
  /// with the origin included the centre is (1.5, 1, 0), so the instance is placed at (-1.5, -1,
  /// 0).
  /// </summary>
  private GameObject SpawnAndCenterPrefab(GameObject prefab)
  {
    GameObject instance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
    
    Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
    MeshFilter[] meshFilters = instance.GetComponentsInChildren<MeshFilter>();
    foreach(MeshFilter meshFilter in meshFilters)
    {
      Bounds meshBounds = meshFilter.sharedMesh.bounds;
      meshBounds.center += meshFilter.transform.localPosition;
      bounds.Encapsulate(meshBounds);
    }
    
    SkinnedMeshRenderer[] smRenderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>();
    foreach(SkinnedMeshRenderer smRenderer in smRenderers)
    {
      Bounds meshBounds = smRenderer.sharedMesh.bounds;
      meshBounds.center += smRenderer.transform.localPosition;
      bounds.Encapsulate(meshBounds);
    }
    
    // Stored so ResetAssetTransform can return the asset to this centred position.
    _assetInitialPosition = Vector3.zero - bounds.center;
    instance.transform.position = _assetInitialPosition;
    return instance;
  }
  
  private Vector3 _assetInitialPosition = Vector3.zero;
  
  private void ApplySkybox()
  {
    RalveRen app = RalveRen.Instance;
    OptionsManager options = app.GetOptionsManager();
    options.SetIntSlow(skyboxPlayerPrefKey, _currentSkyboxId);
    
    Skybox skyboxComponent = mainCamera.GetComponent<Skybox>();
    Cubemap skyboxTexture = skyboxes[_currentSkyboxId];
    if(skyboxTexture == null)
    {
      // Passing in null material will disabled skybox rendering entirely
      // so reset it to null in that case
      skyboxComponent.material = null;
    }
    else
    {
      // A fresh copy of the template carries this skybox's cubemap in its "_Tex" slot.
      skyboxComponent.material = new Material(cubemapMaterial);
      skyboxComponent.material.SetTexture("_Tex", skyboxTexture);
    }
  }
  
  private void ApplyLightRig()
  {
  	RalveRen app = RalveRen.Instance;
    OptionsManager options = app.GetOptionsManager();
    options.SetIntSlow(lightRigPlayerPrefKey, _currentLightRigId);

    // The old rig's rotation is reused so a rig turned by the controller keeps its orientation
    // after switching.
    Quaternion prevRot = Quaternion.identity;
  	if(ActiveLightRig != null)
	{
	  prevRot = ActiveLightRig.transform.rotation;
      Destroy(ActiveLightRig);
    }
    
    GameObject prefab = lightRigs[_currentLightRigId];
    // The rig is spawned at the origin; prefab entries are assumed non-null here, unlike skyboxes.
    ActiveLightRig = Instantiate(prefab, Vector3.zero, prevRot) as GameObject;
  }
  
  public void ResetAssetTransform()
  {
    // Restores the centred position from the last spawn and clears all rotation.
    if(AssetInstance != null)
	{
      AssetInstance.transform.rotation = Quaternion.identity;
      AssetInstance.transform.position = _assetInitialPosition;
    }
  }
  
  #endregion
}
