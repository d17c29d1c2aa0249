/*
 * Plays a flipbook animation from a grid texture. It picks one tile per frame and writes that
 * tile's scale and offset into the renderer's _MainTex_ST through a property block, rather than
 * editing the material. Start caches the property ID, renderer, block and tile size. Update
 * derives the frame index from Time.time and pushes a new block only when that index changes.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class TextureAnimator : MonoBehaviour
{
    private MaterialPropertyBlock _block;
    private Renderer _renderer;

    public int uvAnimationTileX = 24;
    public int uvAnimationTileY = 1;
    public float framesPerSecond = 10.0f;

    private int _prevIndex = -1;
    private int _MainTex_ST = -1;
    private float _sizeX = 1f;
    private float _sizeY = 1f;

    protected void Start()
    {
        _MainTex_ST = Shader.PropertyToID("_MainTex_ST");
        _renderer = GetComponent<Renderer>();
        _block = new MaterialPropertyBlock();
        // Tile size is fixed here, so changing the tile counts after Start leaves it stale. Both
        // counts must be positive or Update's modulo divides by zero.
        _sizeX = 1.0f / uvAnimationTileX;
        _sizeY = 1.0f / uvAnimationTileY;
        _prevIndex = -1;
    }

    protected void OnDestroy()
    {
        if(_block != null)
        {
            _block.Clear();
            _block = null;
        }
        _renderer = null;
    }

    protected void Update()
    {
        // Calculate index
        var time = Time.time;
        var index = (int)(time * framesPerSecond);
        // Repeat when exhausting all frames
        index = index % (uvAnimationTileX * uvAnimationTileY);

        // A _prevIndex of -1 forces the first write, and after that, frames with the same index
        // skip resubmitting the block.
        if(index != _prevIndex)
        {
            _prevIndex = index;
            var size = new Vector2(_sizeX, _sizeY);
            // split into horizontal and vertical index
            var uIndex = index % uvAnimationTileX;
            var vIndex = index / uvAnimationTileX;

            // build offset
            var offset = new Vector2(uIndex * size.x, 1.0f - size.y - vIndex * size.y);

            if(_block == null)
            {
                _block = new MaterialPropertyBlock();
            }

            _block.SetVector(_MainTex_ST, new Vector4(size.x, size.y, offset.x, offset.y));

            if(_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }

            if(_renderer != null)
            {
                _renderer.SetPropertyBlock(_block);
            }
        }
    }
}
