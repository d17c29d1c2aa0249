/*
 * Draws a flat disk shadow under an object each frame by submitting a mesh straight to the
 * renderer. Setup builds the disk mesh and material, resolves an optional center transform and
 * caches the child renderers. Update then sizes the disk from the combined bounds of the enabled
 * renderers and, when a center exists, shrinks and fades it as the center moves away from its rest
 * distance. Setup must run before Update, which reads what Setup creates, and Teardown, also
 * called on destroy, releases them.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
    private const float BlobOffset = 0.00001f;
    private const float MaxBlobOffset = 0.001f;

    public Shader shadowShader = null;
    public bool rotateWithObject = false;
    public Transform center;
    public bool generateMesh = false;
    public Color shadowColor = Color.black;
    public float minAlpha = 0.2f;
    public float maxAlpha = 0.8f;
    public float minSize = 0.5f;
    public float maxSize = 1.0f;
    public float minHeight = 0.5f;
    public float maxHeight = 0.5f;
    public int numSegments = 16;
    public string centerBoneName = "Base_Hips";

    private Vector3 _blobOffset;
    private Vector3 _blobScale;

    private int _layer = 0;
    private Material _shadowMaterial = null;
    private MaterialPropertyBlock _props = null;

    private Mesh _shadowMesh = null;
    private bool _shadowVisible = true;
    private float _heightOffset = 0;
    private Bounds _bounds = new Bounds();
    private int _color;
    private Renderer[] _renderers;

    /// <summary>
    /// Shared by all instances, so each Setup lifts its disk by a slightly different amount; the
    /// first Setup gives 0.00002.
    /// </summary>
    static float ShadowBlobOffset = BlobOffset;

    protected void OnDestroy()
    {
        Teardown();
    }
    public void Setup()
    {
        if (shadowShader == null)
        {
            shadowShader = Shader.Find("TELNOREN/VFX/Blob Shadow");
        }
        _color = Shader.PropertyToID("_Color");

        _layer = gameObject.layer;
        // The modulo wraps the offset back near zero after roughly a hundred Setup calls.
        ShadowBlobOffset = (ShadowBlobOffset + BlobOffset) % MaxBlobOffset;
        _blobOffset = Vector3.up * ShadowBlobOffset;
        BuildMesh();
        _shadowMaterial = new Material(shadowShader);
        _props = new MaterialPropertyBlock();
        if (!string.IsNullOrEmpty(centerBoneName))
        {
            // If the type is absent or the component lacks the interface, center keeps its
            // assigned value.
            System.Type monoType = System.Type.GetType("CharacterAnimationController");
            if (monoType != null)
            {
                ISkeletalAnimationController anim = this.gameObject.GetComponent(monoType) as ISkeletalAnimationController;
                if (anim != null)
                {
                    center = anim.GetBoneTransform(centerBoneName);
                }
            }
        }
        _heightOffset = 0;
        if (center != null)
        {
            // The rest distance to the center, used by Update as the middle of the height range.
            _heightOffset = Vector3.Distance(transform.position, center.position);
        }
        var renderers = new List<Renderer>();
        renderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());
        renderers.AddRange(GetComponentsInChildren<MeshRenderer>());
        _renderers = renderers.ToArray();
        var shadowConfig = GameObject.FindObjectOfType<ShadowConfig>();
        if (shadowConfig != null)
        {
            shadowColor = shadowConfig.shadowColor;
        }
    }

    public void Teardown()
    {
        _renderers = null;
        if (_shadowMaterial != null)
        {
            // Runtime-created materials and meshes need explicit Destroy. Nulling the fields makes
            // a repeat call do nothing.
            Destroy(_shadowMaterial);
            _shadowMaterial = null;
        }
        if (_shadowMesh != null)
        {
            Destroy(_shadowMesh);
            _shadowMesh = null;
        }
    }

    public void SetShadowVisible(bool visible)
    {
        _shadowVisible = visible;
    }

    protected void Update()
    {
        if (!_shadowVisible) return;

        int activeRenderers = 0;
        // Starting with min above max makes the first Encapsulate take on that renderer's bounds
        // exactly.
        _bounds.SetMinMax(Vector3.one * +10000.0f, Vector3.one * -10000.0f);
        for (int i = 0, n = _renderers.Length; i < n; ++i)
        {
            var renderer = _renderers[i];
            if (renderer == null || !renderer.enabled) continue;
            _bounds.Encapsulate(renderer.bounds);
            ++activeRenderers;
        }
        // Draws nothing when every renderer is missing or disabled.
        if (activeRenderers == 0) return;

        _blobScale = _bounds.extents;
        var t = transform;
        var blobScale = _blobScale;
        var blobPos = t.position;
        var c = shadowColor;


        if (center != null)
        {
            var centerPos = center.position;
            var delta = centerPos - blobPos;
            var howClose = delta.magnitude;

            // Example: rest distance 1 with minHeight and maxHeight 0.5 gives a range of 0.5 to
            // 1.5. At distance 1, lerp is 0.5, so the scale factor is 0.75 and alpha is multiplied
            // by 0.5.
            float a = _heightOffset - minHeight;
            float b = _heightOffset + maxHeight;
            var h = Mathf.Clamp(howClose, a, b);
            var lerp = (h - a) / (b-a);
            blobScale *= Mathf.Lerp(maxSize, minSize, lerp);
            // The disk follows the center sideways but keeps the object's own height.
            blobPos.x = centerPos.x;
            blobPos.z = centerPos.z;
            c.a *= Mathf.Lerp(maxAlpha, minAlpha, lerp);
        }

        _props.SetColor(_color, c);

        var matrix = Matrix4x4.TRS(blobPos + _blobOffset, t.rotation, blobScale);
        // The property block sets the colour per draw without changing the shared material.
        Graphics.DrawMesh(_shadowMesh, matrix, _shadowMaterial, _layer, null, 0, _props);
    }

    void BuildMesh()
    {
        var c = new Color(1f, 1f, 1f, 0f);
        var colours = new Color32[] { Color.white, Color.white, c };
        // The ring positions 0 and 0.5 use opaque white, and position 1 uses transparent white.
        GenerateMesh.Disk(ref _shadowMesh, 1f, 2, numSegments, Vector3.up, new float[] {0f, 0.5f, 1.0f}, colours);
    }
}
