/*
 * Drives the daily spin screen. On entry it fetches managers from the app singleton, asks the spin
 * controller to refresh, places the sector nodes around a centre point and subscribes to two
 * controller events. When the controller reports its info loaded, rewards are placed into the
 * sector nodes once and the button switches between free and paid. A press starts the character
 * animation and asks the controller to collect; the collect-success event then deducts the shown
 * currency, plays the circle animation and rotates the spinner to stop on the controller's chosen
 * sector, after which ShowRewards resets the spinner and opens the rewards popup. Update runs the
 * refresh countdown, blends the background between two textures and calls LoadCharacter each frame
 * until the spawn callback fires, while currentlyAnimating, set through BlockInput, keeps presses,
 * back navigation and a second circle animation from starting mid-spin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailySpinUIHub : UIElement, IEventListener
{
    #region Private Fields

    /// <summary>
    /// At zero, the angle jitter in GenerateIconOffsets is drawn from Random.Range(-0, 0), so every
    /// node sits exactly on its sector angle.
    /// </summary>
    private const float maxNodeOffset = 0f;
    /// <summary>
    /// Radius limits for how far a sector node sits from circleCenter: every node is at least 100
    /// out, sectors 0, 1 and 11 reach at most 160, all others at most 220.
    /// </summary>
    private const float minNodeDistance = 100f;
    private const float clampedMaxNodeDistance = 160f;
    private const float maxNodeDistance = 220f;

    private RalveRen _app;

    #endregion Private Fields

    #region Public Fields

    /// <summary>
    /// Key under which this screen is shown and rolled back through the URL handler.
    /// </summary>
    public static readonly String UIKey = "DailySpinUI";

    public GameObject spinnerAnchor;

    public List<Reward> spinLootTable;

    private UITopBarHub _topbarHub;

    public UISprite[] circleList;

    public UISprite allCircles;

    public GameObject circleCenter;

    public GameObject[] sectorNodes;

    public GameObject[] sectorIcons;

    public List<DailySpinRewardNode> nodeList;

    /// <summary>
    /// Sector of the last collected reward, set in AnimateSpinnerStop; it gives the spinner's start
    /// angle and picks the icon AnimateIconBounce bounces.
    /// </summary>
    private int stopSector = 0;

    public TweenRotation spinnerStopTween;

    public TweenAlpha spinnerAlphaTween;

    public UIButton FreeSpinButton;

    public CurrencyButton SpinButton;

    public string characterProtoId = "proto_greenlantern_b";

    public float sectorIconMinSize = 0.25f;

    /// <summary>
    /// Rotation added to the spinner's start angle by AnimateSpinnerStop; -1090 is three full turns
    /// (-1080) plus a further 10 degrees.
    /// </summary>
    public float spinDegrees = -1090f;

    /// <summary>
    /// Set only by CharacterLoadedCallback; until then Update calls LoadCharacter on every frame.
    /// </summary>
    private bool _characterLoaded;

    /// <summary>
    /// Makes populateSectors run only on the first info-loaded event; Update clears it when the
    /// refresh timer expires so refreshed rewards are placed again.
    /// </summary>
    private bool _sectorsLoaded;

    public CharacterSpawner spawner;

    public AmbientSpawnNode spawnNode;

    private CharacterAnimationController charAnimController;

    public UISprite speechBubble;

    public TweenAlpha speechBubbleAlphaTween;

    public UILabel speechBubbleText;

    public UISprite speechBubble2;

    public TweenAlpha speechBubble2AlphaTween;

    /// <summary>
    /// True from BlockInput(true) at the start of the circle animation until BlockInput(false) in
    /// ResetSpinner; button presses, OnBack and AnimateCircles do nothing while it is set.
    /// </summary>
    private bool currentlyAnimating;

    public MeshRenderer BGQuad;

    public UISprite bigRingGlowEffect;

    #endregion Public Fields

    #region Public Methods

    /// <summary>
    /// Records the navigation in tracking, then asks the URL handler to show this screen on the
    /// store popup layer with a fade-through-black transition.
    /// </summary>
    public static void Show()
    {
        RalveRen app = RalveRen.Instance;
        app.GetTrackingManager().TrackUINavigationEntered("game", "dailySpin");
        app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}", UIKey, UITransitionManager.Transition.FadeOutInViaBlackLongIn, UILayerEnums.StorePopupLayer));
    }

    #region Lifecycle

    /// <summary>
    /// _controller must be assigned before RefreshSpinData and before the listeners are added,
    /// because HandleEvent and Update read it.
    /// </summary>
    protected override void OnEnter(int direction, object param)
    {
        this._app = RalveRen.Instance;
        this._loc = this._app.GetLocalizationManager();
        this._controller = this._app.GetDailySpinUIController();
        this._controller.RefreshSpinData();
        this._musicManager = this._app.GetMusicManager();
        this._soundManager = this._app.GetUISoundManager();

        if (_musicManager.HasMusicTrack("DailySpinBGM"))
        {
            MusicManager.MusicTrack track = _musicManager.GetMusicTrack("DailySpinBGM");
            _musicManager.PlayMusic(track, true, 0.1f, true);
        }
        // Staggered opening sounds: a 0.4 s wait, three panel-open sounds 0.5 s and 0.2 s apart,
        // then the speech bubble sound; the last group returns null since nothing follows it.
        TweenQueue animQueue = new TweenQueue();
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            return TweenWait.Begin(this.gameObject, 0.4f);
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            this._soundManager.PlaySound("DailySpinPanelOpen1", 0, null);
            return TweenWait.Begin(this.gameObject, 0.5f);
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            this._soundManager.PlaySound("DailySpinPanelOpen2", 0, null);
            return TweenWait.Begin(this.gameObject, 0.2f);
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            this._soundManager.PlaySound("DailySpinPanelOpen3", 0, null);

            return TweenWait.Begin(this.gameObject, 0.2f);
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            this._soundManager.PlaySound("DailySpinSpeechBubble", 0, null);

            return null;
        }));
        animQueue.Run(this);

        // Info-loaded drives sector population and the button state; collect-success starts the
        // spin animation. Both are detached again in OnExit.
        this._app.GetEventManager().AddListener(this, DailySpinUIController.DailySpinControllerInfoLoaded);
        this._app.GetEventManager().AddListener(this, DailySpinUIController.DailySpinCollectSuccess);

        UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams()
        {
            currencies = new List<String>() { Currency.Tempus, Currency.PowerCharge }
        };

        // Each entry builds a new material for BGQuad with _Tween at 1; Update later moves _Tween
        // toward 0 while tweenToEarth is set and back toward 1 otherwise.
        bgMaterial = new Material(Shader.Find("Unlit/Opaque Texture Blend"));
        BGQuad.material = bgMaterial;
        _tweenPropertyId = Shader.PropertyToID("_Tween");
        bgMaterial.SetFloat(_tweenPropertyId, 1);

        _topbarHub = UITopBarHub.Show(topBarParams);
        _topbarHub.gameObject.name += " (The Void)";
        // The top bar's home button despawns the character before leaving, the same cleanup OnBack
        // does.
        System.Action onHomePreFunc = () => { this.DespawnCharacter(); };
        _topbarHub.OnHomePreFunction = onHomePreFunc;

        currentlyAnimating = false;
        // Nodes are positioned and icon sizes randomized before ResetSpinner returns the spinner
        // to its idle look and clears any input block.
        this.SetupSectors();
        this._characterLoaded = false;
        this._sectorsLoaded = false;
        this.RandomizeSectorIconSizes();
        this.ResetSpinner();
        this.speechBubbleText.text = String.Empty;

        // With a free spin ready the bubble shows the ready text at once; otherwise Update fills
        // it with a countdown each frame.
        if (this._controller.FreeSpinAvailable())
        {
            this.timerOn = false;
            this.speechBubbleText.text = this._loc.T("tf_dailyspin_speechbubble_ready");
        }
        else
        {
            this.timerOn = true; // set this to true if we don't have a free spin available.  It'll countdown to next sprin
        }

        // Floating shortcut panels are hidden while the screen is up and shown again in OnExit.
        FloatersUIController floater = GameObject.FindObjectOfType<FloatersUIController>();
        if (floater != null)
        {
            floater.HideAll();
        }
    }

    /// <summary>
    /// Picks the free or the paid button from the controller; the ring glow shows only with the
    /// free one. The paid button gets the current cost on each call and is greyed again if a spin
    /// is still animating.
    /// </summary>
    public void UpdateSpinButton()
    {
        bool freeSpin = this._controller.FreeSpinAvailable();

        if (freeSpin)
        {
            this.FreeSpinButton.gameObject.SetActive(true);
            this.SpinButton.gameObject.SetActive(false);
            this.bigRingGlowEffect.gameObject.SetActive(true);
        }
        else
        {
            this.FreeSpinButton.gameObject.SetActive(false);
            this.SpinButton.gameObject.SetActive(true);
            this.bigRingGlowEffect.gameObject.SetActive(false);

            this.SpinButton.UpdateCurrency(this._controller.GetCost(), this._loc.T("tf_dailyspin_button_scan"), String.Empty, String.Empty, -1, false, new List<Currency>(), true, null, true);
            if (currentlyAnimating)
            {
                SetSpinButtonDesaturated(true);
            }
        }
    }

    public void SetSpinButtonDesaturated(bool isDesaturated)
    {
        FreeSpinButton.GetComponent<UISprite>().Desaturated = isDesaturated;
        SpinButton.GetComponent<UISprite>().Desaturated = isDesaturated;
    }

    /// <summary>
    /// The result arrives later as the collect-success event, which runs the spin animation.
    /// </summary>
    public void FreeSpinButtonPress()
    {
        if (!currentlyAnimating)
        {
            PlayCharacterAnimation();
            this._controller.CollectSpinReward();
        }
    }

    public void CurrencyButtonPress()
    {
        if (!currentlyAnimating)
        {
            PlayCharacterAnimation();
            // The cost is captured before collecting so the collect-success handler subtracts this
            // amount from the displayed currency.
            this._costSnapshot = this._controller.GetCost();
            this._controller.CollectSpinReward();
        }
    }

    private List<Currency> _costSnapshot;

    protected void Update()
    {
        if (this.spawnNode != null && !this._characterLoaded)
        {
            this.LoadCharacter();
        }

        if (timerOn)
        {
            // When the refresh time runs out the countdown stops, sectors are marked unloaded and
            // the controller is refreshed, so the next info-loaded event repopulates the sectors
            // and updates the button.
            if (this._controller.GetTimeTillRefresh() <= 0)
            {
                timerOn = false;
                speechBubbleText.text = _loc.T("tf_dailyspin_speechbubble_ready");
                _sectorsLoaded = false;
                this._controller.RefreshSpinData();
            }
            else
            {
                speechBubbleText.text = this._loc.T("tf_dailyspin_speechbubble_notready", new[]
                                                    {
                                                    "time",
                                                    Helpers.PrettyPrintTimeString(this._controller.GetTimeTillRefresh(), true, true, true, true)
                                                    });
            }
        }

        // _Tween moves by Time.deltaTime per frame, so a full swing between 0 and 1 takes about
        // one second; the bound is checked before the step, so the last frame can end slightly
        // past it (0.98 + 0.033 = 1.013).
        if (bgMaterial != null)
        {
            if (!tweenToEarth && bgMaterial.GetFloat(_tweenPropertyId) < 1)
            {
                bgMaterial.SetFloat(_tweenPropertyId, bgMaterial.GetFloat(_tweenPropertyId) + (Time.deltaTime));
            }
            else if (tweenToEarth && bgMaterial.GetFloat(_tweenPropertyId) > 0)
            {
                bgMaterial.SetFloat(_tweenPropertyId, bgMaterial.GetFloat(_tweenPropertyId) - (Time.deltaTime));
            }
        }

        // Each texture is set once, as soon as the controller reports its load complete: the BG
        // handle goes to _SecondaryTex, the FG handle to _MainTex.
        if (!BGLoaded && _controller.BGLoadComplete)
        {
            bgMaterial.SetTexture("_SecondaryTex", _controller.BGHandle.asset);
            BGLoaded = true;
        }
        if (!FGLoaded && _controller.FGLoadComplete)
        {
            bgMaterial.SetTexture("_MainTex", _controller.FGHandle.asset);
            FGLoaded = true;
        }
    }

    /// <summary>
    /// Distance of the most recently placed node, kept across calls so GenerateIconOffsets can keep
    /// neighbours apart; starting at 0, the first node's distance (at least 100) always passes.
    /// </summary>
    private float lastDist = 0f;

    public void RandomizeSectorIconSizes()
    {
        for (int i = 0; i < this.sectorIcons.Length; i++)
        {
            // Uniform scale between sectorIconMinSize and 1 (0.25 to 1 by default); only x and y
            // are given, so z becomes 0.
            float scale = UnityEngine.Random.Range(this.sectorIconMinSize, 1f);
            this.sectorIcons[i].transform.localScale = new Vector3(scale, scale);
        }
    }

    /// <summary>
    /// Returns the spinner to idle: unblocks input and ungreys the buttons, shows the combined ring
    /// at 0.3 alpha with single circles hidden, restores icon alpha, rewinds the spinner fade,
    /// fades reward icons back in and lets the background blend back toward 1.
    /// </summary>
    public void ResetSpinner()
    {
        BlockInput(false);
        SetSpinButtonDesaturated(false);

        this.allCircles.gameObject.SetActive(true);
        this.allCircles.alpha = 0.3f;
        for (int i = 0; i < this.circleList.Length; i++)
        {
            this.circleList[i].gameObject.SetActive(false);
            this.circleList[i].alpha = 0.3f;
        }

        for (int j = 0; j < this.sectorIcons.Length; j++)
        {
            this.sectorIcons[j].GetComponent<UISprite>().alpha = 1f;
        }
        this.spinnerAlphaTween.ResetToBeginning();

        for (int k = 0; k < rewardIcons.Count; k++)
        {
            var itemIcon = rewardIcons[k].gameObject.GetComponentInParent<ItemRewardIconHub>();
            itemIcon.SetFadeInOut(true);
        }
        tweenToEarth = false;
    }

    public void LoadCharacter()
    {
        CharacterInstance charInstance = this._app.GetProfile().CharacterManager.GetCharacterByProtoId(characterProtoId);
        System.Action<GameObject> action = (obj) => { this.CharacterLoadedCallback(); };
        // The callback ignores the spawned object and looks up the animation controller under
        // spawnNode instead.
        this.spawner.Spawn(this._app.GetAssetManager(), charInstance, charInstance.GetPrototype(), this.spawnNode, action);
    }

    /// <summary>
    /// Acts only once the character has an animation controller: plays the spin action, queues a
    /// return to idle, swaps the speech bubbles and stops the countdown so Update no longer
    /// rewrites the bubble text.
    /// </summary>
    public void PlayCharacterAnimation()
    {
        if (this.charAnimController != null)
        {
            this.AnimateSpeechBubble();
            this.charAnimController.TriggerAction(new CrossFade(AnimationAction.DailySpin));
            this.charAnimController.QueueAction(new CrossFade(AnimationAction.Idle));
            this.timerOn = false;
        }
    }

    public void CharacterLoadedCallback()
    {
        this._characterLoaded = true;
        // Without an animation controller the character still counts as loaded, so
        // PlayCharacterAnimation will skip the animation.
        CharacterAnimationController animController = this.spawnNode.GetComponentInChildren<CharacterAnimationController>();
        if (animController)
        {
            this.charAnimController = animController;
            this.charAnimController.TriggerAction(new CrossFade(AnimationAction.Idle));
        }
    }

    public void AnimateSpeechBubble()
    {
        // The delay is zeroed so the first bubble fades out at once while the second is rewound
        // and faded in.
        this.speechBubbleAlphaTween.delay = 0f;
        this.speechBubbleAlphaTween.PlayReverse();
        this.speechBubble2AlphaTween.ResetToBeginning();
        this.speechBubble2AlphaTween.PlayForward();
    }

    /// <summary>
    /// On the stopped sector's icon: scale to 1.5 in 0.1 s, hold 0.05 s, flash and play the stop
    /// sound while scaling back to 1, wait 0.5 s, then ShowRewards. rewardIcons is indexed by
    /// sector, so icons must be stored in sector order.
    /// </summary>
    public void AnimateIconBounce()
    {
        TweenQueue animQueue = new TweenQueue();

        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            return TweenScale.Begin(this.rewardIcons[stopSector].gameObject, 0.1f, new Vector3(1.5f, 1.5f));
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            return TweenWait.Begin(this.rewardIcons[stopSector].gameObject, 0.05f);
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            var itemIcon = rewardIcons[stopSector].gameObject.GetComponentInParent<ItemRewardIconHub>();
            itemIcon.TriggerFlashAnimation("DailySpin_Unlock", this.gameObject);

            this._soundManager.PlaySound("DailySpinSpinnerStop", 0, null);

            return TweenScale.Begin(this.rewardIcons[stopSector].gameObject, 0.1f, new Vector3(1.0f, 1.0f));
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            return TweenWait.Begin(this.rewardIcons[stopSector].gameObject, 0.5f);
        }));
        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            this.ShowRewards();
            return TweenWait.Begin(this.rewardIcons[stopSector].gameObject, 0f);
        }));
        animQueue.Run(this);
    }

    /// <summary>
    /// The spinner is reset before the popup opens with the controller's collected reward.
    /// </summary>
    public void ShowRewards()
    {
        // Skip-and-reveal resumes currency ticking and starts another paid spin through
        // CurrencyButtonPress, which takes a new cost snapshot.
        System.Action dailySpinOnSkipAndReveal = () =>
        {
            this._app.GetProfile().ProfileDataController.UnpauseAndTickCurrencyUpdate();
            this.CurrencyButtonPress();
        };
        // On close the first bubble fades back in, the ready text or countdown is restored as in
        // OnEnter, and currency ticking resumes.
        System.Action onClosePopup = () =>
        {
            this.speechBubbleAlphaTween.PlayForward();
            if (this._controller.FreeSpinAvailable())
            {
                this.timerOn = false;
                this.speechBubbleText.text = this._loc.T("tf_dailyspin_speechbubble_ready");
            }
            else
            {
                this.timerOn = true; // set this to true if we don't have a free spin available.  It'll countdown to next sprin
            }

            this._app.GetProfile().ProfileDataController.UnpauseAndTickCurrencyUpdate();
        };
        this.ResetSpinner();

        DailySpinRewardsPopupHub.ShowFromRewards(this._controller.GetCollectedReward(), dailySpinOnSkipAndReveal, onClosePopup);
    }

    /// <summary>
    /// Fades the sector icons out and rotates the spinner from stopSector * 30 degrees by
    /// spinDegrees; with stopSector 4 and the default -1090, z runs from 120 to -970.
    /// </summary>
    public void AnimateSpinnerStop()
    {
        this.stopSector = this._controller.GetCollectedSector();
        for (int i = 0; i < this.sectorIcons.Length; i++)
        {
            TweenAlpha.Begin(this.sectorIcons[i].gameObject, 0.2f, 0f);
        }
        Vector3 from = new Vector3(0,0,this.stopSector * 30.0f);
        this.spinnerStopTween.from = from;
        this.spinnerStopTween.to = from + new Vector3(0,0,this.spinDegrees);
        this.spinnerStopTween.ResetToBeginning();
        this.spinnerStopTween.PlayForward();
        this.spinnerAlphaTween.ResetToBeginning();
        this.spinnerAlphaTween.PlayForward();
    }

    private List<UIWidget> rewardIcons = new List<UIWidget>();

    /// <summary>
    /// Builds one item element per sector reward inside the sector node with the same index, so the
    /// reward list must not be longer than sectorNodes. Nodes without a UIWidgetContainer, or
    /// rewards with no element created, get no icon.
    /// </summary>
    public void populateSectors()
    {
        this.spinLootTable = this._controller.GetSectorRewards();

        for (int i = 0; i < spinLootTable.Count; i++)
        {
            Reward lootResult = this.spinLootTable[i];

            var spot = sectorNodes[i];
            UIWidgetContainer container = spot.GetComponent<UIWidgetContainer>();

            if (container != null)
            {
                var element = Helpers.CreateItemUIElementForReward(this._app, lootResult, container,
                                                                   container, Helpers.ElementFragmentSize._95, false, false);

                if (element != null)
                {
                    rewardIcons.Add(element.GetComponentInChildren<UISprite>());
                    element.SetFadeInOut(true);
                    element.HideItemCount();
                    element.transform.localScale = new Vector3(0.6f, 0.6f);
                }
            }
        }
        this._sectorsLoaded = true;
    }

    /// <summary>
    /// Moves each sector node to circleCenter plus its generated offset; nodeList is recreated
    /// empty on each call.
    /// </summary>
    public void SetupSectors()
    {
        this.nodeList = new List<DailySpinRewardNode>();
        for (int i = 0; i < this.sectorNodes.Length; i++)
        {
            Vector3 iconOffset = this.GenerateIconOffsets(i);
            Vector3 pos = this.circleCenter.transform.localPosition + iconOffset;
            this.sectorNodes[i].transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Fades reward icons out, turns the background blend toward 0, fades circles in one by one
    /// from the last index to the first at 0.1 s each, then fades them out while the spinner stop
    /// starts and the combined ring fades in, and finally hides them. Input is blocked as soon as
    /// the queue starts.
    /// </summary>
    public void AnimateCircles()
    {
        if (currentlyAnimating)
        {
            return;
        }

        this._soundManager.PlaySound("DailySpinCircles", 0, null);
        this._soundManager.PlaySound("DailySpinPlanetAppear", 0, null);

        for (int k = 0; k < rewardIcons.Count; k++)
        {
            var itemIcon = rewardIcons[k].gameObject.GetComponentInParent<ItemRewardIconHub>();
            itemIcon.SetFadeInOut(false);
        }

        TweenQueue animQueue = new TweenQueue();
        tweenToEarth = true;

        for (int index = circleList.Length - 1; index >= 0; index--)
        {
            // The loop variable is copied so each lambda, which runs later, sees its own index.
            var tempIndex = index;
            animQueue.Add(new TweenQueue.TweenGroup(() =>
            {
                this.circleList[tempIndex].gameObject.SetActive(true);
                return TweenAlpha.Begin(this.circleList[tempIndex].gameObject, 0.1f, 1f);
            }));
        }

        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            for (int i = circleList.Length - 1; i >= 0; i--)
            {
                TweenAlpha.Begin(this.circleList[i].gameObject, 0.5f, 0f);
            }
            AnimateSpinnerStop();
            return TweenAlpha.Begin(this.allCircles.gameObject, 0.5f, 1f);
        }));

        animQueue.Add(new TweenQueue.TweenGroup(() =>
        {
            for (int i = circleList.Length - 1; i >= 0; i--)
            {
                this.circleList[i].gameObject.SetActive(false);
            }
            return null;
        }));
        animQueue.Run(this);

        BlockInput(true);
        SetSpinButtonDesaturated(true);
    }

    /// <summary>
    /// Polar offset from the centre: the angle is 30 degrees per sector starting at 90 (sector 0
    /// straight up, sector 3 at 180), and the radius is random between 100 and the sector's
    /// maximum; sector 3 at distance 150 gives about (-150, 0).
    /// </summary>
    public Vector3 GenerateIconOffsets(int sector)
    {
        float randomAngleOffset = UnityEngine.Random.Range(-maxNodeOffset, maxNodeOffset);
        float baseAngle = (30.0f * sector + 90.0f) + randomAngleOffset;
        float radAngle = (baseAngle / 180.0f) * Mathf.PI;
        float maxNodeDistanceForSector = GetMaxNodeDistanceForSector(sector);
        float distance;
        // prevent nearby nodes
        do
        {
            // Redrawn until it differs from the previous node's distance by at least 25; each
            // range is at least 60 wide, so a valid value always exists.
            distance = UnityEngine.Random.Range(minNodeDistance, maxNodeDistanceForSector);
        } while (Mathf.Abs(lastDist - distance) < 25.0f);
        lastDist = distance;
        return new Vector3(distance * Mathf.Cos(radAngle), distance * Mathf.Sin(radAngle));
    }

    public float GetMaxNodeDistanceForSector(int sector)
    {
        // Sectors 0, 1 and 11 lie at 90, 120 and 60 degrees, across the top of the circle.
        if (sector == 0 || sector == 1 || sector == 11)
        {
            return clampedMaxNodeDistance;
        }
        return maxNodeDistance;
    }

    /// <summary>
    /// Undoes OnEnter: watchtower music with a 3 s fade, currency ticking resumed in case a popup
    /// left it paused, input block cleared, character removed, listeners detached, floaters shown
    /// and top bar removed.
    /// </summary>
    protected override void OnExit(int direction)
    {
        String bgmKey = "backgroundMusicAssetWatchtower";
        if (this._musicManager.HasMusicTrack(bgmKey))
        {
            MusicManager.MusicTrack track = this._musicManager.GetMusicTrack(bgmKey);
            this._musicManager.PlayMusic(track, true, 3f, true);
        }
        if (this._app.GetProfile().ProfileDataController != null)
        {
            this._app.GetProfile().ProfileDataController.UnpauseAndTickCurrencyUpdate();
        }

        InputBlocker.ClearBlock();
        base.OnExit(direction);

        FloatersUIController floater = GameObject.FindObjectOfType<FloatersUIController>();
        FrameworkHelpers.ClearChildrenUnderRootObject(this.spawnNode.transform);
        this._app.GetEventManager().DetachListener(this, DailySpinUIController.DailySpinControllerInfoLoaded);
        this._app.GetEventManager().DetachListener(this, DailySpinUIController.DailySpinCollectSuccess);

        // restore the shortcut panels
        if (floater != null)
        {
            floater.ShowAll();
        }
        if (_topbarHub != null)
        {
            _topbarHub.Remove();
            _topbarHub = null;
        }
    }

    public void DespawnCharacter()
    {
        FrameworkHelpers.ClearChildrenUnderRootObject(this.spawnNode.transform);
    }

    public override void OnBack()
    {
        // Ignored mid-spin; otherwise removes the character and goes back one screen with a
        // destructive rollback.
        if (!currentlyAnimating)
        {
            DespawnCharacter();
            this._app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
        }
    }

    #region IEventListener Interface

    /// <summary>
    /// Both checks run for every event. Info-loaded populates sectors once, then refreshes the
    /// button; collect-success pauses currency ticking while subtracting the snapshotted cost,
    /// refreshes the button and starts the circle animation.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName().Equals(DailySpinUIController.DailySpinControllerInfoLoaded))
        {
            if (!_sectorsLoaded)
            {
                this.populateSectors();
            }

            this.UpdateSpinButton();
        }

        if (evt.GetName().Equals(DailySpinUIController.DailySpinCollectSuccess))
        {
            this._app.GetProfile().ProfileDataController.PauseAndManuallyDecreaseCurrency(this._costSnapshot);

            this.UpdateSpinButton();
            this.AnimateCircles();
        }

        return false;
    }

    #endregion IEventListener Interface

    #endregion Lifecycle

    public void InfoButtonPress()
    {
        Helpers.QueueBasicPopup(
            this._loc.T("tf_dailyspin_info_title"), 
            this._loc.T("tf_dailyspin_info_desc"), null, null, true, 10, true);
    }

    /// <summary>
    /// Pushes an input block when true and clears it when false; currentlyAnimating follows the
    /// same state.
    /// </summary>
    public void BlockInput(bool block)
    {
        if (block)
        {
            InputBlocker.PushBlock();
            currentlyAnimating = true;
        }
        else
        {

            InputBlocker.ClearBlock();
            currentlyAnimating = false;
        }
    }

    #endregion Public Methods



    #region Private Fields

    private LocalizationManager _loc;
    private DailySpinUIController _controller;
    private bool timerOn = false;
    private int _tweenPropertyId;
    private Material bgMaterial;
    private bool FGLoaded = false;
    private bool BGLoaded = false;
    private bool tweenToEarth = false;
    private MusicManager _musicManager;
    private UISoundManager _soundManager;

    public class DailySpinRewardNode
    {
        public float baseAngle;

        public float angleOffset;

        public float distanceFromCenter;

        public DailySpinRewardNode(float angle, float offset, float distance)
        {
            this.baseAngle = angle;
            this.angleOffset = offset;
            this.distanceFromCenter = distance;
        }
    }

    #endregion Private Fields
}
