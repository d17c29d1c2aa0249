/*
 * A UI widget that loads a GameObject prefab by name and shows it through a MarketCard that
 * MarketCardManager sizes to the render target. ReloadObject releases any earlier asset handle and
 * card, hides the widget by zeroing alpha, and starts an async load. HandleObjectLoad then keeps
 * the handle, acquires the card and runs onLoaded. ClearObject and OnDestroy release both through
 * DestroyCard. Horizontal drags add to a rotation amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI3DObject : UIWidget
{
    private bool _isLoading;
    private bool _isLoaded;

    private TweenRotation _loadingSpinnerRotation;
    private float _toRot;

    public UITexture renderTarget;
    public Quaternion objectRotation = Quaternion.identity;
    public string objectPrefab;
    public UISprite loadingSpinner;
    public float loadingSpinnerSpeed = 1;
    public float objectDepth;
    public bool forceReload;

    public bool rotationEnabled = true;
    public float rotationSpeed = 1f;
    public float rotateBackTimeout = 2f;
    public float inputRotationScale = 1f;
    public bool flipZRotation = true;
    public bool isOrthographic = true;
    public float orthoSize = 1f;
    public float perspectiveFov = 60f;

    public List<EventDelegate> onLoaded = new List<EventDelegate>();

    private MarketCard _card;
    private AssetHandle<GameObject> _objectHandle;

    public Vector3 cameraPos = new Vector3(0f, 1f, 2f);
    public Vector3 cameraLookAtPos = new Vector3(0, 1f, 0f);

    private float _pixelAdjustment = 1;

    public GameObject targetGameObject
    {
        get
        {
            return _card == null ? null : _card.targetObject;
        }
    }

    public MarketCard Card
    {
        get
        {
            return _card;
        }
    }

    protected override void OnStart()
    {
        _loadingSpinnerRotation = null;
        // Cached once here, then used in HandleObjectLoad to turn the render target's widget size
        // into the size requested for the card.
        _pixelAdjustment = UIRoot.GetPixelSizeAdjustment( gameObject );
        base.OnStart();
    }

    private void OnDestroy()
    {
        ClearObject();
    }

    private void DestroyCard()
    {
        if (_objectHandle != null)
        {
            _objectHandle.Release();
            _objectHandle = null;
        }

        // The card is released only when DirectInstance is set; otherwise _card keeps its value.
        if (MarketCardManager.DirectInstance != null && _card != null)
        {
            MarketCardManager.DirectInstance.Release(_card);
            _card = null;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    private void HandleObjectLoad(AssetHandle<GameObject> handle, object param)
    {
        // Unity's overloaded null check is false once this component is destroyed, so a load that
        // finishes afterwards is ignored.
        if (this != null)
        {
            _objectHandle = handle;

            // With an adjustment of 2, a 300x200 target requests a 150x100 card.
            float scale = 1 / _pixelAdjustment;
            int w = (int)(renderTarget.width * scale);
            int h = (int)(renderTarget.height * scale);
            _card = MarketCardManager.Instance.Aquire(w, h, _objectHandle.asset, objectRotation, renderTarget.transform);
            renderTarget.mainTexture = null;
            // The object is scaled to 40% of the target height, so a height of 200 gives 80.
            _card.targetObject.transform.localScale = Vector3.one * ((renderTarget.height * 0.8f) * 0.5f);
            _isLoading = false;
            _isLoaded = true;
            EventDelegate.Execute(onLoaded);
        }
    }

    public void ReloadObject(string newObjectPrefab = null)
    {
        _isLoading = false;
        _isLoaded = false;

        if (_objectHandle != null)
        {
            _objectHandle.Release();
            _objectHandle = null;
        }

        if (_card != null)
        {
            MarketCardManager.Instance.Release(_card);
            _card = null;
        }

        renderTarget.mainTexture = null;
        alpha = 0f;

        // A null or empty argument keeps the current objectPrefab, so a reload uses the same asset
        // again.
        if (!string.IsNullOrEmpty(newObjectPrefab))
        {
            objectPrefab = string.Copy(newObjectPrefab);
        }

        // With no prefab name, nothing loads and the widget stays unloaded and hidden.
        if (!string.IsNullOrEmpty(objectPrefab))
        {
            _isLoading = true;
            RalveRen.Instance.GetAssetManager().LoadAssetAsync<GameObject>(objectPrefab, HandleObjectLoad, null, false, false);
        }
    }

    public void ClearObject()
    {
        DestroyCard();
        objectPrefab = null;
        // Unlike ReloadObject, this checks for a missing renderTarget.
        if (renderTarget != null)
        {
            renderTarget.mainTexture = null;
        }

        _isLoaded = false;
        alpha = 0f;
    }

    public void ResetObjectRotation(bool force = false)
    {
    }

    void OnDragStart()
    {
    }

    void OnDrag(Vector2 delta)
    {
        // The negated horizontal delta means a rightward drag lowers the value, scaled by
        // inputRotationScale.
        _toRot += (-delta.x) * inputRotationScale;
    }

    void OnDragEnd()
    {
    }

}
