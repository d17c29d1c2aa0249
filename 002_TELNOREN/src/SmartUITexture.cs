/*
 * Loads a named texture asynchronously only while the widget is on screen, and releases it when
 * the widget leaves the screen. Each OnUpdate checks visibility against the NGUI main camera. A
 * visible widget with no texture starts LoadTexture, and a hidden one drops its texture and asset
 * handle. SetTextureName changes the target and discards the current texture. OnTextureLoaded
 * accepts a result only if it still matches the name recorded when the load began, then fades the
 * widget in.
 */
using System;

public class SmartUITexture : UITexture
{
    private bool _isLoading = false;
    /// <summary>
    /// Holds at most one asset handle, which is released on replacement, hiding, a name change or
    /// destroy.
    /// </summary>
    private AssetHandle<UnityEngine.Texture2D> _textureHandle;
    public bool EnableVisibilityChecks { get; set; }

    private string _lastTextureName;
    public string textureName;
    public Action<UIWidget> onTextureLoaded;

    public float textureFadeTime = 0.1f;

    protected override void Awake()
    {
        base.Awake();
        EnableVisibilityChecks = true;
    }

    /// <summary>
    /// Only the widget's corners are tested. It counts as visible if any corner lies strictly
    /// inside the 0..1 viewport. With checks turned off it is always visible.
    /// </summary>
    private bool Visible(UnityEngine.Camera c)
    {
        if (!EnableVisibilityChecks)
        {
            return true;
        }

        UnityEngine.Vector3[] corners = this.worldCorners;
        for (var i = 0; i < corners.Length; ++i)
        {
            UnityEngine.Vector3 viewportPoint = c.WorldToViewportPoint(corners[i]);

            if (viewportPoint.x > 0 && viewportPoint.x < 1 && viewportPoint.y > 0 && viewportPoint.y < 1) { return true; }
        }

        return false;
    }

    protected override void OnUpdate()
    {
        // Without a main camera, nothing is loaded or released this frame.
        UnityEngine.Camera c = UICamera.mainCamera;
        if (c != null)
        {
            bool visible = Visible(c);

            if (this.mainTexture != null)
            {
                if (!visible)
                {
                    this.mainTexture = null;
                    this.alpha = 0;
                    // Clearing the recorded name lets LoadTexture accept the same name again when
                    // the widget comes back on screen.
                    _lastTextureName = null;
                    if (_textureHandle != null)
                    {
                        _textureHandle.Release();
                        _textureHandle = null;
                    }
                }
            }
            else if (!_isLoading && !string.IsNullOrEmpty(textureName) && visible)
            {
                LoadTexture();
            }
        }

        base.OnUpdate();
    }

    public void SetTextureName(string name)
    {
        bool needsChange = false;
        if (string.IsNullOrEmpty(name))
        {
            textureName = string.Empty;
            needsChange = true;
        }
        else if (name != textureName)
        {
            textureName = name;
            needsChange = true;
        }

        if (needsChange)
        {
            this.mainTexture = null;
            // An empty string differs from any non-empty name, so the next visible update starts a
            // load. Any load already in flight no longer matches, and its result is released.
            _lastTextureName = string.Empty;
            {

                if (_textureHandle != null)
                {
                    _textureHandle.Release();
                    _textureHandle = null;
                }
            }
        }
    }


    private void LoadTexture()
    {
        // Comparing with _lastTextureName keeps the same name from being requested twice while it
        // is loading or loaded.
        if (!_isLoading && !string.IsNullOrEmpty(textureName) && !textureName.Equals(_lastTextureName))
        {
            _lastTextureName = textureName;
            _isLoading = true;
            this.alpha = 0;
            RalveRen app = RalveRen.Instance;
            // When the asset manager is not set up, the load is skipped and retried on a later
            // visible update.
            if (app != null && app.GetAssetManager() != null && app.GetAssetManager().IsSetup)
            {
                app.GetAssetManager().LoadAssetAsync<UnityEngine.Texture2D>(textureName, OnTextureLoaded);
            }
            else
            {
                _isLoading = false;
                _lastTextureName = null;
            }
        }
    }

    private void OnTextureLoaded(AssetHandle<UnityEngine.Texture2D> handle, object param)
    {
        // Unity's overloaded equality reports a destroyed component as null. The handle is
        // released so the asset isn't held by a dead widget.
        if (this == null)
        {
            if (handle != null)
            {
                handle.Release();
            }
            return;
        }

        // A result for a name that has since changed or been cleared is discarded.
        if (string.IsNullOrEmpty(textureName) || !textureName.Equals(_lastTextureName))
        {
            if (handle != null)
            {
                handle.Release();
            }
            _isLoading = false;
            return;
        }

        if (_textureHandle != null)
        {
            _textureHandle.Release();
        }

        _textureHandle = handle;
        mainTexture = _textureHandle.asset;
        // Alpha starts at 0 and tweens to 1 over textureFadeTime.
        alpha = 0;
        TweenAlpha.Begin(this.gameObject, textureFadeTime, 1.0f);

        if (onTextureLoaded != null)
        {
            onTextureLoaded(this);
        }
        _isLoading = false;
    }

    private void OnDestroy()
    {
        if (_textureHandle != null)
        {
            _textureHandle.Release();
            _textureHandle = null;
        }
    }
}
