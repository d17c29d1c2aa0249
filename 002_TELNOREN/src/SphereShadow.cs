/*
 * Draws a blob shadow mesh under an object each frame with Graphics.DrawMesh, shaded by up to four
 * spheres that follow bones. SetupSphereOccluders fills the four slots from fixed bone names and
 * radii, then calls Setup. Setup finds those bones under the parent, builds the mesh, creates the
 * material and property block, and picks a small height offset against z-fighting. Update needs
 * Setup to have run. It packs each occluder's position and radius into the _Sphere0 to _Sphere3
 * shader vectors. Teardown destroys the material and mesh created in Setup.
 */
using UnityEngine;

public class SphereShadow : MonoBehaviour {
    
    /// <summary>
    /// Height step added per Setup call. Offsets wrap once they reach MaxPlaneOffset.
    /// </summary>
    private const float PlaneOffset = 0.00001f;
    private const float MaxPlaneOffset = 0.001f;
    
    public Shader shadowShader = null;

    /// <summary>
    /// Four slots, matching the four _Sphere shader properties in _ids.
    /// </summary>
    public ShadowSphereOccluder[] sphereOccluders = new ShadowSphereOccluder[4];
    public Color shadowColor = Color.black;
    public Vector2 size = Vector2.one * 3.0f;
    public int widthSegments = 5;
    public int heightSegments = 11;
    
    public bool generateMesh;
    public bool rotateWithObject;
    public SphereShadowPlaneType planeType;

    private Mesh _shadowMesh;
    private int[] _ids = new int[4];
    private int _color;
    
    private string shaderPath = "TELNOREN/VFX/Sphere Shadow";
    private Material _shadowMaterial;
    private Vector3 _planeOffset = Vector3.zero;
    private MaterialPropertyBlock _props;
    private int _layer;
    private bool _shadowVisible = true;
            
    public enum SphereShadowPlaneType { Disk, Plane }

    [System.Serializable]
    public class ShadowSphereOccluder
    {
        public float radius;
        [System.NonSerialized]
        public Transform transform;
        public string boneName = string.Empty;
    }

    /// <summary>
    /// Shared by every instance, so consecutive Setup calls give each shadow a slightly different
    /// height.
    /// </summary>
    static float ShadowPlaneOffset = PlaneOffset;

    static readonly string[] occluderBoneNames = new string[]{ "Base_LeftHand", "Base_RightHand", "Base_LeftFoot", "Base_RightFoot" };
    /// <summary>
    /// Radii by index: 0.25 for the hands and 0.35 for the feet.
    /// </summary>
    static readonly float[] occluderRadii = new float[]{ 0.25f, 0.25f, 0.35f, 0.35f };
    
    public void SetupSphereOccluders()
    {
        // Each slot gets a new occluder with the bone name and radius at the same index of the
        // static tables.
        for(int i = 0, iEnd = sphereOccluders.Length; i < iEnd; ++i)
        {
            sphereOccluders[i] = new ShadowSphereOccluder();
            sphereOccluders[i].boneName = occluderBoneNames[i];
            sphereOccluders[i].radius = occluderRadii[i];
        }

        Setup();
    }

