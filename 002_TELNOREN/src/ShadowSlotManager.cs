/*
 * Owns a fixed pool of shadow slots, each backed by two small render textures, and renders a
 * shadow image once per frame for every active ShadowSlot. Instance creates the manager from a
 * Resources prefab on demand, while DirectInstance only returns the existing one. RequestSlot
 * hands out free indices or queues the requester, ReleaseSlot returns indices, and LateUpdate
 * activates one queued requester per frame. For each visible slot, LateUpdate moves the slot's
 * renderers to the "Water" layer, renders them orthographically with a replacement shader, and
 * blurs the result into one of the slot's textures. It then restores the layers and has the slot
 * draw its plane using the other texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ShadowSlotManager : MonoBehaviour {

    public static readonly int InvalidShadowSlot = -1;
    public static readonly string shadowSlotManagerPrefab = "Prefabs/ShadowSlotManager";

    private static readonly Vector3 Up = Vector3.up;

    private static ShadowSlotManager _instance;
    /// <summary>
    /// When nothing is cached, any manager already in the scene is destroyed and a new one is
    /// instantiated from the prefab and set up at once. The returned manager therefore always comes
    /// from that prefab. Destroy takes effect at the end of the frame, so the old object exists
    /// briefly.
    /// </summary>
    public static ShadowSlotManager Instance {
        get {
            if (_instance == null) {
                ShadowSlotManager existing = FindObjectOfType<ShadowSlotManager>();
                if (existing != null) {
                    Destroy(existing.gameObject);
                }
                var obj = Resources.Load(shadowSlotManagerPrefab);
                GameObject go = Instantiate(obj) as GameObject;
                _instance = go.GetComponent<ShadowSlotManager>();
                _instance.Setup();
            }
            return _instance;
        }
    }

    public static ShadowSlotManager DirectInstance {
        get {
            return _instance;
        }
    }


    public Mesh ShadowMesh { get { return _shadowPlaneMesh; } }
    public Material ShadowRenderMaterial { get { return _shadowRenderPlaneMaterial; } }

    public bool testShowShadowTextures;

    public Shader shadowRenderSingleColorShader;
    public Shader shadowRenderPlaneShader;
    public Shader blurShader;

    /// <summary>
    /// Read by Initialize, so it must be set before the first Initialize call. 16 slots allocate 32
    /// textures.
    /// </summary>
    public int numShadowSlots = 16;
    public int shadowTextureWidth = 96;
    public int shadowTextureHeight = 96;

    public Camera shadowCamera;
    public Light shadowLight;

    private MaterialPropertyBlock _shadowProperyBlock;
    private Material _shadowRenderSingleColorMaterial;
    private Material _shadowRenderPlaneMaterial;
    private Material _blurMaterial;
    private Mesh _shadowPlaneMesh;
    private bool _initialized = false;
    private CommandBuffer _cmdBuffer;

    /// <summary>
    /// Used as a stack: RequestSlot takes the last entry and ReleaseSlot appends. With 16 fresh
    /// slots, the first request receives index 15.
    /// </summary>
    private List<int> _freeSlots = new List<int>();
    private List<int> _usedSlots = new List<int>();
    /// <summary>
    /// Slot index i owns textures i and i + numShadowSlots. For example, slot 3 of 16 uses textures
    /// 3 and 19.
    /// </summary>
    private List<RenderTexture> _renderTextures = new List<RenderTexture>();
    private List<ShadowSlot> _slotData = new List<ShadowSlot>();
    /// <summary>
    /// Holds components that asked while no slot was free. LateUpdate retries the most recently
    /// queued one first, at most one per frame.
    /// </summary>
    private List<ShadowSlot> _slotQueue = new List<ShadowSlot>();

    /// <summary>
    /// Set in Start to the "Water" layer. The shadow camera renders only this layer.
    /// </summary>
    private int _layer = -1;


    /// <summary>
    /// Instance calls this before Start, so slots already exist for requests made in the same
    /// frame. Start and LateUpdate then skip initialisation because of _initialized.
    /// </summary>
    protected void Setup() {
        Initialize();
    }

    /// <summary>
    /// Creates the property block, the command buffer and 2 × numShadowSlots textures without a
    /// depth buffer. It also fills _freeSlots with 0 to numShadowSlots − 1.
    /// </summary>
    protected void Initialize() {
        _shadowProperyBlock = new MaterialPropertyBlock();
        _cmdBuffer = new CommandBuffer();

        _freeSlots.Capacity = numShadowSlots;
        _renderTextures.Capacity = numShadowSlots * 2;

        // Picks the first format in this list that the device supports, trying one-channel formats
        // first. Default is kept if none is supported.
        RenderTextureFormat rtFormat = RenderTextureFormat.Default;
        if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8)) {
            rtFormat = RenderTextureFormat.R8;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RHalf)) {
            rtFormat = RenderTextureFormat.RHalf;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat)) {
            rtFormat = RenderTextureFormat.RFloat;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RInt)) {
            rtFormat = RenderTextureFormat.RInt;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGHalf)) {
            rtFormat = RenderTextureFormat.RGHalf;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGFloat)) {
            rtFormat = RenderTextureFormat.RGFloat;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGInt)) {
            rtFormat = RenderTextureFormat.RGInt;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565)) {
            rtFormat = RenderTextureFormat.RGB565;
        }

        // Only indices from this first half are ever put into _freeSlots. The second loop adds the
        // partner textures.
        for (int i = 0; i < numShadowSlots; ++i) {
            _renderTextures.Add(new RenderTexture(shadowTextureWidth, shadowTextureHeight, 0, rtFormat));
            _freeSlots.Add(i);
        }
        for (int i = 0; i < numShadowSlots; ++i) {
            _renderTextures.Add(new RenderTexture(shadowTextureWidth, shadowTextureHeight, 0, rtFormat));
        }

        _usedSlots.Capacity = numShadowSlots;
        _slotData.Capacity = numShadowSlots;

        _initialized = true;
    }

    /// <summary>
    /// Destroys the materials, mesh, textures and command buffer created by Initialize and Start,
    /// and empties the queue.
    /// </summary>
    protected void Teardown() {
        if (_shadowProperyBlock != null) {
            _shadowProperyBlock.Clear();
            _shadowProperyBlock = null;
        }

        if (_cmdBuffer != null) {
            _cmdBuffer.Release();
            _cmdBuffer = null;
        }

        if (_shadowPlaneMesh != null) {
            Destroy(_shadowPlaneMesh);
            _shadowPlaneMesh = null;
        }

        if (_shadowRenderSingleColorMaterial != null) {
            Destroy(_shadowRenderSingleColorMaterial);
            _shadowRenderSingleColorMaterial = null;
        }

        if (_shadowRenderPlaneMaterial != null) {
            Destroy(_shadowRenderPlaneMaterial);
            _shadowRenderPlaneMaterial = null;
        }

        if (_blurMaterial != null) {
            Destroy(_blurMaterial);
            _blurMaterial = null;
        }

        for (int i = 0, n = _renderTextures.Count; i < n; ++i) {
            RenderTexture rt = _renderTextures[i];
            Destroy(rt);
        }
        _renderTextures.Clear();

        _slotQueue.Clear();

        _initialized = false;
    }

    private void OnDestroy() {
        Teardown();

        // Clears the static reference only when it points to this object. A duplicate destroyed by
        // Instance therefore leaves the new manager registered.
        if (_instance == this) {
            _instance = null;
        }
    }

    private void Start() {
        if (!_initialized) {
            Initialize();
        }

        // HideAndDontSave keeps these runtime materials out of the hierarchy and out of saved
        // scenes.
        _shadowRenderSingleColorMaterial = new Material(shadowRenderSingleColorShader) { hideFlags = HideFlags.HideAndDontSave | HideFlags.DontSave };
        _shadowRenderPlaneMaterial = new Material(shadowRenderPlaneShader) { hideFlags = HideFlags.HideAndDontSave | HideFlags.DontSave };
        _blurMaterial = new Material(blurShader) { hideFlags = HideFlags.HideAndDontSave | HideFlags.DontSave };

        _layer = LayerMask.NameToLayer("Water");

        // The camera is disabled so it renders only when Render is called explicitly. Its per-slot
        // projection and clip planes are overwritten in LateUpdate.
        shadowCamera.enabled = false;
        shadowCamera.orthographic = true;
        shadowCamera.orthographicSize = 1.0f;
        shadowCamera.nearClipPlane = 0.1f;
        shadowCamera.farClipPlane = 5.0f;
        shadowCamera.clearFlags = CameraClearFlags.SolidColor;
        // The camera sees only the Water layer. An empty tag passed to SetReplacementShader draws
        // every object with the single-colour shader.
        shadowCamera.cullingMask = 1 << _layer;
        shadowCamera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        shadowCamera.useOcclusionCulling = false;
        shadowCamera.depthTextureMode = DepthTextureMode.None;
        shadowCamera.renderingPath = RenderingPath.VertexLit;
        shadowCamera.clearStencilAfterLightingPass = false;
        shadowCamera.SetReplacementShader(shadowRenderSingleColorShader, string.Empty);

        // The rectangle runs U from 1 to 0 while V runs from 0 to 1.
        Rect uv = new Rect();
        uv.xMin = 1;
        uv.yMin = 0;
        uv.xMax = 0;
        uv.yMax = 1;
        float scale = 1.0f;
        GenerateMesh.Plane(ref _shadowPlaneMesh, Vector3.zero, scale, scale, 1, 1, Vector3.up, false, 90.0f, uv);
        // Two corners get opaque white and two get white at alpha 0.25, passed to SetPlaneColor in
        // that order.
        Color32 bottomColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        Color32 topColor = new Color(1.0f, 1.0f, 1.0f, 0.25f);
        GenerateMesh.SetPlaneColor(_shadowPlaneMesh, 1, 1, bottomColor, bottomColor, topColor, topColor);
    }

    private void LateUpdate() {
        if (!_initialized) {
            Initialize();
        }

        // Returns early when no slot is in use and nothing is queued.
        if (_slotData.Count == 0 && _slotQueue.Count == 0) return;

        // Activate any queued slots if we have slots available
        if ((_freeSlots.Count > 0) && (_slotQueue.Count > 0)) {
            // Takes the newest queued entry. Its Aquire calls RequestSlot, which succeeds because
            // a slot is free.
            int queuedIndex = _slotQueue.Count - 1;
            ShadowSlot ss = _slotQueue[queuedIndex];
            _slotQueue.RemoveAt(queuedIndex);
            ss.Aquire();
        }

        for (int i = 0, n = _slotData.Count; i < n; ++i) {
            ShadowSlot slot = _slotData[i];
            if (slot == null) {
                // Destroyed slots compare equal to null and are dropped. Stepping i and n back
                // keeps the next entry from being skipped.
                _slotData.RemoveAt(i);
                i--;
                n--;
                continue;
            }

            if (!slot.IsVisible) {
                continue;
            }

            Renderer[] renderers = slot.Renderers;
            if (renderers == null) {
                continue;
            }
            int[] layers = new int[renderers.Length];

            int numActive = 0;
            for (int j = 0, m = renderers.Length; j < m; j++) {
                Renderer renderer = renderers[j];
                if (renderer == null) {
                    continue;
                }

                GameObject obj = renderer.gameObject;
                // This counts activeSelf, unlike ShadowSlot's own count, which checks
                // activeInHierarchy.
                numActive += obj.activeSelf ? 1 : 0;

                // Each renderer's current layer is saved here and restored after the render
                // below; when nothing is active they are restored before the render is skipped.
                layers[j] = obj.layer;
                obj.layer = _layer;
            }
            if (numActive == 0) {
                for (int j = 0, m = renderers.Length; j < m; j++) {
                    if (renderers[j] != null) {
                        renderers[j].gameObject.layer = layers[j];
                    }
                }
                continue;
            }

            // position and size the shadow camera
            Vector3 shadowCenter = slot.transform.position;
            // The slot's centre, light direction and sizes are read fresh on every frame.
            Vector3 shadowDir = slot.shadowLightDirection;
            float shadowSize = slot.shadowSize;
            float shadowExtents = slot.shadowExtents;
            shadowCamera.aspect = 1.0f;
            shadowCamera.nearClipPlane = 0.1f;
            shadowCamera.farClipPlane = shadowSize;
            shadowCamera.orthographicSize = shadowExtents;
            // The camera sits shadowExtents back along the light direction and looks at the slot.
            // For example, extents of 1.5 with the default direction place it at about (-1.29,
            // 0.77, 0) from the centre.
            shadowCamera.transform.position = shadowCenter + -shadowDir * shadowExtents;
            shadowCamera.transform.LookAt(shadowCenter, Up);

            float left = -shadowExtents;
            float right = shadowExtents;
            float top = shadowExtents * 1.5f;
            float bottom = shadowExtents * -0.5f;
            // This projection replaces orthographicSize. It spans ±extents horizontally but runs
            // from -0.5 to +1.5 extents vertically, which raises the view by half its height. The
            // far plane equals shadowSize, twice the camera's distance. With extents of 1.5,
            // bottom is -0.75, top is 2.25 and far is 3.
            shadowCamera.projectionMatrix = Matrix4x4.Ortho(left, right, bottom, top, 0.1f, shadowSize);

            // render capture the shadow
            RenderTexture theFirstRenderTexture = _renderTextures[slot.useFirstRT ? slot.slot : slot.slot + numShadowSlots];
            RenderTexture theSecondRenderTexture = _renderTextures[slot.useFirstRT ? slot.slot + numShadowSlots : slot.slot];
            slot.useFirstRT = !slot.useFirstRT;

            int rtWidth = theFirstRenderTexture.width;
            int rtHeight = theFirstRenderTexture.height;
            RenderTextureFormat rtFormat = theFirstRenderTexture.format;

            // The capture goes into a temporary texture of matching size and format. Blur pass 0
            // then writes a second temporary, and pass 1 writes the slot's texture. Both
            // temporaries are returned right afterwards.
            RenderTexture temp1 = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, rtFormat);
            temp1.DiscardContents();

            shadowCamera.targetTexture = temp1;
            shadowCamera.Render();
            shadowCamera.targetTexture = null;

            RenderTexture temp2 = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, rtFormat);
            temp2.DiscardContents();
            theFirstRenderTexture.DiscardContents();
            Graphics.Blit(temp1, temp2, _blurMaterial, 0);
            Graphics.Blit(temp2, theFirstRenderTexture, _blurMaterial, 1);
            RenderTexture.ReleaseTemporary(temp2);
            RenderTexture.ReleaseTemporary(temp1);

            for (int j = 0, m = renderers.Length; j < m; j++) {
                Renderer renderer = renderers[j];
                if (renderer == null) {
                    continue;
                }
                GameObject obj = renderer.gameObject;
                obj.layer = layers[j];
            }

            // Drawn after the layers are restored, using the texture the blur did not write this
            // frame.
            slot.RenderShadowMesh(theSecondRenderTexture, _shadowPlaneMesh, _shadowRenderPlaneMaterial, _shadowProperyBlock);
        }
    }

    private Matrix4x4 LookAtRH(Vector3 eye, Vector3 at, Vector3 up) {
        Vector3 z = eye - at;
        z.Normalize();

        Vector3 x = Vector3.Cross(up, z);
        x.Normalize();

        Vector3 y = Vector3.Cross(z, x);

        Matrix4x4 matrix = new Matrix4x4();
        matrix.m00 = x.x;
        matrix.m10 = y.x;
        matrix.m20 = z.x;
        matrix.m30 = 0f;
        matrix.m01 = x.y;
        matrix.m11 = y.y;
        matrix.m21 = z.y;
        matrix.m31 = 0f;
        matrix.m02 = x.z;
        matrix.m12 = y.z;
        matrix.m22 = z.z;
        matrix.m32 = 0f;
        matrix.m03 = Vector3.Dot(x, eye);
        matrix.m13 = Vector3.Dot(y, eye);
        matrix.m23 = Vector3.Dot(z, eye);
        matrix.m33 = 1f;

        return matrix;
    }

    public void RenderShadowPlane(Vector3 pos, Quaternion rot, float s) {
    }

    /// <summary>
    /// Returns InvalidShadowSlot when this component is disabled, without queuing the requester. It
    /// also returns InvalidShadowSlot when the pool is empty, in which case the requester is queued
    /// for LateUpdate. Otherwise it pops an index, makes sure that index's first texture exists,
    /// and records the requester in _slotData so LateUpdate renders it.
    /// </summary>
    public int RequestSlot(ShadowSlot obj) {
        if (!enabled) {
            return InvalidShadowSlot;
        }

        if (_freeSlots.Count == 0) {
            _slotQueue.Add(obj);
            DebugUtils.Warn(false, "Ran out of shadow slots");
            return InvalidShadowSlot;
        }

        int index = _freeSlots[_freeSlots.Count - 1];
        _freeSlots.RemoveAt(_freeSlots.Count - 1);
        _usedSlots.Add(index);

        RenderTexture renderTex = _renderTextures[index];
        if (renderTex.IsCreated()) {
            renderTex.DiscardContents();
        }
        else {
            renderTex.Create();
        }

        _slotData.Add(obj);

        return index;
    }

    /// <summary>
    /// Unknown requesters only trigger the assertion. For known ones, the index is pushed back onto
    /// the free stack and becomes the next index handed out.
    /// </summary>
    public void ReleaseSlot(ShadowSlot obj) {
        if (!_slotData.Contains(obj)) {
            DebugUtils.Assert(false, "Unknown slot released");
            return;
        }

        _usedSlots.Remove(obj.slot);
        _freeSlots.Add(obj.slot);
        _slotData.Remove(obj);
    }

    void OnDrawGizmos() {
    }

    /// <summary>
    /// Recursively assigns the layer to o and to every descendant, depth first.
    /// </summary>
    public static void SetLayerOfChildren(GameObject o, int layer) {
        o.layer = layer;
        for (int i = 0; i < o.transform.childCount; ++i) {
            var child = o.transform.GetChild(i);
            SetLayerOfChildren(child.gameObject, layer);
        }
    }

    /// <summary>
    /// Sets the layer on o and on each ancestor up to the root, but not on siblings or children.
    /// </summary>
    public static void SetLayerOfParents(GameObject o, int layer) {
        for (Transform t = o.transform; t != null; t = t.parent) {
            t.gameObject.layer = layer;
        }
    }
}
