/*
 * Plays a level-up popup: Show queues it with the player's current level, and Setup hides the
 * badge and number, then requests two effects whose callbacks store them and set loaded flags.
 * Update polls those flags and the main effect's life each frame. It starts the main effect once
 * both are loaded, then fades in the badge with the background effect, then scales in the level
 * text. A click closes the popup only after both reveals have run. OnExit ends both effects and
 * clears the static isOn flag that Setup set.
 */
using System;
using UnityEngine;

public class PlayerLevelUpAnimationUIController : PopupBehaviour
{
    public string levelUpAnimationVfx;
    public UITexture levelUpTexture;
    public UILabel levelUpLabel;
    public UILabel levelUpNumber;
    public UIWidget levelUpContainer;
    public string levelUpBackgroundVfx;
    public UIWidget scrimm;

    /// <summary>
    /// Static, so it is shared by every instance; it is true from Setup until Close or OnExit.
    /// </summary>
    public static bool isOn = false;

    private VFXBase _levelUpVfx;
    private bool _levelUpVfxLoaded;
    private VFXBase _levelUpBackgroundVfx;
    private bool _levelUpBackgroundVfxLoaded;

    private bool _startAnimation;
    private bool _showBadge;
    private bool _showText;

    private UISoundManager _soundManager;

    private static readonly string UIKey = "playerLevelUp";

    public static void Show(Action onClosed, int importance = 100)
    {
        SetupData setupData = new SetupData();
        // The level is read when the popup is queued, not when it is displayed.
        setupData.level = RalveRen.Instance.GetProfile().ProfileData.Level;

        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, setupData, 156, importance, onClosed, false, "playerLevelPopup");
    }

    protected override void Setup(IPopupData param, bool permanent)
    {
        SetupData setup = (SetupData)param;

        _showBadge = false;
        _showText = false;

        // The badge is made fully transparent and the text container is scaled to zero, so nothing
        // shows until ShowBadge and ShowText tween them in.
        levelUpTexture.alpha = 0;
        levelUpContainer.transform.localScale = Vector3.zero;

        levelUpNumber.text = setup.level.ToString();

        _startAnimation = false;
        _soundManager = RalveRen.Instance.GetUISoundManager();

        // Effects arrive through callbacks, so the animation is started from Update rather than
        // here.
        LoadVFX();

        isOn = true;
    }

    protected override void OnExit(int direction)
    {
        base.OnExit(direction);

        UnLoadVFX();

        _soundManager = null;

        isOn = false;
    }

    void LoadVFX()
    {
        // Cleared before the requests so Update waits for both new callbacks.
        _levelUpVfxLoaded = false;
        _levelUpBackgroundVfxLoaded = false;

        VFXManager manager = RalveRen.Instance.GetVFXManager();
        manager.CreateEffect<VFXBase>(levelUpAnimationVfx, OnVfxLoaded, null);
        manager.CreateEffect<VFXBase>(levelUpBackgroundVfx, OnBackgroundVfxLoaded, null);
    }

    void UnLoadVFX()
    {
        // Each effect is ended only if its callback stored it; a request still pending leaves the
        // field null.
        if (_levelUpVfx != null)
        {
            _levelUpVfx.EndEffect();
            _levelUpVfx = null;
        }

        _levelUpVfxLoaded = false;

        if (_levelUpBackgroundVfx != null)
        {
            _levelUpBackgroundVfx.EndEffect();
            _levelUpBackgroundVfx = null;
        }

        _levelUpBackgroundVfxLoaded = false;
    }

    protected void Update()
    {
        // The else-if chain runs at most one step per frame, in order: start, then the badge once
        // the main effect's life is below 2.8, then the text once it is below 2.2, so the badge
        // always comes before the text.
        if (!_startAnimation && VfxLoaded())
        {
            StartAnimation();
        }
        else if (!_showBadge && _levelUpVfx != null && _levelUpVfx.life < 2.8f && _levelUpBackgroundVfxLoaded)
        {
            ShowBadge();
        }
        else if (_showBadge && !_showText && _levelUpVfx != null && _levelUpVfx.life < 2.2f)
        {
            ShowText();
        }
    }

    bool VfxLoaded()
    {
        return _levelUpVfxLoaded && _levelUpBackgroundVfxLoaded;
    }

    void StartAnimation()
    {
        _startAnimation = true;
        _levelUpVfx.StartEffect(this.gameObject.transform.position, Vector3.zero);
        _levelUpVfx.gameObject.transform.parent = this.gameObject.transform;
        _levelUpVfx.gameObject.transform.localPosition = new Vector3(0, 0, -1);

        _soundManager.PlaySound("PlayerLevelUp");
    }

    void ShowBadge()
    {
        _showBadge = true;
        TweenAlpha.Begin(levelUpTexture.gameObject, 0.5f, 1);

        _levelUpBackgroundVfx.StartEffect(this.gameObject.transform.position, Vector3.zero);
        _levelUpBackgroundVfx.gameObject.transform.parent = this.gameObject.transform;
        _levelUpBackgroundVfx.gameObject.transform.localPosition = Vector3.zero;
        _levelUpBackgroundVfx.gameObject.transform.localRotation = Quaternion.identity;
        _levelUpBackgroundVfx.gameObject.transform.localScale = Vector3.one;
    }

    void ShowText()
    {
        _showText = true;
        TweenScale.Begin(levelUpContainer.gameObject, 0.2f, Vector3.one);
    }

    void OnBackgroundVfxLoaded(VFXBase v, object param)
    {
        // Unity reports a destroyed object as null, so a callback arriving after the popup or
        // effect is gone is ignored and the loaded flag stays false.
        if(this == null || v == null || v.gameObject == null)
            return;

        _levelUpBackgroundVfxLoaded = true;  

        // Set layer to UI so it is picked up by the UI camera
        _levelUpBackgroundVfx = v;
        NGUITools.SetLayer(v.gameObject, LayerMask.NameToLayer("UI"));

        // Sort vfx to be in front of UI elements
        UIParticleSorter sorter = v.GetComponent<UIParticleSorter>();
        if (sorter == null) 
        {
            sorter = v.gameObject.AddComponent<UIParticleSorter>();
        }
        sorter.continuous = true;
        sorter.targetToSortOn = levelUpTexture;
        sorter.position = UIParticleSorter.Position.Behind;
    }

    void OnVfxLoaded(VFXBase v, object param)
    {
        if(this == null || v == null || v.gameObject == null || scrimm == null)
            return;

        _levelUpVfx = v;
        _levelUpVfxLoaded = true;  

        // The scrim's render queue is passed to ForceParticleSort below to place the particles in
        // front of it.
        int renderQueue = scrimm.drawCall.renderQueue;

        // Set layer to UI so it is picked up by the UI camera
        Helpers.MoveVFXToUI(v);
        v.SetAttactmentPoints(null, null);
        v.StartEffect(Vector3.zero, Vector3.zero);

        // Parent vfx to the scrim
        v.transform.parent = scrimm.transform;

        // Sort vfx to be in front of UI elements
        v.transform.position = scrimm.transform.position;
        UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();
        sorter.position = UIParticleSorter.Position.InFront;
        sorter.targetToSortOn = scrimm;
        sorter.ForceParticleSort(renderQueue);
    }

    public override void Close()
    {
        base.Close();

        isOn = false;
    }

    public void OnClick()
    {
        // Clicks are ignored until both the badge and the text have been revealed.
        if(_showBadge && _showText)
        {
            Close();
        }
    }

    private struct SetupData : IPopupData
    {
        public int level;
    }
}