    public void Setup()
    {
        shadowShader = Shader.Find(shaderPath);
        _layer = gameObject.layer;

        // Apply an increment in order from 0.0 to the MaxPlaneOffset, and then back to 0 (Z-fighting)
        ShadowPlaneOffset = (ShadowPlaneOffset+PlaneOffset) % MaxPlaneOffset;
        // The static value grows by 0.00001 per call modulo 0.001. Starting from 0.00001, the
        // first call yields 0.00002, and it wraps to about zero after roughly a hundred calls.
        _planeOffset = Vector3.up * ShadowPlaneOffset;
        BuildMesh();

        // The search starts from the parent when there is one, so sibling bones are found.
        Transform root = (transform.parent == null) ? transform : transform.parent;
        for(int i = 0; i < sphereOccluders.Length; i++)
        {
            ShadowSphereOccluder occluder = sphereOccluders[i];
            // ShadowSphereOccluder is a class, so the reference write lands in the array element.
            // If no bone matches, its transform is left as it was.
            FindChildRecursive(root, occluder.boneName, ref occluder.transform);
        }
        
        _ids[0] = Shader.PropertyToID("_Sphere0");
        _ids[1] = Shader.PropertyToID("_Sphere1");
        _ids[2] = Shader.PropertyToID("_Sphere2");
        _ids[3] = Shader.PropertyToID("_Sphere3");
        
        _color = Shader.PropertyToID("_Color");

        _shadowMaterial = new Material(shadowShader);
        _props = new MaterialPropertyBlock();

        // A ShadowConfig in the scene overrides the inspector shadow colour.
        ShadowConfig shadowConfig = FindObjectOfType<ShadowConfig>();
        if(shadowConfig != null)
        {
            shadowColor = shadowConfig.shadowColor;
        }
    }

    public void Teardown()
    {
        if(_shadowMaterial != null)
        {
            Destroy(_shadowMaterial);
            _shadowMaterial = null;
        }

        if(_shadowMesh != null)
        {
            Destroy(_shadowMesh);
            _shadowMesh = null;
        }
    }

    /// <summary>
    /// Depth-first search that returns the first match. An empty name matches the starting
    /// transform itself.
    /// </summary>
    private bool FindChildRecursive(Transform parent, string name, ref Transform child)
    {
        if(string.IsNullOrEmpty(name))
        {
            child = parent;
            return true;
        }
        if(parent.name == name)
        {
            child = parent;
            return true;
        }

        for(int i = 0; i < parent.childCount; ++i)
        {
            Transform c = parent.GetChild(i);
            if(FindChildRecursive(c, name, ref child))
            {
                return true;
            }
        }

        return false;
    }

    public void SetShadowVisible(bool visible)
    {
        _shadowVisible = visible;
    }
    
    protected void Update()
    {
        if(!_shadowVisible)
            return;

        if(sphereOccluders != null && sphereOccluders.Length > 0)
        {
            _props.SetColor(_color, shadowColor);

            Vector4 vec = Vector4.zero;
            for(int i = 0, iEnd = _ids.Length; i < iEnd; ++i)
            {
                // A missing, unfound or inactive occluder does not reset vec. That slot repeats
                // the previous valid sphere, or stays zero with radius 0 if no earlier slot was
                // valid.
                ShadowSphereOccluder occluder = (i < sphereOccluders.Length) ? sphereOccluders[i] : null;
                if( i < sphereOccluders.Length && 
                    occluder != null && 
                    occluder.transform != null && 
                    occluder.transform.gameObject.activeInHierarchy )
                {
                    Vector3 pos = occluder.transform.position;
                    vec.x = pos.x;
                    vec.y = pos.y;
                    vec.z = pos.z;
                    vec.w = occluder.radius;
                }
				_props.SetVector(_ids[i], vec);
            }

			// Drawn every visible frame at the raised offset on this object's layer. It rotates
			// with the object only if rotateWithObject is set.
			Graphics.DrawMesh(
				_shadowMesh, 
				transform.position + _planeOffset, 
				rotateWithObject ? transform.rotation : Quaternion.identity,
				_shadowMaterial,
				_layer, null, 0, 
                _props
			);
        }
    }

    private void BuildMesh()
    {
        // A disk uses only size.x, while a plane uses both size.x and size.y. Both are built
        // facing up.
        switch(planeType)
        {
            case SphereShadowPlaneType.Disk:
            GenerateMesh.Disk(ref _shadowMesh, size.x, widthSegments, heightSegments, Vector3.up);
            break;

            case SphereShadowPlaneType.Plane:
            GenerateMesh.Plane(ref _shadowMesh, Vector3.zero, size.x, size.y, widthSegments, heightSegments, Vector3.up);
            break;
        }
    }
}
