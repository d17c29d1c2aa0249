/*
 * Turns a string into a glowing quad by rendering a temporary TextMesh into textures and handing
 * them to this object's material. LateUpdate runs the rebuild only when _needsRebuild is set,
 * which happens in OnEnable and in the Text setter. Each rebuild creates a text object and an
 * orthographic camera, renders the text in glowColor, and blurs that render into a second texture.
 * It then renders the text again in textColor, binds both textures to the material and scales the
 * object to the text bounds. Afterwards it destroys the temporary text object and camera. Before
 * each draw, OnWillRenderObject corrects the texture scale so the text is not stretched.
 */
using UnityEngine;

//! Renders text with a glow effect.
//! @ingroup UI
[ExecuteInEditMode]
public class GlowTextEffect : MonoBehaviour 
{
    #region Inspector variables

    public string text = "(replace me)";
    public Font font = null;
    public int characterSize = 1;
    public int fontSize = 72;
    public Color textColor = Color.white;
    public Color glowColor = Color.blue;
    /// <summary>
    /// Passed straight to RenderUtils.GaussianBlur as the pass count.
    /// </summary>
    public int blurPasses = 4;

    /// <summary>
    /// Inverted before use: a radius of 4 is passed as a factor of 0.25.
    /// </summary>
    public int blurRadius = 4;
    /// <summary>
    /// Width and height of both square render textures. They are created only while null, so
    /// changing this after the first rebuild does not resize them.
    /// </summary>
    public int textureSize = 1024;

    public string layerName = "TextEffect";
    #endregion

    #region Private variables

    private RenderTexture _textRT;
    /// <summary>
    /// The _own flags record which resources this component created, so OnDestroy releases only
    /// those.
    /// </summary>
    private bool _ownTextRT = false;

    private RenderTexture _blurTextRT;
    private bool _ownBlurTextRT = false; 

    public Material glowMaterial = null; 
    private bool _ownGlowMaterial = false;

    private GameObject _textMesh;

    private GameObject _renderCamera;

    private Renderer _planeMeshRenderer;

    /// <summary>
    /// Checked and cleared at the start of LateUpdate, so repeated Text sets within one frame cause
    /// a single rebuild.
    /// </summary>
    public bool _needsRebuild = true;

    public string Text
    {
        get
        { 
            return text; 
        }
        
        set
        { 
            text = value; 
            _needsRebuild = true;
        }
    }

    #endregion
    
    private void ConfigureTextMesh(GameObject textMesh)
    {
        TextMesh tm = textMesh.GetComponent<TextMesh>();
        if(tm == null)
        {
            tm = textMesh.AddComponent<TextMesh>();
        }

        tm.text = text;
        tm.alignment = TextAlignment.Center;
        tm.characterSize = characterSize;
        if(font != null)
        {
            tm.font = font;

            if(Application.isPlaying)
            {
                // In play mode, .material gives this renderer its own copy. In edit mode the
                // shared material is changed instead, so no instance is created.
                textMesh.GetComponent<MeshRenderer>().material.mainTexture = font.material.mainTexture;
            }
            else
            {
                textMesh.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = font.material.mainTexture;
            }
        }
        // Truncated to int, so the default 72 becomes 79.
        tm.fontSize = (int)(fontSize * 1.1f);
        tm.color = glowColor;

        // The MiddleCenter anchor puts the bounds centre at the object position, which LateUpdate
        // aims the camera at.
        tm.anchor = TextAnchor.MiddleCenter; //for offsetting the text object
        
        textMesh.layer = LayerMask.NameToLayer("TextEffect");        
    }

    private Camera ConfigureRenderCamera(GameObject renderCamera)
    {
        Camera cam = renderCamera.GetComponent<Camera>();
        if(cam == null)
        {
            cam = renderCamera.AddComponent<Camera>();
        }

        cam.enabled = false;
        // The first render clears to transparent white, so the blurred glow fades toward white
        // with zero alpha rather than toward black.
        cam.backgroundColor = new Color(1,1,1,0);
        cam.clearFlags = CameraClearFlags.SolidColor;
        int layer = LayerMask.NameToLayer("TextEffect");
        // The camera culls everything except the TextEffect layer, which ConfigureTextMesh puts
        // the text object on.
        cam.cullingMask = 1 << layer;
        cam.orthographic = true;
        
        return cam;
    }

    public void LateUpdate()
    {
        if(!_needsRebuild)
            return;

        _needsRebuild = false;
 
        if(_textMesh == null)
        {
            _textMesh = new GameObject("_GlowTextEffect_TextMesh");
        }
        ConfigureTextMesh(_textMesh);

        Renderer textRenderer = _textMesh.GetComponent<Renderer>();
        // Bounds are read right after configuration. Size drives both the camera framing and the
        // final scale of this object.
        Bounds textBounds = textRenderer.bounds;

        if(_textRT == null)
        {
            _textRT = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.ARGB32);
            _textRT.generateMips = false;
            _ownTextRT = true;
        }

        if(_renderCamera == null)
        {
            _renderCamera = new GameObject("_GlowTextEffect_RenderCamera");
        }
        Camera cam = ConfigureRenderCamera(_renderCamera);

        // The larger text side plus 10% fills the view. For example, 4×1 bounds give an
        // orthographic size of max(4.4, 1.1)/2 = 2.2.
        cam.orthographicSize = Mathf.Max(textBounds.size.x * 1.1f, textBounds.size.y * 1.1f) / 2.0f;
        
