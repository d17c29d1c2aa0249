/*
 * Registers this object with the ShadowMapper on each camera that is about to render it, the first
 * time that camera does so, and unregisters from all of them on destroy. OnWillRenderObject caches
 * one entry per camera, storing null when the camera has no ShadowMapper, so each camera is
 * checked only once. WorldSpaceBounds maps the cached local box through the transform.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(Renderer))]
public class ShadowCaster : MonoBehaviour
{
    private Renderer[] _renderers;
    private Bounds _localAabb;
    private Dictionary<Camera, ShadowMapper> _cameras = new Dictionary<Camera, ShadowMapper>();
    
    public void OnWillRenderObject() {
        Camera current = Camera.current;
        ShadowMapper shadowMapper = null;

        if (!_cameras.TryGetValue(current, out shadowMapper)) {

            shadowMapper = current.gameObject.GetComponent<ShadowMapper>();

            if (shadowMapper != null) {
                if (_renderers == null) {
                    _renderers = GetComponentsInChildren<Renderer>();
                    // The local bounds are filled only here, together with the renderers, when the
                    // first camera that has a ShadowMapper sees this object.
                    MathHelper.CalculateLocalAABB(_renderers, ref _localAabb);
                }
                shadowMapper.RegisterShadowCaster(this);
            }

            _cameras.Add(current, shadowMapper);
        }
    }

    public void OnDestroy() {
        foreach(KeyValuePair<Camera, ShadowMapper> kvp in _cameras)
        {
            ShadowMapper shadowMapper = kvp.Value;
            if (shadowMapper != null)
            {
                // Entries cached as null are skipped, so only mappers that actually registered
                // this caster are asked to remove it.
                shadowMapper.RemoveShadowCaster(this);
            }
        }
        _cameras.Clear();
    }

    public Renderer[] Renderers
    {
        get
        {
            if (_renderers == null)
            {
                _renderers = GetComponentsInChildren<Renderer>();
            }

            return _renderers;
        }
    }

    public Bounds WorldSpaceBounds {
        get {
            Vector3 world_center = gameObject.transform.TransformPoint(_localAabb.center);
            Vector3 world_size = gameObject.transform.TransformVector(_localAabb.size);
            return new Bounds(world_center, world_size);
        }
    }
}
