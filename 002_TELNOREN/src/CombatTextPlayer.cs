/*
 * Shows floating combat text over its GameObject. The public ShowCombatText overloads turn a named
 * color config or a single color into a main and sub color, then pass everything to the private
 * overload. That overload asks the supplied CombatTextManager for a floater object and binds it
 * through the scene's FloatersUIController to a "CombatTextNode" child or, if there is none, to
 * this object. It then sets the floater up with OnTextFinished as its completion callback. On
 * completion the floater is unbound, any temporary tracking object goes back to the stored
 * manager, and the floater is destroyed. The stored manager is whichever one was passed to the
 * latest ShowCombatText call.
 */
using UnityEngine;

public class CombatTextPlayer : MonoBehaviour
{
    public enum CombatTextBehavior
    {
        None,
        FloatUp,
        FloatDown,
        Pulse,
        Bounce,
        Shake,
    }

    private FloatersUIController _floatersUI;
    private CombatTextManager _manager;

    // Used for editor test playback. 
    public CombatTextBehavior testBehavior = CombatTextBehavior.None;
    public string testIcon = "generic_pay_essence_icon";
    public string testText = "Text";
    public Color testColor = new Color(0, 1, 0);
    /// <summary>
    /// Also passed as the duration for every floater shown, not just during test playback.
    /// </summary>
    public float testDuration = 1f;

    void Start()
    {
        TryAcquireFloaters();
    }

    /// <summary>
    /// The scene search runs only while no controller is cached, so a controller missing at Start
    /// is looked for again on each bind.
    /// </summary>
    private bool TryAcquireFloaters()
    {
        if (_floatersUI == null)
        {
            _floatersUI = FindObjectOfType<FloatersUIController>();
        }
        return (_floatersUI != null);
    }

    void OnDestroy()
    {
    }

    void Update()
    {
    }

    public void ShowCombatText(CombatTextManager manager, string text, string colorConfigName, CombatTextBehavior behavior,
                               bool worldSpace, float speed = 1f, string iconName = null, float offset = 0f, float scale = 1)
    {
        ColorManager colorManager = RalveRen.Instance.GetColorManager();
        this.ShowCombatText(manager, text, colorConfigName, colorManager, behavior, worldSpace, speed, iconName, offset, scale);
    }

    public void ShowCombatText(CombatTextManager manager, string text, string colorConfigName, ColorManager colorManager, CombatTextBehavior behavior,
                               bool worldSpace, float speed = 1f, string iconName = null, float offset = 0f, float scale = 1)
    {
        Color mainColor = Color.white;
        Color subColor = Color.white;
        ColorConfig config = colorManager.GetColorByName(colorConfigName);
        mainColor = config.MainColor;
        // Without a gradient, both colors are the main color.
        subColor = (config.Gradient ? config.SubColor : config.MainColor);

        this.ShowCombatText(manager, text, mainColor, subColor, behavior, worldSpace, speed, iconName, offset, scale);
    }

    public void ShowCombatText(CombatTextManager manager, string text, Color color, CombatTextBehavior behavior, bool worldSpace,
                               float speed = 1f, string iconName = null, float offset = 0f, float scale = 1)
    {
        // The single color is used as both main and sub color.
        ShowCombatText(manager, text, color, color, behavior, worldSpace, speed, iconName, offset, scale);
    }

    private void ShowCombatText(CombatTextManager manager, string text, Color mainColor, Color subColor, CombatTextBehavior behavior,
        bool worldSpace, float speed = 1f, string iconName = null, float offset = 0f, float scale = 1)
    {
        // Stored before the preference check, so release and tracking objects use this manager
        // even when nothing is shown.
        _manager = manager;

        // A nonzero DisableDamageUI preference suppresses all combat text.
        int hideDamageUI = PlayerPrefs.GetInt("DisableDamageUI", 0);
        if (hideDamageUI == 0)
        {
            FloatingCombatTextController floater = AcquireFloater();
            if (floater != null)
            {
                Transform target = gameObject.transform.FindChild("CombatTextNode");
                if (target == null)
                {
                    target = gameObject.transform;
                }
                BindFloaterToTarget(floater, target, worldSpace);
                floater.Setup(OnTextFinished, text, mainColor, subColor, testDuration, behavior, speed, iconName, offset, scale);
            }
        }
    }

    private void BindFloaterToTarget(FloatingCombatTextController floater, Transform target, bool worldSpace)
    {
        if (_manager != null && target != null)
        {
            if (worldSpace)
            {
                // In this case we are working in the world's coordinate space
                // so we need to set up a temp tracking object near the target
                // and bind that so we will be in the correct position in the FloatersUICamera
                // space (not actually the GUI screen-space).
                GameObject trackObject = _manager.GetObject();
                if (trackObject != null)
                {
                    trackObject.SetActive(true);
                    // The position is copied once, so the tracking object stays where the target
                    // was when the text appeared.
                    trackObject.transform.position = target.position;
                    target = trackObject.transform;
                    floater.tempTrackObject = trackObject;
                }
            }

            // If no FloatersUIController exists, the floater is still set up but not bound.
            if (TryAcquireFloaters())
            {
                _floatersUI.BindFloaterToObject(target,
                                                floater.gameObject,
                                                3,
                                                out floater.floaterID,
                                                true);
            }
        }
    }

    public void OnTextFinished(FloatingCombatTextController floater)
    {
        ReleaseFloater(floater);
    }

    private FloatingCombatTextController AcquireFloater()
    {
        FloatingCombatTextController ret = null;
        if (_manager != null)
        {
            GameObject go = _manager.CreateFloater();
            if (go != null)
            {
                go.SetActive(true);
                ret = go.GetComponent<FloatingCombatTextController>();
            }
        }
        return ret;
    }

    /// <summary>
    /// Unbinds first, then deactivates the temporary tracking object and returns it to the manager,
    /// then destroys the floater. The tracking object is dropped without returning it if no manager
    /// is stored.
    /// </summary>
    private void ReleaseFloater(FloatingCombatTextController floater)
    {
        if (_floatersUI != null)
        {
            _floatersUI.UnbindFloater(floater.floaterID);
        }

        if (floater.tempTrackObject != null)
        {
            floater.tempTrackObject.SetActive(false);

            if (_manager != null)
            {
                _manager.PutObject(floater.tempTrackObject);
            }
            floater.tempTrackObject = null;
        }

        Destroy(floater.gameObject);
    }

    /// <summary>
    /// A one-shot playback: it clears testBehavior after showing, and the temporary manager is torn
    /// down right after the text is started.
    /// </summary>
    void TestBehavior()
    {
        if (testBehavior != CombatTextBehavior.None)
        {
            CombatTextManager manager = new CombatTextManager();
            manager.Setup();
            this.ShowCombatText(manager, testText, testColor, testBehavior, true, 1f, testIcon);
            testBehavior = CombatTextBehavior.None;
            manager.Teardown();
        }
    }
}
