/*
 * Claims one of ShadowSlotManager's limited shadow slots for an object and draws a flat shadow
 * plane textured with that slot's render texture. A slot is acquired in one of three ways. With
 * aquireOnEnable it is taken on enable. With aquireOnVisible it is taken while the pivot is in the
 * main camera's viewport or the renderer becomes visible. With neither flag it is taken when
 * SetupShadowSlot is called. Release mirrors these triggers and also runs on destroy. Each
 * LateUpdate the manager reads Renderers, IsVisible, the size values and shadowLightDirection,
 * then calls RenderShadowMesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadowSlot : MonoBehaviour {
    public bool aquireOnEnable;
    public bool aquireOnVisible;

    [HideInInspector] public bool useFirstRT;
    [HideInInspector] public bool isFirstRender = false;

    public float shadowSize {
        get {
            // This is the length of the bounds' full diagonal. For example, bounds of size (2, 2,
            // 1) give 3, and shadowExtents is then 1.5.
            return _shadowAreaSize.size.magnitude;
        }
    }
    public float shadowExtents {
        get {
            return _shadowAreaSize.extents.magnitude;
        }
    }

    private Renderer[] _renderers;
    private int[] _layers;
    private Bounds _shadowAreaSize;
    /// <summary>
    /// Defaults to normalised (50, -30, 0), about (0.857, -0.514, 0), which points downward and
    /// along +X.
    /// </summary>
    [HideInInspector] public Vector3 shadowLightDirection = Vector3.Normalize(new Vector3(50.0f, -30.0f, 0.0f));
    public Color shadowColor = Color.black;
    private Vector3 _planeOffset = Vector3.zero;
    private Quaternion _planeRot = Quaternion.identity;
    private Matrix4x4 _mat;
    private const float PlaneOffset = 0.0001f;
    private const float MaxPlaneOffset = 0.01f;
    private int _MainTex;
    private int _Color;

    public Renderer[] Renderers { get { return _renderers; } }
    public int[] Layers { get { return _layers; } }

    private bool _isOnScreen = true;
    private bool _hasActiveRenderers = true;
    private bool _shadowVisible = true;
    /// <summary>
    /// All three conditions must hold: the shadow has not been hidden through SetShadowVisible, at
    /// least one renderer is active (refreshed in Update), and the object is on screen. The
    /// on-screen flag changes only when aquireOnVisible is set.
    /// </summary>
    public bool IsVisible { get { return _shadowVisible && _hasActiveRenderers && _isOnScreen; } }


    private static float ShadowPlaneOffset = 0.0001f;
    private static readonly Vector3 MaxVector3 = new Vector3(1000.0f, 1000.0f, 1000.0f);
    private static readonly Vector3 MinVector3 = new Vector3(-1000.0f, -1000.0f, -1000.0f);

    public int slot { get; private set; }

    protected void Awake() {
        slot = ShadowSlotManager.InvalidShadowSlot;

        _MainTex = Shader.PropertyToID("_MainTex");
        _Color = Shader.PropertyToID("_Color");
    }

    protected void Start() {
        isFirstRender = true;
    }

    public void SetupShadowSlot() {
        if (!aquireOnEnable && !aquireOnVisible) {
            Aquire();
        }
    }

    public void SetShadowVisible(bool visible) {
        _shadowVisible = visible;
    }

    public void RenderShadowMesh(RenderTexture rt, Mesh shadowMesh, Material shadowRenderMaterial, MaterialPropertyBlock shadowPropertyBlock) {
        if (slot != ShadowSlotManager.InvalidShadowSlot) {
            Vector3 lightDir = shadowLightDirection;
            // The light direction is flattened onto the horizontal plane, so the shadow plane
            // turns only about the vertical axis.
            lightDir.y = 0.0f;
            lightDir.Normalize();

            _planeRot.SetLookRotation(lightDir, Vector3.up);
            // The plane is moved half the extents along the flattened light direction and raised
            // by this slot's small vertical offset. For example, extents of 1.5 shift it by 0.75.
            Vector3 pos = lightDir * shadowExtents * 0.5f + _planeOffset;
            float scale = shadowSize;

            // A Y scale of zero flattens the mesh into a square of side shadowSize. The manager
            // passes one shared property block to every slot, so colour and texture are set right
            // before each DrawMesh call.
            _mat = Matrix4x4.TRS(transform.position + pos, _planeRot, new Vector3(scale, 0, scale));
            shadowPropertyBlock.SetColor(_Color, shadowColor);
            shadowPropertyBlock.SetTexture(_MainTex, rt);
            Graphics.DrawMesh(shadowMesh, _mat, shadowRenderMaterial, 0, null, 0, shadowPropertyBlock, false, false);
        }
    }

    protected void Update() {
        _hasActiveRenderers = GetNumActiveRenderers() > 0;
    }

    protected void LateUpdate() {
        if (aquireOnVisible) {
            Camera cam = Camera.main;
            if (cam != null) {
                bool previousVisible = _isOnScreen;
                Vector3 vc = cam.WorldToViewportPoint(transform.position);
                // Only the transform's pivot is tested, and it must lie strictly inside the 0–1
                // viewport range on X and Y.
                _isOnScreen = vc.x > 0.0f && vc.x < 1.0f && vc.y > 0.0f && vc.y < 1.0f;
                // Acting only on transitions means the slot is not requested again on every frame
                // it stays on screen.
                if (!previousVisible && _isOnScreen) {
                    Aquire();
                }
                else if (previousVisible && !_isOnScreen) {
                    Release();
                }
            }
        }
    }

    private int GetNumActiveRenderers() {
        int numActiveRenderers = 0;
        if (_renderers != null) {
            for (int i = 0; i < _renderers.Length; i++) {
                Renderer rend = _renderers[i];
                // A renderer counts only if it is enabled and its GameObject is active in the
                // hierarchy.
                numActiveRenderers += (rend.enabled && rend.gameObject.activeInHierarchy) ? 1 : 0;
            }
        }
        return numActiveRenderers;
    }

    protected void OnDestroy() {
        Release();
    }

    protected void OnEnable() {
        if (aquireOnEnable) {
            Aquire();
        }
    }

    protected void OnDisable() {
        if (aquireOnEnable) {
            Release();
        }
    }

    /// <summary>
    /// With aquireOnVisible, both this callback and LateUpdate's viewport test drive acquisition.
    /// Repeated calls are harmless because Aquire and Release each check the current slot first.
    /// </summary>
    protected void OnBecameVisible() {
        if (aquireOnVisible) {
            Aquire();
        }
    }

    protected void OnBecameInvisible() {
        if (aquireOnVisible) {
            Release();
        }
    }

    private void UpdateBounds() {
        // Starts from an inverted box, with min at 1000 and max at -1000, so the first Encapsulate
        // collapses it onto that renderer's bounds. With no renderers the box stays inverted.
        _shadowAreaSize.SetMinMax(MaxVector3, MinVector3);
        if (_renderers != null) {
            for (int i = 0, n = _renderers.Length; i < n; ++i) {
                Renderer rend = _renderers[i];
                _shadowAreaSize.Encapsulate(rend.bounds);
            }
        }
    }

    /// <summary>
    /// Does nothing while a slot is held. Renderers, layers and bounds are rebuilt only when
    /// _renderers is null, which happens on the first acquire or after Release. Reaching Instance
    /// creates the manager if none exists. When the request fails, the manager has queued this
    /// component and later calls Aquire again. A ShadowConfig in the scene overrides the inspector
    /// shadowColor.
    /// </summary>
    public void Aquire() {
        if (slot == ShadowSlotManager.InvalidShadowSlot && ShadowSlotManager.Instance != null) {
            if (_renderers == null) {
                List<Renderer> renderers = new List<Renderer>();
                renderers.AddRange(gameObject.GetComponentsInChildren<MeshRenderer>());
                renderers.AddRange(gameObject.GetComponentsInChildren<SkinnedMeshRenderer>());
                _renderers = renderers.ToArray();

                // _layers holds the original layer of each renderer's GameObject, in the same
                // order as _renderers.
                _layers = new int[_renderers.Length];
                for (int i = 0; i < _renderers.Length; i++) {
                    _layers[i] = _renderers[i].gameObject.layer;
                }
                _shadowAreaSize = new Bounds();
                UpdateBounds();
            }

            slot = ShadowSlotManager.Instance.RequestSlot(this);
            if (slot != ShadowSlotManager.InvalidShadowSlot) {
                // The offset is shared by all slots and grows by 0.0001 with each successful
                // acquire, wrapping below 0.01. Shadow planes acquired one after another therefore
                // sit at slightly different heights: 0.0002, 0.0003, and so on.
                ShadowPlaneOffset = (ShadowPlaneOffset + PlaneOffset) % MaxPlaneOffset;
                _planeOffset = Vector3.up * ShadowPlaneOffset;
            }

            ShadowConfig shadowConfig = FindObjectOfType<ShadowConfig>();
            if (shadowConfig != null) {
                shadowColor = shadowConfig.shadowColor;
            }
        }
    }

    public void Release() {
        if (slot != ShadowSlotManager.InvalidShadowSlot) {
            // Uses DirectInstance, so releasing never creates a manager.
            if (ShadowSlotManager.DirectInstance != null) {
                ShadowSlotManager.DirectInstance.ReleaseSlot(this);
            }
            slot = ShadowSlotManager.InvalidShadowSlot;
            _planeOffset = Vector3.zero;
            // Clearing the renderers forces the next Aquire to collect renderers, layers and
            // bounds again.
            _renderers = null;
        }
    }
}
