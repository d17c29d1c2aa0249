/*
 * Loads a named prefab that carries a MaterialOverride, applies its rules to this object's
 * renderers, and can spawn VFX from a VFXSocketSpawner on that prefab. SetupMaterialOverrides
 * starts a load only when the object is neither set up nor already loading.
 * MaterialOverrideAssetLoaded keeps a cloned handle, applies the overrides and marks the object as
 * set up. OnDestroy releases that handle and destroys every material registered through
 * LinkNewMaterial.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialOverrideLink : MonoBehaviour
{
    public string materialOverridePrefabName;

    private List<Material> _createdMaterials;
    /// <summary>
    /// Chooses between async and sync loading; the sync path calls the load callback before
    /// SetupMaterialOverrides returns.
    /// </summary>
    private bool loadAsync = true;
    private bool _isSetup;
    private bool _isLoading;
    private bool _alsoLoadVFX;
    
    private AssetHandle<GameObject> _materialOverrideHandle;

    public bool IsSetup
    {
        get { return _isSetup; }
    }

    public void LinkNewMaterial(Material newMaterial)
    {
        if (_createdMaterials == null)
        {
            _createdMaterials = new List<Material>();
        }
        
        _createdMaterials.Add(newMaterial);
    }

    /// <summary>
    /// The VFX flag is stored even when a load is already running, so a pending load uses the value
    /// from the latest call. Each time a load starts, every GenericPrefabLoader in the children
    /// gets setupMaterialOverrides set.
    /// </summary>
    public void SetupMaterialOverrides(AssetManager assetManager, bool AlsoLoadVFX)
    {
        _alsoLoadVFX = AlsoLoadVFX;

        if (!_isSetup && !_isLoading)
        {
            _isLoading = true;
            if (loadAsync)
            {
                assetManager.LoadAssetAsync<GameObject>(materialOverridePrefabName, MaterialOverrideAssetLoaded);
            }
            else
            {
                AssetHandle<GameObject> handle = assetManager.LoadAssetSync<GameObject>(materialOverridePrefabName);
                MaterialOverrideAssetLoaded(handle, null);
            }
            
            GenericPrefabLoader[] prefabLoaders = gameObject.GetComponentsInChildren<GenericPrefabLoader>();

            for (int i = 0; i < prefabLoaders.Length; i++)
            {
                prefabLoaders[i].setupMaterialOverrides = true;
            }
        }
    }
    
    /// <summary>
    /// Spawns VFX only when the loaded prefab has a VFXSocketSpawner.
    /// </summary>
    public void SetupVFX()
    {
        DebugUtils.Assert(_isSetup, "Attempt to setup VFX when the material override link is not setup");
        
        if (_materialOverrideHandle != null && _materialOverrideHandle.asset != null)
        {
            VFXSocketSpawner spawner = _materialOverrideHandle.asset.GetComponent<VFXSocketSpawner>();
    
            if (spawner)
            {
                VFXSocketSpawner.SpawnVFX(gameObject, spawner);
            }
        }
    }

    /// <summary>
    /// Destroys every registered material, which includes override materials placed by Replace.
    /// </summary>
    protected void OnDestroy()
    {
        if (_materialOverrideHandle != null)
        {
            _materialOverrideHandle.Release();
            _materialOverrideHandle = null;
        }
        
        if (_createdMaterials != null)
        {
            for (int i = 0, l = _createdMaterials.Count; i < l; i++)
            {
                Destroy(_createdMaterials[i]);
            }
            
            _createdMaterials.Clear();
            _createdMaterials = null;
        }
    }

    private void MaterialOverrideAssetLoaded(AssetHandle<GameObject> handle, System.Object param)
    {
        // Loading is cleared first, so after a failed load SetupMaterialOverrides can start a new
        // one.
        _isLoading = false;
        
        if (handle == null || handle.asset == null)
        {
            _isSetup = false;
            return;
        }
    
        // A component destroyed while loading keeps no handle, as OnDestroy has already run.
        if (this == null)
        {
            return;
        }
    
        _isSetup = true;
    
        // This cloned handle is the one released in OnDestroy.
        _materialOverrideHandle = handle.Clone();
        MaterialOverride asset = _materialOverrideHandle.asset.GetComponent<MaterialOverride>();
    
        MaterialOverride.ApplyOverrides(this, asset);
    
        if (_alsoLoadVFX)
        {
            SetupVFX();
        }
    }
}
