/*
 * Keeps one scene-wide manager that hands out pooled market cards. Each card instantiates a copy
 * of a target prefab under a holder transform, puts it on the UI layer and starts an idle
 * animation on it. The Instance getter builds the manager from a Resources prefab on first use and
 * runs Setup, which creates the pool and the active list and configures a disabled camera and
 * light that only see that layer. Aquire takes a card from the pool, clears it and initializes it.
 * Release clears a card and returns it to the pool, and OnDestroy drains the pool and drops the
 * static reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarketCardManager : MonoBehaviour
{
    /// <summary>
    /// Filled by Instance and cleared in OnDestroy, but only while it still points at the object
    /// being destroyed.
    /// </summary>
    static MarketCardManager _instance;

    public string marketCardLayer;
    public string marketCardIgnorLayer;
    public GameObject cardHolder;
    
    /// <summary>
    /// Index of the "UI" layer, set in Setup and shared by the camera and light culling masks and
    /// by every card's target clone.
    /// </summary>
    int _intLayer = 0;
    GenericPool<InternalMarketCard> _marketCards;
    /// <summary>
    /// Cards handed out by Aquire and not yet passed to Release; it is used for the removal check
    /// in Release and the warning in OnDestroy.
    /// </summary>
    List<InternalMarketCard> _activeMarketCards;
    public Camera marketCardCamera;
    public Light marketCardLight;

    public static MarketCardManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // A manager already in the scene that is not the static one has its GameObject
                // destroyed, so the prefab copy made below becomes the only manager.
                MarketCardManager other = Object.FindObjectOfType<MarketCardManager>();
                if (other != null)
                    Destroy(other.gameObject);

                Object prefab = Resources.Load(Files.marketCardManagerPrefab);
                // create a prefab instance
                GameObject go = Instantiate(prefab) as GameObject;
                _instance = go.GetComponent<MarketCardManager>();
                // Setup must run before any Aquire, because it creates the pool and the active
                // list.
                _instance.Setup();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns the current manager without creating one, so it is null before the first Instance
    /// access and after the manager is destroyed.
    /// </summary>
    public static MarketCardManager DirectInstance
    {
        get { return _instance; }
    }

    void Start()
    {
    }

    void Setup()
    {
        _marketCards = new GenericPool<InternalMarketCard>(CreateNewMarketCard);
        _activeMarketCards = new List<InternalMarketCard>();

        // Puts the manager's root at the origin with identity rotation and unit scale, so child
        // holders sit at their prefab offsets in world space.
        _instance.transform.position = Vector3.zero;
        _instance.transform.rotation = Quaternion.identity;
        _instance.transform.localScale = Vector3.one;

        _intLayer = LayerMask.NameToLayer("UI");

        // The camera stays disabled, takes no events and clears to a fully transparent colour,
        // drawing only between 1 and 20 units from itself.
        marketCardCamera.enabled = false;
        marketCardCamera.eventMask = 0;
        marketCardCamera.backgroundColor = new Color(0, 0, 0, 0);
        marketCardCamera.clearFlags = CameraClearFlags.SolidColor;
        marketCardCamera.depthTextureMode = DepthTextureMode.None;
        marketCardCamera.nearClipPlane = 1;
        marketCardCamera.farClipPlane = 20;
        marketCardCamera.useOcclusionCulling = false;
        // One-bit mask for the UI layer. Unity's built-in UI layer is 5, which gives 1 << 5 = 32,
        // so the camera and the light affect only objects on that layer.
        int layer = 1 << _intLayer;
        marketCardCamera.cullingMask = layer;
        marketCardLight.cullingMask = layer;
        marketCardLight.enabled = false;
    }

    void OnDestroy()
    {
        // Cards still in the active list at this point were never passed to Release.
        if (_activeMarketCards != null)
            DebugUtils.Warn(_activeMarketCards.Count == 0, "Unrelased Market Cards: ", _marketCards.Count);

        // Keeps fetching cards until the pool reports none left, destroying each fetched card's
        // target clone.
        while (_marketCards != null && _marketCards.Count > 0)
            _marketCards.GetObject().Destroy();

        if (_instance == this)
            _instance = null;
    }

    void LateUpdate()
    {
    }

    /// <summary>
    /// The parent defaults to cardHolder. The pooled card is cleared with Destroy before Init, so a
    /// reused card never keeps an earlier target. The result is the only handle the caller gets and
    /// must go back through Release.
    /// </summary>
    public MarketCard Aquire(int width, int height, Object target, Quaternion rotation, Transform parent = null)
    {
        Transform parentTransform = (parent == null) ? cardHolder.transform : parent;

        InternalMarketCard card = _marketCards.GetObject();
        card.Destroy();
        card.Init(width, height, target, parentTransform, _intLayer, rotation);
        _activeMarketCards.Add(card);

        return card;
    }

    public void Release(MarketCard card)
    {
        // The cast only succeeds for cards this manager created. The target clone is destroyed
        // before the card is returned to the pool.
        InternalMarketCard internalCard = card as InternalMarketCard;

        internalCard.Destroy();

        bool wasRemoved = _activeMarketCards.Remove(internalCard);
        DebugUtils.Assert(wasRemoved, "Failed to remove card");
        _marketCards.PutObject(internalCard);
    }

    /// <summary>
    /// Factory the pool calls when it has no free card to give out.
    /// </summary>
    InternalMarketCard CreateNewMarketCard()
    {
        return new InternalMarketCard();
    }

    /// <summary>
    /// Concrete card behind the MarketCard interface that owns at most one instantiated target
    /// object. It is private, so only the manager creates and pools it.
    /// </summary>
    sealed class InternalMarketCard : MarketCard
    {
        public void Init(int width, int height, Object target, Transform parent, int layer, Quaternion rotation)
        {
            // Every view setting is reset to fixed defaults on each Init, so a reused card carries
            // none of an earlier caller's changes.
            enabled = true;

            isOrtho = true;
            orthoSize = 1;
            fov = 60;
            cameraPos = Vector3.forward;
            cameraLookPos = Vector3.zero;
            lightDirection = new Vector3(50, 330, 0).normalized;
            lightColor = Color.red;
            lightIntensity = 0.5f;

            if (target != null)
            {
                // The clone sits at the parent's origin with the requested local rotation and unit
                // scale.
                targetObject = Instantiate(target) as GameObject;
                Transform targetTransform = targetObject.transform;
                targetTransform.parent = parent;
                targetTransform.localPosition = Vector3.zero;
                targetTransform.localRotation = rotation;
                targetTransform.localScale = Vector3.one;
                // Adds an animation controller to the clone, loads it and forces the heroic idle
                // action.
                CharacterAnimationController control = targetObject.AddComponent<CharacterAnimationController>();
                control.Load();
                control.ForceAction(AnimationAction.IdleHeroic);

                // assign layer
                NGUITools.SetLayer(targetObject, layer);
            }
            else
            {
                // With no target the card is still marked enabled, but targetObject stays null.
                Debug.LogError("Unable to load object in market card");
            }
        }

        /// <summary>
        /// Destroys the target clone and clears the reference. A second call only sets enabled to
        /// false again.
        /// </summary>
        public void Destroy()
        {
            if (targetObject != null)
            {
                Object.Destroy(targetObject);
                targetObject = null;
            }

            enabled = false;
        }

        public bool enabled { get; set; }
        /// <summary>
        /// Texture is always null, so width and height return 0 and aspect returns 1.
        /// </summary>
        public RenderTexture texture { get { return null; } }

        public GameObject targetObject { get; private set; }
        public Quaternion targetObjectRotation 
        { 
            // Without a target these accessors return identity rotation and a zero position, and
            // their setters do nothing.
            get { return (targetObject == null) ? Quaternion.identity : targetObject.transform.localRotation; }
            set { if (targetObject != null) targetObject.transform.localRotation = value; }
        }
        public Vector3 targetObjectPosition 
        { 
            get { return (targetObject == null) ? Vector3.zero : targetObject.transform.localPosition; }
            set { if (targetObject != null) targetObject.transform.localPosition = value; }
        }

        public bool isOrtho { get; set; }
        public float orthoSize { get; set; }
        public float fov { get; set; }
        public Vector3 cameraPos { get; set; }
        public Vector3 cameraLookPos { get; set; }
        public Vector3 lightDirection { get; set; }
        public Color lightColor { get; set; }
        public float lightIntensity { get; set; }
        public int width { get { return (texture == null) ? 0 : texture.width; } }
        public int height { get { return (texture == null) ? 0 : texture.height; } }
        public float aspect { get { return (texture == null) ? 1 : (float)texture.width / texture.height; } }
    }
}
