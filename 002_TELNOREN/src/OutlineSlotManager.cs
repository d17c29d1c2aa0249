/*
 * Renders outlined objects into an off-screen texture for post effects. OutlineSlots register and
 * unregister themselves here. While any are registered, LateUpdate lazily creates a screen-sized
 * double-buffered texture and a disabled copy of this object's camera. For each slot it moves the
 * slot's renderers into the "Outline" layer, renders them with a replacement shader after setting
 * the global _RenderColor to the slot's colour, and restores their layers. The camera draws into
 * FrontBuffer after each Flip, while the RenderTexture property returns BackBuffer. Removing the
 * last slot, or destroying the manager, frees both the texture and the camera, and they are
 * recreated on next use.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class OutlineSlotManager : MonoBehaviour
{
    private static OutlineSlotManager _instance = null;

    private Shader _outlineShader;

    private int _layer;

    private int _renderColorLoc = -1;

    private DoubleBufferedRenderTexture _outlineRT;

    private Camera _mainCamera;
    private Camera _outlineCamera;

    private List<OutlineSlot> _outlineObjects = new List<OutlineSlot>();

    /// <summary>
    /// The first lookup result is cached. If no manager exists, this stays null, so callers check
    /// for null.
    /// </summary>
    public static OutlineSlotManager Instance
    {
        get
        {
            if (_instance == null)
            {
                OutlineSlotManager manager = FindObjectOfType<OutlineSlotManager>();
                _instance = manager;
            }
            return _instance;
        }
    }

    private void Initialize()
    {
        _renderColorLoc = Shader.PropertyToID("_RenderColor");

        _layer = LayerMask.NameToLayer("Outline");

        _outlineShader = Shader.Find("TELNOREN/Rendering/Write Color"); 

        _mainCamera = GetComponent<Camera>(); 

        GameObject go = new GameObject("OutlineCamera");
        _outlineCamera = go.AddComponent<Camera>();
        _outlineCamera.CopyFrom(_mainCamera);
        // Disabled so that it renders only through the explicit RenderWithShader calls.
        _outlineCamera.enabled = false; 
    }

    private void UpdateCamera()
    {
        // The camera is re-copied every frame so that it follows the main camera's transform and
        // settings, clear flags included.
        _outlineCamera.CopyFrom(_mainCamera);
        _outlineCamera.cullingMask = 1 << _layer;         _outlineRT.Flip();
        _outlineCamera.targetTexture = _outlineRT.FrontBuffer;
        _outlineCamera.enabled = false; 
    }

    public void LateUpdate()
    {
        if (!HasOutlineObjects())
        {
            return;
        }


        // The texture is sized from the screen when created and is not resized later in this
        // class.
        if (_outlineRT == null)
        {
            _outlineRT = new DoubleBufferedRenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.RGB565, string.Empty);
        }

        // Runs on first use, and again after CleanUp has destroyed the outline camera.
        if (_outlineCamera == null) Initialize();
        UpdateCamera();

        for (int i = 0; i < _outlineObjects.Count; i++)
        {
            // Only the first slot clears the target. Later slots draw over it, so every slot's
            // silhouette accumulates in one texture.
            if (i > 0)
            {
                _outlineCamera.clearFlags = CameraClearFlags.Nothing;
            }

            OutlineSlot objSlot = _outlineObjects[i];

            Renderer[] renderers = objSlot.Renderers;
            
            // Renderers stays null until the slot's Awake has run.
            if (renderers == null)
            {
                continue;
            }
            
            Shader.SetGlobalColor(_renderColorLoc, objSlot.outlineColor);

            // Indexed like renderers. Entries for null renderers are never read on restore.
            int[] prevLayers = new int[renderers.Length];
            for (int j = 0; j < renderers.Length; j++)
            {
                Renderer renderer = renderers[j];
                if (renderer == null)
                {
                    continue;
                }
                
                GameObject rendererObject = renderer.gameObject;

                // Moving renderers into the outline layer alone makes the culling mask pick just
                // this slot. Each renderer's current layer is saved here and restored after rendering.
                prevLayers[j] = rendererObject.layer;
                rendererObject.layer = _layer;
            }

            _outlineCamera.RenderWithShader(_outlineShader, String.Empty); 

            for (int j = 0; j < renderers.Length; j++)
            {
                Renderer renderer = renderers[j];
                if (renderer == null)
                {
                    continue;
                }
                
                GameObject rendererObject = renderer.gameObject;

                rendererObject.layer = prevLayers[j];
            }
        }
        // Resets the clear flags that the loop changed to Nothing.
        _outlineCamera.clearFlags = CameraClearFlags.Skybox;
    }

    public bool HasOutlineObjects()
    {
        return _outlineObjects.Count > 0;
    }

    public void AddOutlineSlot(OutlineSlot obj)
    {
        // Duplicates are ignored, so OnEnable and OnBecameVisible may both call this.
        if (!_outlineObjects.Contains(obj))
        {
            _outlineObjects.Add(obj);
        }
    }

    public void RemoveOutlineSlot(OutlineSlot obj)
    {
        if (_outlineObjects.Contains(obj))
        {
            _outlineObjects.Remove(obj);

            // Dropping to zero slots frees the texture and camera, and LateUpdate recreates them
            // when a slot returns.
            if (_outlineObjects.Count == 0)
            {
                CleanUp();
            }
        }
    }

    public RenderTexture RenderTexture
    {
        get
        {
            // _outlineRT is null before the first LateUpdate with registered slots and after
            // CleanUp.
            return _outlineRT.BackBuffer;
        }
    }

    private void OnDestroy()
    {
        CleanUp();
    }

    private void CleanUp()
    {
        if (_outlineRT != null)
        {
            _outlineRT.Release();
            _outlineRT = null;
        }
        if (_outlineCamera != null)
        {
            // Destroys the whole GameObject created in Initialize, not only the Camera component.
            DestroyObject(_outlineCamera.gameObject);
            _outlineCamera = null;
        }
    }
}