        Vector3 textPos = textBounds.center;
        // The camera is placed one unit behind the text centre along z.
        textPos.z -= 1.0f;
        cam.transform.position = textPos;
        
        cam.targetTexture = _textRT;
        cam.Render();

        if(_blurTextRT == null)
        {
            // The blur target copies the text texture's size, depth and format.
            _blurTextRT = new RenderTexture(_textRT.width, _textRT.height, _textRT.depth, _textRT.format);                    
            _blurTextRT.generateMips = false;
            _ownBlurTextRT = true;
        }

        //blur text
        RenderUtils.GaussianBlur(_textRT, _blurTextRT, blurPasses, 1.0f / blurRadius);

        //Render text without shadow
        TextMesh tm = _textMesh.GetComponent<TextMesh>();        
        // The text is rendered a second time in textColor on transparent black, overwriting
        // _textRT. _textRT therefore holds the sharp text, and _blurTextRT keeps the blurred
        // glow-coloured copy.
        tm.color = textColor;
        
        cam.backgroundColor = new Color(0,0,0,0);
        cam.targetTexture = _textRT;
        cam.Render();        

        // Wipe out some pesky alpha values
        // This avoids issues like text ghosting on nearby characters
        RenderTexture errRT = RenderTexture.GetTemporary(1, 1, 0, RenderTextureFormat.ARGB32);
        // One more render into a 1×1 temporary texture, after which cam.targetTexture is left
        // pointing at it.
        cam.targetTexture = errRT;
        cam.Render();
                
        //Assign material
        Renderer thisRenderer = gameObject.GetComponent<Renderer>();
        
        // A material is created from the shader only when none is assigned. The created one is
        // marked as owned.
        if(glowMaterial == null)
        {
            glowMaterial = new Material(Shader.Find("TELNOREN/Rendering/Texture Alpha Pulsate"));
            _ownGlowMaterial = true;
        }
        thisRenderer.material = glowMaterial;

        // The same material instance the renderer now uses is read back, so the texture and colour
        // set next reach what is actually drawn.
        if(Application.isPlaying)
        {
            //Retrieve shared instance of material
            glowMaterial = thisRenderer.materials[0];
        }
        else
        {
            //Retrieve shared instance of material
            glowMaterial = thisRenderer.sharedMaterials[0];
        }

        //Send textures to material        
        glowMaterial.SetTexture("_MainTex", _textRT);
        glowMaterial.SetTexture("_BlurTex", _blurTextRT);
        glowMaterial.SetColor("_GlowColor", glowColor);

        _planeMeshRenderer = thisRenderer;

        //Scale plane to size of text
        Vector3 scale = gameObject.transform.localScale;
        // Each bounds dimension is divided by 10. For example, 4×1 text gives a local scale of
        // 0.4×0.1, and z is left unchanged.
        scale.x = textBounds.size.x / 10.0f;
        scale.y = textBounds.size.y / 10.0f;
        gameObject.transform.localScale = scale;

        // The text object and camera exist only during a rebuild and are recreated next time,
        // because both fields are set to null.
        EditModeOrGameDestroy(_textMesh);
        _textMesh = null;
        EditModeOrGameDestroy(_renderCamera);
        _renderCamera = null;
    }

    private void OnWillRenderObject()
    {
        AdjustTextureWidth();
    }

    // Properly fits the text texture to the mesh quad, so it does not stretch
    private void AdjustTextureWidth()
    {
        Bounds meshBounds = _planeMeshRenderer.bounds;

        // Height over width of the drawn quad. For example, 0.4×0.1 gives yX = 0.25, so _MainTex
        // is scaled to (1, 0.25) and offset by 0.5 − 0.125 = 0.375. That samples the vertically
        // centred band from 0.375 to 0.625.
        float yX = meshBounds.size.y / meshBounds.size.x;
        //scale the material for proper text bounds
        glowMaterial.SetTextureScale("_MainTex", new Vector2(1f, yX));

        //offset the material to center the texture, since the scale will always expand it upwards.
        float offset = 0.5f - yX/2f; 
        glowMaterial.SetTextureOffset("_MainTex", new Vector2(0f, offset));
    }

    private void OnDestroy()
    {
        if(_ownTextRT && _textRT != null)
        {
            EditModeOrGameDestroy(_textRT);
            _textRT = null;
            _ownTextRT = false;
        }

        if(_ownBlurTextRT && _blurTextRT != null)
        {
            EditModeOrGameDestroy(_blurTextRT);
            _blurTextRT = null;
            _ownBlurTextRT = false;
        }

        if(_ownGlowMaterial && glowMaterial != null)
        {
            EditModeOrGameDestroy(glowMaterial);
            _ownGlowMaterial = false;
            glowMaterial = null;
        }

        EditModeOrGameDestroy(_textMesh);
        _textMesh = null;
        EditModeOrGameDestroy(_renderCamera);
        _renderCamera = null;
    }

    private void EditModeOrGameDestroy(Object o)
    {
        // In play mode Destroy defers removal to the end of the frame. In edit mode
        // DestroyImmediate is used, because Destroy is not allowed there.
        if(Application.isPlaying)
            Destroy(o);
        else
            DestroyImmediate(o);
    }

    private void OnEnable()
    {
        _needsRebuild = true;
    }

    private void OnDisable()
    {

    }
}
