/*
 * Runs a cutscene screen. It reacts to CutsceneManager events from the EventManager, moves up to
 * three character models in and out of the MarketCards slots with position tweens, and types each
 * dialogue line into a speech bubble one letter at a time. OnEnter subscribes to the events, fades
 * in the scrim and letterbox, queues the start-cutscene event and registers for input, and OnExit
 * detaches the same listeners. HandleEvent routes each event to the button, line, character or
 * animation handlers. Update advances the typing and fires delayed fallback actions from
 * _animQueue. While a character is entering, _isAnimating pauses typing and makes OnTapContinue
 * ignore taps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UISystem;

public class CutsceneUIController : UIElement, IEventListener, UISystem.IInputReceiver
{
    /// <summary>
    /// Context key passed to AnimationStatesByContextManager.GetStatesFor when loading animator
    /// states for a character that is entering.
    /// </summary>
    public static readonly string CutsceneAnimationContext = "Cutscene";

    public static readonly string UIKey = "cutscenes.main";
    /// <summary>
    /// Bubble sprite names compared with ShowNextLineEventData.talkBubbleSprite; any non-empty
    /// value other than NormalTalkBubble selects the lantern style and the NekronBubbles sprites.
    /// </summary>
    public static readonly string NormalTalkBubble = "raltario_talkbubble";
    public static readonly string BlackLanternTalkBubble = "raltario_talkbubble_lantern";
    /// <summary>
    /// Event names raised by this screen: the started event is triggered in OnEnter, and the ended
    /// event is queued in both DismissCutscene and OnExit.
    /// </summary>
    public static readonly string EVENT_CUTSCENE_STARTED = "CutsceneStarted";
    public static readonly string EVENT_CUTSCENE_ENDED = "CutsceneEndend";

    /// <summary>
    /// Delay in seconds between typed letters, about 30 letters per second; Update adds it to
    /// _timer after each letter.
    /// </summary>
    private const float LettersPerSecondSpeed = .0333333f;
    /// <summary>
    /// Shared duration in seconds for bubble fades, character slide tweens and the scrim fade.
    /// </summary>
    private const float CharacterAnimationDuration = 0.4f;

    /// <summary>
    /// Label colors for one bubble look: nameColor goes to the speaker name label and textColor to
    /// the dialogue label.
    /// </summary>
    private struct TalkBubbleSyle
    {
        public IntRGBColor nameColor;
        public IntRGBColor textColor;
    }

    /// <summary>
    /// Only these two keys are ever looked up, so every line uses one of these two color pairs.
    /// </summary>
    private static readonly Dictionary<string, TalkBubbleSyle> TalkBubbleStyles = new Dictionary<string, TalkBubbleSyle>
    {
        { NormalTalkBubble,     new TalkBubbleSyle { nameColor = UIStyleguide.SubDescriptionColor, textColor = UIStyleguide.GoldButtonInvalidFontColor } },
        { BlackLanternTalkBubble, new TalkBubbleSyle { nameColor = UIStyleguide.SubDescriptionColor, textColor = UIStyleguide.TitleColor } }
    };

    /// <summary>
    /// Letterbox bars faded from 0 to 1 over 0.75 seconds in OnEnter and back to 0 in
    /// DismissCutscene.
    /// </summary>
    public UISprite[] letterboxParts;  
    /// <summary>
    /// Values of sideOfScreen read by SetBubbleDirection; CENTER uses the same bubble shape and
    /// anchors as LEFT.
    /// </summary>
    public static readonly int LOCATION_RIGHT = 2;
    public static readonly int LOCATION_CENTER = 1;
    public static readonly int LOCATION_LEFT = 0;

    /// <summary>
    /// Anchor rects chosen per side in SetBubbleDirection; their x, width, y and height feed the
    /// left, right, top and bottom anchors together with the matching fields of
    /// BubbleAbsoluteAnchor.
    /// </summary>
    public Rect LeftBubbleAnchor = new Rect();
    public Rect RightBubbleAnchor = new Rect();
    public Rect BubbleAbsoluteAnchor = new Rect();

    // how much to scale heroes as necessary for aspect ratio
    [System.Serializable]
    public class HeroScaleByRatio
    {
        /// <summary>
        /// Scale applied to every character slot when the device's aspect ratio equals this ratio.
        /// </summary>
        public AspectRatio.Ratio ratio;
        public float scale = 1.0f;
    }
    /// <summary>
    /// OnEnter searches these in order and keeps the first match.
    /// </summary>
    public HeroScaleByRatio[] scaleRatios;
    /// <summary>
    /// Stays 1 when no entry matches; each market card's localScale is set to it after its model
    /// loads.
    /// </summary>
    private float _scaleForRatio = 1.0f;

    public class CutsceneScreenParams
    {
        /// <summary>
        /// When true, or when no params are passed, the scrim fades in from 0 to its authored
        /// alpha; when false it is set fully opaque at once.
        /// </summary>
        public bool allowTransparency;
    }

    private EventManager _eventManager;
    private AssetManager _assetManager;

    /// <summary>
    /// Next, Done and Skip are shown or hidden by the show-next and show-finish events, and all
    /// three are hidden by HideEverything.
    /// </summary>
    public UIButton NextButton;
    public UIButton DoneButton;
    public UIButton SkipButton;
    /// <summary>
    /// Labels, Names, Bubbles and NekronBubbles are parallel per-slot arrays. HideEverything
    /// indexes NekronBubbles with Bubbles' length, so it must be at least as long.
    /// </summary>
    public UILabel[] Labels;
    public UILabel[] Names;
    public UISprite[] Bubbles;
    public UISprite[] NekronBubbles;
    /// <summary>
    /// Character slots addressed by the index of the matching SetCharacterUIEventName entry;
    /// OnScreen and OffScreen are indexed the same way.
    /// </summary>
    public UI3DObject[] MarketCards;
    /// <summary>
    /// Dimming backdrop; its fade-out in DismissCutscene is what closes the screen, and particle
    /// sorters are placed in front of it.
    /// </summary>
    public UIWidget scrim;
    /// <summary>
    /// For each slot, whichever of Bubbles or NekronBubbles the current line uses; it is allocated
    /// in OnEnter.
    /// </summary>
    private UISprite[] CurrentBubbles;

    /// <summary>
    /// Countdown in unscaled seconds to the next typed letter. Because the delay is added to it
    /// rather than assigned, time left over carries into the next letter.
    /// </summary>
    private float _timer;
    /// <summary>
    /// A pending action to trigger on animController once Time.realtimeSinceStartup reaches timer.
    /// </summary>
    protected struct CutsceneAnimation
    {
        public float timer;
        public CharacterAnimationController animController;
        public string animAction;
    }
    /// <summary>
    /// Created in OnEnter and added to by SetAnimation; Update triggers and removes entries that
    /// are due.
    /// </summary>
    protected List<CutsceneAnimation> _animQueue;

    /// <summary>
    /// Wrapped text of the line being typed; it is emptied when typing finishes or a tap completes
    /// the line.
    /// </summary>
    private string _typeBuffer = string.Empty;
    /// <summary>
    /// Slot currently being typed into, or -1 when no line is typing.
    /// </summary>
    private int _activeLabel = -1;
    /// <summary>
    /// Index in _typeBuffer of the next character to append.
    /// </summary>
    private int _letterCaret = -1;
    /// <summary>
    /// Set true in SetCharacter and cleared when the character's entry finishes, or at once if it
    /// stays on screen.
    /// </summary>
    private bool _isAnimating = false;

    /// <summary>
    /// Per-slot character positions: OnScreen is the resting spot and OffScreen is where models
    /// slide out to.
    /// </summary>
    public Transform[] OnScreen;
    public Transform[] OffScreen;
    /// <summary>
    /// Per-slot positions for the dialogue label, chosen by side in SetBubbleDirection.
    /// </summary>
    public Transform[] OffsetLeft;
    public Transform[] OffsetRight;
    public Transform[] OffsetCenter;
    
    /// <summary>
    /// Floater overlay, hidden while the cutscene runs and shown again in OnExit.
    /// </summary>
    private FloatersUIController _floaters;
    /// <summary>
    /// Id of the open skip-confirmation popup, or null. The popup's onClosed callback clears it,
    /// and OnBack uses it to toggle the popup.
    /// </summary>
    private string _confirmSkipPopupGuid;

    /// <summary>
    /// Resets per-run state, subscribes to the cutscene events and only then queues the start
    /// event, so the manager's first line and character events reach this screen.
    /// </summary>
    protected override void OnEnter(int direction, object param)
    {
        CutsceneScreenParams screenParams = param as CutsceneScreenParams;

        _animQueue = new List<CutsceneAnimation>();
        // The first entry whose ratio equals the current one sets _scaleForRatio; without a match
        // the previous value remains.
        AspectRatio.Ratio ratio = AspectRatio.GetAspectRatio();
        for (int i = 0; i < scaleRatios.Length; i++)
        {
            HeroScaleByRatio e = scaleRatios[i];
            if (e.ratio == ratio)
            {
                _scaleForRatio = e.scale;
                break;
            }
        }

        // May find no floaters object, which leaves _floaters null and skips both hiding and
        // restoring.
        _floaters = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
        if (_floaters != null)
        {
            _floaters.HideAll();
        }

        CurrentBubbles = new UISprite[Bubbles.Length];

        RalveRen ralveRen = RalveRen.Instance;
        // Tracked with the name "noName" when the manager has no current cutscene.
        string type = "noName";
        CutsceneManager.CutsceneProgress progress = ralveRen.GetCutsceneManager().CurrentCutscene;
        if (progress != null)
        {
            type = progress.name;
        }
        ralveRen.GetTrackingManager().GlobalTrack("custcene", 1, "start", type);

        _eventManager = ralveRen.GetEventManager();
        _assetManager = ralveRen.GetAssetManager();

        // Disables every label so that each slot starts free for HandleEvent's search for a
        // disabled label.
        HideEverything();

        _eventManager.AddListener(this, CutsceneManager.ShowNextButtonEventName);
        _eventManager.AddListener(this, CutsceneManager.ShowFinishButtonEventName);
        _eventManager.AddListener(this, CutsceneManager.ShowNextLineEventName);
        _eventManager.AddListener(this, CutsceneManager.HideCutsceneUIEventName);
        _eventManager.AddListener(this, CutsceneManager.DismissCutsceneEventName);
        _eventManager.AddListener(this, CutsceneManager.SetCharacterUIEventName[0]);
        _eventManager.AddListener(this, CutsceneManager.SetCharacterUIEventName[1]);
        _eventManager.AddListener(this, CutsceneManager.SetCharacterUIEventName[2]);
        _eventManager.AddListener(this, CutsceneManager.ChangeCutsceneAnimationEventName);

        _eventManager.TriggerEvent(new ObjectEvent(EVENT_CUTSCENE_STARTED));

        _timer = 0f;

        // A missing params object is treated the same as allowTransparency being true.
        if (screenParams == null || screenParams.allowTransparency == true)
        {
            // Keeps the authored alpha as the fade target before zeroing it.
            float baseAlpha = scrim.alpha;
            scrim.alpha = 0f;
            TweenAlpha.Begin(scrim.gameObject, CharacterAnimationDuration, baseAlpha);
        }
        else
        {
            scrim.alpha = 1f;
        }

        for (int i = 0; i < letterboxParts.Length; i++)
        {
            letterboxParts[i].alpha = 0f;
            TweenAlpha.Begin(letterboxParts[i].gameObject, 0.75f, 1);
        }


        // Queued last, after listeners are attached and fades have started.
        _eventManager.QueueEvent(new ObjectEvent(CutsceneManager.StartCutsceneEventName, true));

        // Registers for input with priority 100, and DismissCutscene unregisters it; nothing
        // happens if RalveRen.Instance is null.
        RegisterAsInputReceiver();
    }

    /// <summary>
    /// Adds this screen to the UI manager's input processor when RalveRen exists.
    /// </summary>
    private void RegisterAsInputReceiver()
    {
        RalveRen ralveRen = RalveRen.Instance;
        if (ralveRen != null)
        {
            ralveRen.GetUIManager().InputProcessor.RegisterReceiver(this);
        }
    }

    private void UnregisterAsInputReceiver()
    {
        RalveRen ralveRen = RalveRen.Instance;
        if (ralveRen != null)
        {
            ralveRen.GetUIManager().InputProcessor.UnregisterReceiver(this);
        }
    }

    /// <summary>
    /// Handles one subscribed cutscene event by name and always returns false. Any name not matched
    /// here or in SetCharacterUIEventName is ignored.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name == CutsceneManager.ShowNextButtonEventName)
        {
            NextButton.gameObject.SetActive(true);
            DoneButton.gameObject.SetActive(false);
            SkipButton.gameObject.SetActive(true);
        }
        else if (name == CutsceneManager.ShowFinishButtonEventName)
        {
            NextButton.gameObject.SetActive(false);
            DoneButton.gameObject.SetActive(true);
            SkipButton.gameObject.SetActive(false);
        }
        else if (name == CutsceneManager.ShowNextLineEventName)
        {
            CutsceneManager.ShowNextLineEventData eventData = evt.GetData() as CutsceneManager.ShowNextLineEventData;

            // A new line goes into the first slot whose label is disabled. Update enables a label
            // once typing begins, so if every label is enabled the line is not shown.
            for (int i = 0; i < Labels.Length; i++)
            {
                if (!Labels[i].enabled)
                {
                    Labels[i].text = string.Empty;
                    Names[i].text = string.Empty;
                    // A null, empty or normal sprite name gives the normal style; any other name
                    // gives the lantern style.
                    bool normalTalkBubble = true;
                    if (!string.IsNullOrEmpty(eventData.talkBubbleSprite) && eventData.talkBubbleSprite != NormalTalkBubble)
                    {
                        normalTalkBubble = false;
                    }

                    TalkBubbleSyle style = normalTalkBubble ? TalkBubbleStyles[NormalTalkBubble] : TalkBubbleStyles[BlackLanternTalkBubble];

                    string wrappedText;
                    // Only the wrapped output is kept; the label text stays empty here and Update
                    // fills it letter by letter.
                    Labels[i].Wrap(eventData.localizedText, out wrappedText);
                    Names[i].text = eventData.localizedName;
                    Labels[i].color = style.textColor.Color;
                    Names[i].color = style.nameColor.Color;
                    // The chosen bubble fades in at once, ahead of the first letter.
                    CurrentBubbles[i] = normalTalkBubble ? Bubbles[i] : NekronBubbles[i];
                    CurrentBubbles[i].enabled = true;
                    CurrentBubbles[i].alpha = 0;
                    TweenAlpha.Begin(CurrentBubbles[i].gameObject, CharacterAnimationDuration, 1f);

                    // Starts typing in slot i. _timer begins at one delay, so the first letter
                    // appears after about 0.033 seconds of unpaused time.
                    _typeBuffer = wrappedText;
                    _activeLabel = i;
                    _letterCaret = 0;
                    _timer = LettersPerSecondSpeed;
                    SetBubbleDirection(i, eventData.sideOfScreen);
                    break;
                }
            }
        }
        else if (name == CutsceneManager.HideCutsceneUIEventName)
        {
            HideEverything();
        }
        else if (name == CutsceneManager.DismissCutsceneEventName)
        {
            DismissCutscene();
        }
        else
        {
            // The position of the name in SetCharacterUIEventName is the slot index; IndexOf
            // returns -1 when the name is not there.
            int index = Array.IndexOf(CutsceneManager.SetCharacterUIEventName, name);
            if (index >= 0)
            {
                CutsceneManager.SetCharacterEventData eventData = evt.GetData() as CutsceneManager.SetCharacterEventData;
                // A non-empty prefab places or moves a character in the slot; an empty one slides
                // the slot off screen and clears it.
                if (!string.IsNullOrEmpty(eventData.prefab))
                {
                    SetCharacter(index, eventData);
                }
                else
                {
                    AnimateOut(index);
                }
            }
            else if (name == CutsceneManager.ChangeCutsceneAnimationEventName)
            {
                CutsceneManager.AnimationEventData eventData = evt.GetData() as CutsceneManager.AnimationEventData;
                // Skipped when no model is loaded in that slot.
                if (MarketCards[eventData.position].Card != null)
                {
                    SetAnimation(MarketCards[eventData.position].Card.targetObject, eventData.animation, eventData.idleFallback, eventData.duration);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Loads prefab into the card and runs loadedCallback when it has loaded. The handler is added
    /// before ReloadObject, and passing true to EventDelegate.Add makes it run only once.
    /// </summary>
    protected void LoadObjectIntoMarketCard(UI3DObject uiObject, string prefab, int rank, bool enableMaterialOverrides, System.Action loadedCallback)
    {
        EventDelegate.Add(uiObject.onLoaded, () =>
        {
            if (uiObject.Card != null)
            {
                GameObject hero = uiObject.Card.targetObject;

                SetRank(hero, rank);

                if (enableMaterialOverrides == true)
                {
                    EnableMaterialOverrides(hero);
                }

                // Adds a particle sorter on each load so the model's particles draw in front of
                // the scrim.
                UIParticleSorter particleSorter = uiObject.gameObject.AddComponent<UIParticleSorter>();
                particleSorter.position = UIParticleSorter.Position.InFront;
                particleSorter.targetToSortOn = scrim;
            }

            // Runs even when the card ended up with no model.
            loadedCallback?.Invoke();

        }, true);

        uiObject.ReloadObject(prefab);
    }

    /// <summary>
    /// Brings a character into a slot. With forceOffscreen it first snaps to the slot's OffScreen
    /// position so the tween slides it in. When stayOnScreen is false it loads the prefab, loads
    /// the cutscene animator states if there is an Animator, then scales the model and tweens it to
    /// OnScreen. _isAnimating is cleared only when that tween finishes.
    /// </summary>
    private void AnimateIn(int index, bool forceOffscreen, CutsceneManager.SetCharacterEventData eventData)
    {
        UI3DObject uiObject = MarketCards[index];
        GameObject target = uiObject.gameObject;

        if (forceOffscreen)
        {
            target.transform.localPosition = OffScreen[index].localPosition;
        }

        // A character that stays on screen is already in place after SetCharacter's move, so
        // nothing is loaded and typing can resume.
        if (eventData.stayOnScreen == false)
        {
            LoadObjectIntoMarketCard(uiObject, eventData.prefab, eventData.rank, eventData.enableMaterialOverrides, () =>
            {
                Action callback = () =>
                {
                    float heroScale = 1.0f;
                    bool scalingChild = false;
                    // The whole entry sequence is skipped when the card or its model is missing,
                    // and then _isAnimating is left set.
                    if (uiObject != null && uiObject.targetGameObject != null)
                    {
                        // Example: CharacterSize 2 with ModelScale 1.0 gives heroScale 0.85, which
                        // shrinks the model and its particles' start speed and size by 15%; every
                        // other case keeps 1.0.
                        if (eventData.characterViewEntry != null && eventData.characterViewEntry.CharacterSize == 2 && eventData.characterViewEntry.ModelScale == 1.0f)
                        {
                            heroScale = 0.85f;
                            scalingChild = true;
                        }

                        if (scalingChild)
                        {
                            ParticleSystem[] particles = target.GetComponentsInChildren<ParticleSystem>();
                            for (int i = particles.Length; --i >= 0;)
                            {
                                particles[i].startSpeed *= heroScale;
                                particles[i].startSize *= heroScale;
                            }
                        }

                        // Multiplies the model's current scale rather than setting it.
                        uiObject.targetGameObject.transform.localScale *= heroScale;

                        // Scale the Market card depending on resolution 
                        uiObject.transform.localScale = Vector3.one * _scaleForRatio;

                        // QuadOut eases the slide to a stop at the on-screen position.
                        TweenPosition tp = TweenPosition.Begin(target, CharacterAnimationDuration, OnScreen[index].localPosition);
                        tp.method = UITweener.Method.QuadOut;
                        EventDelegate.Add(tp.onFinished, () =>
                        {
                            // _eventManager is null after OnExit, so a screen that has already
                            // closed skips the animation.
                            if (_eventManager != null)
                            {
                                SetAnimation(uiObject.Card.targetObject, eventData.animation, eventData.idleFallback, eventData.animDuration);
                                _isAnimating = false;     // animations are not considered "finished" until tweening completes
                            }
                        }, true);
                    }
                };
                // When the model has an Animator, the callback waits until the cutscene animation
                // states have loaded.
                Animator anim = target.GetComponentInChildren<Animator>();
                if (anim != null)
                {
                    // dynamically load animation states for this context
                    RalveRen ralveRen = RalveRen.Instance;
                    DynamicAnimationLoader loader = ralveRen.GetDynamicAnimationLoader();
                    AnimationStatesByContextManager animStatesManager = ralveRen.GetAnimationStatesByContextManager();

					loader.LoadAnimationStates(animStatesManager.GetStatesFor(CutsceneAnimationContext), anim, callback);
                }
                else
                {
                    // Without an Animator the entry runs at once.
                    callback();
                }
            });
        }
        else
        {
            // Releases the pause on typing and taps that SetCharacter set.
            _isAnimating = false;
        }
    }

    /// <summary>
    /// Slides the slot's card to its OffScreen position, accelerating with QuadIn, and clears its
    /// model when the tween ends. It does not change _isAnimating.
    /// </summary>
    private void AnimateOut(int marketCardIndex)
    {
        Vector3 destination = OffScreen[marketCardIndex].localPosition;

        UI3DObject uiObject = MarketCards[marketCardIndex];
        GameObject target = uiObject.gameObject;

        UITweener.Method method = UITweener.Method.QuadIn;

        TweenPosition tp = TweenPosition.Begin(target, CharacterAnimationDuration, destination);
        tp.method = method;
        EventDelegate.Add(tp.onFinished, () =>
        {
            uiObject.ClearObject();
        }, true);
    }

    /// <summary>
    /// Places or moves the character for one slot and sets _isAnimating until the entry completes
    /// in AnimateIn.
    /// </summary>
    protected void SetCharacter(int marketCardIndex, CutsceneManager.SetCharacterEventData eventData)
    {
        UI3DObject uiObject = MarketCards[marketCardIndex];
        GameObject target = uiObject.gameObject;
        _isAnimating = true;

        // An empty slot has nothing to slide out first.
        if (uiObject.Card == null)
        {
            // nothing here yet, just spawn it in the designated place
            AnimateIn(marketCardIndex, true, eventData);
        }
        else
        {
            // stayOnScreen moves the card from OnScreen[oldScreenPos] to this slot's OnScreen
            // position with QuadInOut; otherwise the current card slides off with QuadIn before
            // the new one enters.
            Vector3 destination = eventData.stayOnScreen ? OnScreen[marketCardIndex].localPosition : OffScreen[marketCardIndex].localPosition;
            UITweener.Method method = (eventData.stayOnScreen ? UITweener.Method.QuadInOut : UITweener.Method.QuadIn);

            if (eventData.stayOnScreen == true)
            {
                target.transform.localPosition = OnScreen[eventData.oldScreenPos].localPosition;
            }

            TweenPosition tp = TweenPosition.Begin(target, CharacterAnimationDuration, destination);
            tp.method = method;
            // After the move, AnimateIn runs without forcing position, because the card is already
            // off screen or already in its place.
            EventDelegate.Add(tp.onFinished, () =>
            {
                if (!string.IsNullOrEmpty(eventData.prefab))
                {
                    AnimateIn(marketCardIndex, false, eventData);
                }
            }, true);
        }
    }

    /// <summary>
    /// Fades out the cutscene and closes it. It slides out slots 0, 1 and 2, which requires at
    /// least three MarketCards, stops input, dismisses any open skip popup, and fades the scrim,
    /// letterbox, labels, bubbles and names.
    /// </summary>
    protected void DismissCutscene()
    {
        AnimateOut(0);
        AnimateOut(1);
        AnimateOut(2);

        // Stops input right away so taps and Back do nothing during the fade-out.
        UnregisterAsInputReceiver();

        if (!string.IsNullOrEmpty(_confirmSkipPopupGuid) && RalveRen.Instance != null)
        {
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(PopupsTendril.DISMISS_POPUP_WITH_ID_EVENT, _confirmSkipPopupGuid));
        }

        // The scrim fade drives closing: when it ends, the closed event is queued and Close runs,
        // which leads to OnExit.
        TweenAlpha ta = TweenAlpha.Begin(scrim.gameObject, CharacterAnimationDuration, 0);
        EventDelegate.Add(ta.onFinished, () =>
        {
            RalveRen ralveRen = RalveRen.Instance;
            if (ralveRen != null)
            {
                ralveRen.GetEventManager().QueueEvent(new ObjectEvent(CutsceneManager.ClosedCutsceneEventName));
            }
            Close();
        }, true);

        for (int i = 0; i < letterboxParts.Length; i++)
        {
            TweenAlpha.Begin(letterboxParts[i].gameObject, 0.75f, 0);
        }

        for (int i = 0; i < Labels.Length; i++)
        {
            UILabel label = Labels[i];
            TweenAlpha.Begin(label.gameObject, CharacterAnimationDuration, 0);
        }

        for (int i = 0; i < Bubbles.Length; i++)
        {
            UISprite label = Bubbles[i];
            TweenAlpha.Begin(label.gameObject, CharacterAnimationDuration, 0);
        }

        for (int i = 0; i < Names.Length; i++)
        {
            UILabel label = Names[i];
            TweenAlpha.Begin(label.gameObject, CharacterAnimationDuration, 0);
        }

        // Queued at the start of the fade; OnExit queues the same event again when the screen
        // closes.
        _eventManager.QueueEvent(new ObjectEvent(EVENT_CUTSCENE_ENDED, true));
    }

    /// <summary>
    /// Clears and disables every label and name, disables both bubble sets, and hides all three
    /// buttons. It leaves characters and the typing state as they are.
    /// </summary>
    protected void HideEverything()
    {
        for (int i = 0; i < Labels.Length; i++)
        {
            UILabel label = Labels[i];
            label.text = string.Empty;
            label.enabled = false;
        }

        for (int i = 0; i < Bubbles.Length; i++)
        {
            UISprite bubble = Bubbles[i];
            bubble.enabled = false;

            UISprite nekronbubble = NekronBubbles[i];
            nekronbubble.enabled = false;
        }

        for (int i = 0; i < Names.Length; i++)
        {
            UILabel label = Names[i];
            label.enabled = false;
        }

        // Buttons stay hidden until a show-next or show-finish event arrives.
        NextButton.gameObject.SetActive(false);
        DoneButton.gameObject.SetActive(false);
        SkipButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// With null, clears the model in every slot. Otherwise it clears only the keys whose value is
    /// true, and each key must be a valid MarketCards index.
    /// </summary>
    protected void HideCharacters(Dictionary<int, bool> hideCharacters)
    {
        if (hideCharacters != null)
        {
            foreach (KeyValuePair<int, bool> kvp in hideCharacters)
            {
                if (kvp.Value)
                {
                    MarketCards[kvp.Key].ClearObject();
                }
            }
        }
        else
        {
            for (int i = 0; i < MarketCards.Length; i++)
            {
                UI3DObject uiObject = MarketCards[i];
                uiObject.ClearObject();
            }
        }
    }

    /// <summary>
    /// Each frame it types at most one letter and fires queued animation actions that are due.
    /// </summary>
    public void Update()
    {
        // Typing pauses while a character is entering and stops when no slot is active.
        if (!_isAnimating && _activeLabel != -1)
        {
            _timer -= Time.unscaledDeltaTime;
            // Example: _timer starts at 0.0333. After a 0.02 s frame it is 0.0133, so no letter is
            // typed. After another 0.02 s it is -0.0067, so one letter is appended and _timer
            // becomes 0.0267.
            if (_typeBuffer.Length > 0 && _typeBuffer.Length != _letterCaret && _timer < 0)
            {
                // Re-enables and fades in the bubble only if something disabled it after
                // HandleEvent showed it.
                UISprite bubble = CurrentBubbles[_activeLabel];
                if (!bubble.enabled)
                {
                    bubble.enabled = true;
                    bubble.alpha = 0;
                    TweenAlpha.Begin(bubble.gameObject, CharacterAnimationDuration, 1f);
                }

                UILabel name = Names[_activeLabel];
                if (!name.enabled)
                {
                    name.enabled = true;
                }

                UILabel label = Labels[_activeLabel];
                if (!label.enabled)
                {
                    label.enabled = true;
                }
                label.text += _typeBuffer[_letterCaret];
                _letterCaret++;
                _timer += LettersPerSecondSpeed;
            }
            // When the caret reaches the end, including at once for empty text, typing resets, the
            // slot is released and ProgressImmediate is queued.
            if (_typeBuffer.Length == _letterCaret)
            {
                _typeBuffer = string.Empty;
                _letterCaret = 0;
                _activeLabel = -1;
                _timer += LettersPerSecondSpeed;
                _eventManager.QueueEvent(new ObjectEvent(CutsceneManager.ProgressImmediateEventName));
            }
        }

        // Due times use real time, matching SetAnimation, so they ignore time scale.
        float currentTime = Time.realtimeSinceStartup;
        for (int i = 0, count = _animQueue.Count; i < count; ++i)
        {
            CutsceneAnimation animTimer = _animQueue[i];
            if (currentTime >= animTimer.timer)
            {
                if (animTimer.animController != null)
                {
                    animTimer.animController.TriggerAction(animTimer.animAction);
                }
                // Decrementing both i and count after RemoveAt makes the loop visit the element
                // that shifted into index i, so no entry is skipped.
                _animQueue.RemoveAt(i);
                --i;
                --count;
            }
        }
    }

    /// <summary>
    /// Tap handler. It is ignored while a character is entering. While a line is typing, a tap
    /// shows the rest of the line at once. Otherwise it asks the manager to advance.
    /// </summary>
    public void OnTapContinue()
    {
        if (_isAnimating)
        {
            return;
        }

        string type = "noName";
        CutsceneManager.CutsceneProgress progress = RalveRen.Instance.GetCutsceneManager().CurrentCutscene;
        if (progress != null)
        {
            type = progress.name;
        }
        RalveRen.Instance.GetTrackingManager().GlobalTrack("custcene", 1, "continue", type);

        // _typeBuffer is non-empty only while a line is typing, so _activeLabel is a valid slot
        // here.
        if (_typeBuffer.Length > 0)
        {
            UILabel label = Labels[_activeLabel];
            label.enabled = true;

            UISprite bubble = CurrentBubbles[_activeLabel];
            if (!bubble.enabled)
            {
                bubble.enabled = true;
                bubble.alpha = 0;
                TweenAlpha.Begin(bubble.gameObject, CharacterAnimationDuration, 1f);
            }

            UILabel name = Names[_activeLabel];
            name.enabled = true;

            // Shows the whole wrapped text at once. _activeLabel stays set until Update sees the
            // empty buffer equal to caret 0 and resets it.
            label.text = _typeBuffer;

            _typeBuffer = string.Empty;
            _letterCaret = 0;
            _eventManager.QueueEvent(new ObjectEvent(CutsceneManager.ProgressImmediateEventName));
        }
        else
        {
            // No line is typing, so the tap acts like the Next button.
            _eventManager.QueueEvent(new ObjectEvent(CutsceneManager.NextButtonEventName));
        }
    }

    /// <summary>
    /// Queues the next-button event for the manager and records the tap under the current
    /// cutscene's name.
    /// </summary>
    public void OnNextClicked()
    {
        _eventManager.QueueEvent(new ObjectEvent(CutsceneManager.NextButtonEventName));

        string type = "noName";
        CutsceneManager.CutsceneProgress progress = RalveRen.Instance.GetCutsceneManager().CurrentCutscene;
        if (progress != null)
        {
            type = progress.name;
        }
        RalveRen.Instance.GetTrackingManager().GlobalTrack("custcene", 1, "next", type);
    }

    /// <summary>
    /// Starts dismissing through the event system and records the skip. It is reached from a button
    /// or from the skip popup's confirm callback.
    /// </summary>
    public void OnSkipContinue()
    {
        // Disables the button that raised the current click, so a repeated press cannot queue
        // dismissal twice.
        UIButton.current.isEnabled = false;
        _eventManager.QueueEvent(new ObjectEvent(CutsceneManager.DismissCutsceneEventName));

        string type = "noName";
        CutsceneManager.CutsceneProgress progress = RalveRen.Instance.GetCutsceneManager().CurrentCutscene;
        if (progress != null)
        {
            type = progress.name;
        }
        RalveRen.Instance.GetTrackingManager().GlobalTrack("custcene", 1, "skipcontinue", type);
    }

    /// <summary>
    /// Fixed priority this screen reports to the input processor.
    /// </summary>
    public int InputReceiverPriority
    {
        get
        {
            return 100;
        }
    }

    /// <summary>
    /// The Back key toggles a skip confirmation. If no popup is open it shows one whose confirm
    /// callback skips the cutscene; if one is open it dismisses it by id. Nothing happens when
    /// RalveRen is missing.
    /// </summary>
    public override void OnBack()
    {
        RalveRen ralveRen = RalveRen.Instance;
        if (ralveRen == null)
        {
            return;
        }

        // The popup's onClosed callback clears the id, so a later Back opens a fresh popup.
        if (string.IsNullOrEmpty(_confirmSkipPopupGuid))
        {
            LocalizationManager localizationManager = ralveRen.GetLocalizationManager();
            _confirmSkipPopupGuid = GenericConfirmController.ShowPopup(
                localizationManager.T("tf_android_skip_title"),
                localizationManager.T("tf_android_skip_description"),
                        (popup) =>
                        {
                            OnSkipContinue();
                            popup.Close();
                        },
                localizationManager.T("tf_android_skip_ok_button"),
                PopupManager.ClosePopup,
                localizationManager.T("tf_android_skip_cancel_button"),
                xButtonEnabled: false,
                UILayerEnums.AndroidDialogLayer,
                cancelButtonEnabled: true,
                importance: 10,
                onClosed: () =>
                {
                    _confirmSkipPopupGuid = null;
                });
        }
        else
        {
            // The id stays set here and is cleared by the popup's onClosed callback.
            ralveRen.GetEventManager().TriggerEvent(new ObjectEvent(PopupsTendril.DISMISS_POPUP_WITH_ID_EVENT, _confirmSkipPopupGuid));
        }
    }

    /// <summary>
    /// Points the slot's bubble toward the speaker and anchors it around the name and text labels.
    /// LEFT and CENTER use the unflipped bubble with LeftBubbleAnchor; every other value uses the
    /// flipped bubble with RightBubbleAnchor.
    /// </summary>
    private void SetBubbleDirection(int bubbleId, int location)
    {
        UISprite bubble = CurrentBubbles[bubbleId];
        UILabel name = Names[bubbleId];
        UILabel text = Labels[bubbleId];
        Rect pos = new Rect();

        if (location == LOCATION_LEFT || location == LOCATION_CENTER)
        {
            // comes from left
            bubble.flip = UIBasicSprite.Flip.Nothing;
            pos = LeftBubbleAnchor;
            name.alignment = NGUIText.Alignment.Left;
        }
        else
        {
            // comes from right
            bubble.flip = UIBasicSprite.Flip.Horizontally;
            pos = RightBubbleAnchor;
            name.alignment = NGUIText.Alignment.Right;
        }

        // RIGHT takes OffsetLeft and LEFT takes OffsetRight. A value outside the three constants
        // leaves the label where it was.
        if (location == LOCATION_RIGHT)
        {
            text.transform.localPosition = OffsetLeft[bubbleId].localPosition;
        }
        else if (location == LOCATION_LEFT)
        {
            text.transform.localPosition = OffsetRight[bubbleId].localPosition;
        }
        else if (location == LOCATION_CENTER)
        {
            text.transform.localPosition = OffsetCenter[bubbleId].localPosition;
        }

        // Very important to NOT set these on a widget with it's FixedAspectRatio enabled! If you do, it will use it's old values to override what you've set. 
        bubble.leftAnchor.Set(text.transform, BubbleAbsoluteAnchor.x, pos.x);
        bubble.rightAnchor.Set(text.transform, BubbleAbsoluteAnchor.width, pos.width);
        bubble.topAnchor.Set(name.transform, BubbleAbsoluteAnchor.y, pos.y);
        bubble.bottomAnchor.Set(text.transform, BubbleAbsoluteAnchor.height, pos.height);

        // Invalidating and then resetting anchors applies the new anchors and positions right away
        // rather than on a later layout pass.
        bubble.Invalidate(true);
        name.Invalidate(true);
        text.Invalidate(true);

        bubble.ResetAndUpdateAnchors();
        name.ResetAndUpdateAnchors();
        text.ResetAndUpdateAnchors();
    }

    /// <summary>
    /// Detaches the nine listeners OnEnter added, queues the ended event, drops the manager
    /// references and shows the floaters again. Tween callbacks still pending afterward check the
    /// null _eventManager.
    /// </summary>
    protected override void OnExit(int direction)
    {
        _eventManager.DetachListener(this, CutsceneManager.ShowNextLineEventName);
        _eventManager.DetachListener(this, CutsceneManager.ShowNextButtonEventName);
        _eventManager.DetachListener(this, CutsceneManager.ShowFinishButtonEventName);
        _eventManager.DetachListener(this, CutsceneManager.HideCutsceneUIEventName);
        _eventManager.DetachListener(this, CutsceneManager.DismissCutsceneEventName);
        _eventManager.DetachListener(this, CutsceneManager.SetCharacterUIEventName[0]);
        _eventManager.DetachListener(this, CutsceneManager.SetCharacterUIEventName[1]);
        _eventManager.DetachListener(this, CutsceneManager.SetCharacterUIEventName[2]);
        _eventManager.DetachListener(this, CutsceneManager.ChangeCutsceneAnimationEventName);

        _eventManager.QueueEvent(new ObjectEvent(EVENT_CUTSCENE_ENDED, true));
        _eventManager = null;
        _assetManager = null;

        // Restores the floaters hidden in OnEnter, if any were found.
        if (_floaters != null)
        {
            _floaters.ShowAll();
            _floaters = null;
        }
    }


    /// <summary>
    /// Triggers anim on the model's CharacterAnimationController. When duration is positive and
    /// anim is not the fallback, it queues idleFallback for later. Example: duration 2 at real time
    /// 10 queues the fallback, and Update triggers it on the first frame at 12 or later. An empty
    /// anim, a null target or a missing controller does nothing.
    /// </summary>
    private void SetAnimation(GameObject targetObject, string anim, string idleFallback, float duration)
    {
        if (string.IsNullOrEmpty(anim))
        {
            return;
        }
        if (targetObject == null)
        {
            return;
        }

        CharacterAnimationController animController = targetObject.GetComponent<CharacterAnimationController>();
        if (animController != null)
        {
            animController.TriggerAction(anim);

            if (duration > 0 && anim != idleFallback)
            {
                float currentTime = Time.realtimeSinceStartup;
                CutsceneAnimation animTimer = new CutsceneAnimation
                {
                    timer = currentTime + duration,
                    animController = animController,
                    animAction = idleFallback,
                };
                _animQueue.Add(animTimer);
            }
        }
    }

    /// <summary>
    /// Clamps rank to 1–5, so 0 becomes 1 and 7 becomes 5, and adds a CharacterRank component if
    /// the model has none.
    /// </summary>
    private void SetRank(GameObject targetObject, int rank)
    {
        if (targetObject == null)
        {
            return;
        }

        rank = Mathf.Clamp(rank, 1, 5);
        CharacterRank characterRank = targetObject.GetComponent<CharacterRank>();
        if (characterRank == null)
        {
            characterRank = targetObject.AddComponent<CharacterRank>();
        }
       
        characterRank.SetupRank(rank);
    }

    /// <summary>
    /// Expects a MaterialOverrideLink on the model and uses the asset manager cached in OnEnter,
    /// also loading VFX.
    /// </summary>
    private void EnableMaterialOverrides(GameObject targetObject)
    {
        MaterialOverrideLink materialOverride = targetObject.GetComponent<MaterialOverrideLink>();
        materialOverride.SetupMaterialOverrides(_assetManager, AlsoLoadVFX: true);
    }
}
