/*
 * Loads one prefab by name once the app's asset manager is set up, and attaches an instance under
 * this object. Update issues a single async request. OnLoaded instantiates the result with an
 * identity local transform and can set up material overrides. OnDestroy releases the kept handle.
 */
using UnityEngine;

public class GenericPrefabLoader : MonoBehaviour
{
    public string prefabName;

    public bool setupMaterialOverrides;

    private AssetHandle<GameObject> _handle;
    private bool _isAvailable;

    bool _isLoaded;

    // Use this for initialization
    protected void Start()
    {

    }

    private void Update()
    {
        if (!_isLoaded)
        {

            if( RalveRen.Instance != null && RalveRen.Instance.GetAssetManager().IsSetup )
            {
                if (!string.IsNullOrEmpty(prefabName))
                {
                    _isAvailable = true;
                    RalveRen.Instance.GetAssetManager().LoadAssetAsync<GameObject>(prefabName, OnLoaded);
                }

                // This is set even when prefabName is empty, so no request is made if a name is
                // assigned later.
                _isLoaded = true;
            }
            
        }
    }

    private void OnLoaded(AssetHandle<GameObject> handle, object param)
    {
        // If OnDestroy has already cleared _isAvailable, or the asset is null, the handle is
        // released instead of kept.
        if (_isAvailable && handle.asset != null)
        {
            _handle = handle;
            GameObject gameObj = GameObject.Instantiate(_handle.asset);
            Transform gameObjTrans = gameObj.transform;
            gameObjTrans.parent = transform;
            gameObjTrans.localPosition = Vector3.zero;
            gameObjTrans.localScale = Vector3.one;
            gameObjTrans.localRotation = Quaternion.identity;

            if (setupMaterialOverrides)
            {

                // This search runs after parenting, so links inside the new instance are found
                // along with any already under this object.
                MaterialOverrideLink[] links = base.gameObject.GetComponentsInChildren<MaterialOverrideLink>();
                if (links != null)
                {
                    for (int i = 0; i < links.Length; ++i)
                    {
                        MaterialOverrideLink link = links[i];
                        link.SetupMaterialOverrides(RalveRen.Instance.GetAssetManager(), false);
                    }
                }
            }
        }
        else
        {
            handle.Release();
        }
    }

    protected void OnDestroy()
    {
        _isAvailable = false;
        if (_handle != null)
        {
            _handle.Release();
            _handle = null;
        }
    }

}
