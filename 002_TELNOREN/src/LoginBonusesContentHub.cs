/*
 * Builds and runs the monthly login calendar. Setup refreshes user data behind a UI pump block;
 * OnBecameActive registers for reward-data events and fills the grid; each event rebuilds the grid
 * unless a collection is running. Clicking today's collectable cell starts DoCollectReward, which
 * blocks input during the server call, plays the cell's animation on this component's coroutine,
 * then rebuilds. The close button stays hidden while a reward is waiting, and reward data stays
 * locked from the first grid build until deactivation.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client behavior for managing the monthly calendar of login rewards
/// </summary>
public class LoginBonusesContentHub : MonoBehaviour, IEventListener
{
    /// <summary>
    /// Profile flag recording that the close-button VFX has already been shown after a collection.
    /// </summary>
    private const string CloseButtonSeenFlag = "LoginBonusCloseButton";

    [SerializeField] private UIGrid iconGrid = null;
    [SerializeField] private LoginBonusIcon iconTemplate = null;
    [SerializeField] private UILabel resetInfoLabel = null;
    [SerializeField] private UIButton closeButton = null;

    [Header("VFX")]
    [SerializeField] private GameObject closeButtonVfx = null;

    [Header("Animation")]
    [SerializeField] private float closeButtonFadeDuration = 0.25f;
    [SerializeField] private UITweener.Method closeButtonFadeMethod = UITweener.Method.EaseOut;

    private List<LoginBonusIcon> icons = new List<LoginBonusIcon>();

    private LoginRewardManager loginRewardManager = null;
    /// <summary>
    /// Last remaining time written to the label, so the per-frame Update reformats the text only
    /// when the value changes.
    /// </summary>
    private long previousRemainingTime = 0;
    /// <summary>
    /// Number of reward days this month; zero keeps the close button hidden unless a collection is
    /// running.
    /// </summary>
    private int numActiveBonuses = 0;

    /// <summary>
    /// True for the whole of DoCollectReward; it blocks grid rebuilds and a second collection, and
    /// keeps the close button visible.
    /// </summary>
    private bool collectionInProgress = false;

    /// <summary>
    /// Makes activation and deactivation run once each per cycle, so listeners are never added or
    /// removed twice.
    /// </summary>
    private bool isSetup = false;
    private RalveRen _app;

    public UIButton CloseButton
    {
        get { return closeButton; }
    }

    /// <summary>
    /// Setup must run first, since this uses _app and loginRewardManager; LoginBonuses.OnEnter
    /// calls them in that order.
    /// </summary>
    public void OnBecameActive()
    {
        if (!isSetup)
        {
            isSetup = true;

            // The template is only a clone source for new cells, so it is hidden from the grid.
            iconTemplate.gameObject.SetActive(false);

            _app.GetEventManager().AddListener(this, "LoginRewardDataLoadedEvent");
            _app.GetEventManager().AddListener(this, "LoginRewardProfileDataUpdatedEvent");

            SetupContent();
            UpdateResetText();

            FloatersUIController floaters = FindObjectOfType(typeof(FloatersUIController)) as FloatersUIController;
            if (floaters != null)
            {
                floaters.HideAll();
            }
        }
    }

    public void OnBecameInactive()
    {
        if (isSetup)
        {
            isSetup = false;

            _app.GetEventManager().DetachListener(this, "LoginRewardDataLoadedEvent");
            _app.GetEventManager().DetachListener(this, "LoginRewardProfileDataUpdatedEvent");

            TeardownContent();

            // Releases the lock that SetupContent took, after the cells are gone.
            loginRewardManager.UnlockLoginRewardData();

            FloatersUIController floaters = FindObjectOfType(typeof(FloatersUIController)) as FloatersUIController;
            if (floaters != null)
            {
                floaters.ShowAll();
            }
        }
    }

    public void Setup(RalveRen app)
    {
        _app = app;
        loginRewardManager = _app.GetLoginRewardManager();

        // Requests fresh user data and plays the popup sound before the grid is built in
        // OnBecameActive.
        UpdateData();

        _app.GetUISoundManager().PlaySound("RewardPopup", 0f, null);
    }

    /// <summary>
    /// StopAllCoroutines ends any running collection before OnBecameInactive removes listeners and
    /// cells.
    /// </summary>
    public void Teardown()
    {
        StopAllCoroutines();
        OnBecameInactive();

        loginRewardManager = null;
    }

    private void UpdateData()
    {
        UIManager uiManager = _app.GetUIManager();
        // The token is released in the UpdateUser callback whether or not the update succeeded.
        string token = uiManager.BlockPump();

        loginRewardManager.UnlockLoginRewardData();
        loginRewardManager.UpdateUser((success) =>
        {
            uiManager.UnblockPump(token);
        });
    }

    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == "LoginRewardDataLoadedEvent" ||
            evt.GetName() == "LoginRewardProfileDataUpdatedEvent")
        {
            // A rebuild during a collection would reconfigure the cell that is still animating;
            // DoCollectReward rebuilds when it finishes.
            if (collectionInProgress == false)
            {
                SetupContent();
            }
        }

        return false;
    }

    private void Update()
    {
        UpdateResetText();
    }

    private void UpdateResetText()
    {
        LocalizationManager loc = _app.GetLocalizationManager();
        // Runs every frame; the label is rebuilt only when the remaining time changes.
        long newRemainingTime = loginRewardManager.GetTimeRemainingUntilReset(ServerTime.Now);
        if (newRemainingTime != previousRemainingTime)
        {
            // The Month enum is zero-based, so March (DateTime month 3) becomes Month value 2,
            // whose name is appended to the key prefix.
            string monthLocalizationKey = "tf_" + (LoginRewardManager.Month)(TimeHelpers.FromUnixTime(ServerTime.Now).Month - 1);
            resetInfoLabel.text = loc.T("tf_reset_info", "time", TimeHelpers.FormatTimeRemaining(loc, newRemainingTime), "month", loc.T(monthLocalizationKey));
        }

        previousRemainingTime = newRemainingTime;
    }

    private void SetupContent()
    {
        // Ignore this request if we're performing a collection
        if (collectionInProgress == true)
        {
            return;
        }

        // Data is locked/unlocked when leaving/entering this UI
        loginRewardManager.LockLoginRewardData();

        // Default current year and month to the "server date"
        System.DateTime d = TimeHelpers.FromUnixTime(loginRewardManager.LastTimeUpdated);
        // Year and month come from the manager's last update time, not the device clock.
        string year = d.Year.ToString();
        LoginRewardManager.Month month = (LoginRewardManager.Month)(d.Month - 1);

        // Get the "days by day index" for this month and year
        List<LoginRewardManager.LoginRewardModel> bonuses = loginRewardManager.GetRewardsForMonth(year, month);

        // A missing month, or data not yet loaded, counts as no bonuses.
        numActiveBonuses = bonuses != null ? bonuses.Count : 0;
        // The button state depends on numActiveBonuses, so it is set only after the count is
        // known.
        SetCloseButtonState();

        // Calendar days start at index 0 (array) and 1 (calendar)
        int currentRewardDay = loginRewardManager.TimesCollectedThisMonth;

        // Create as many days as there are in the calendar
        Helpers.CreateReusableItemsWithPool<LoginBonusIcon>(bonuses != null ? bonuses.Count : 0, icons, iconGrid.transform, () => {return Instantiate(iconTemplate);}, (day, icon) =>
        {
            // currentRewardDay is the number of rewards already taken, which is also the
            // zero-based index of the next one. After 4 collections, index 4 (label day 5) is
            // current and indices 0 to 3 are collected; it is collectable only while the manager
            // allows a collection.
            bool dayIsCollectable = (day == currentRewardDay) && loginRewardManager.CanCollectDailyLoginReward;
            bool dayIsCurrentReward = (currentRewardDay == day);
            bool dayWasCollected = day < currentRewardDay;

            LoginRewardManager.LoginRewardModel data = bonuses[day];

            // Setup the icon
            icon.Setup(
                day + 1,
                dayIsCurrentReward,
                dayIsCollectable,
                dayWasCollected,
                bonuses[day],
                () =>
                {
                    // dayIsCollectable is captured by this closure, so the completion callback's
                    // update changes what a later click on this cell sees.
                    if (dayIsCollectable)
                    {
                        CollectReward(icon, data, (success) =>
                        {
                            // Allow collection again if we fail to complete
                            dayIsCollectable = !success;
                        });
                    }
                }
            );
        });

        // Lays out the pooled cells after the count may have changed.
        iconGrid.Reposition();
    }

    private void SetCloseButtonState()
    {
        // Visible during a collection, which lets DoCollectReward show and fade it in right after
        // success, or when there is at least one reward and nothing left to collect; hidden while
        // today's reward is waiting.
        closeButton.gameObject.SetActive(collectionInProgress || (numActiveBonuses > 0 && !loginRewardManager.CanCollectDailyLoginReward));
    }

    private void FadeCloseButton(float a0, float a1)
    {
        // Tweens the button alpha between a0 and a1 over closeButtonFadeDuration; DoCollectReward
        // calls it with 0 and 1.
        TweenAlpha.Begin(closeButton.gameObject, closeButtonFadeDuration, a1, a0).method = closeButtonFadeMethod;
    }

    private void CollectReward(LoginBonusIcon icon, LoginRewardManager.LoginRewardModel data, System.Action<bool> onComplete)
    {
        StartCoroutine(DoCollectReward(icon, data, onComplete));
    }

    private System.Collections.IEnumerator DoCollectReward(LoginBonusIcon icon, LoginRewardManager.LoginRewardModel data, System.Action<bool> onComplete)
    {
        // A click while another collection runs reports failure at once and changes no state.
        if (collectionInProgress == true)
        {
            onComplete(false);
            yield break;
        }

        bool blocking = false;
        bool success = false;

        collectionInProgress = true;
        blocking = true;

        // Block the client until we receive a response (avoid duplicate collection)
        InputBlocker.PushBlock();

        _app.GetLoginRewardManager().CollectReward((collectionSuccess) =>
        {
            blocking = false;
            success = collectionSuccess;

            // Play the collection sound
            if (_app != null)
            {
                _app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.LoginBonus.ToString()));
            }
        },
        true);

        while (blocking)
        {
            yield return null;
        }

        // Input is unblocked as soon as the response arrives; the animations that follow run with
        // input enabled, while collectionInProgress still rejects repeat collections.
        InputBlocker.PopBlock();

        if (!success)
        {
            // The flag is cleared before SetupContent, which otherwise returns without rebuilding.
            collectionInProgress = false;
            onComplete(false);
            SetupContent();
            yield break;
        }

        // collectionInProgress is still true here, so this makes the close button visible before
        // it fades in.
        SetCloseButtonState();
        FadeCloseButton(0f, 1f);

        ProfileData profileData = _app.GetProfile().ProfileData;
        // The close-button VFX plays only while the profile has not yet seen the flag; a null
        // profile skips it.
        if (profileData != null && !profileData.HasSeen(CloseButtonSeenFlag))
        {
            profileData.TryMarkAsSeen(CloseButtonSeenFlag, _app.GetTrackingManager());
            AddVFXToButton(closeButtonVfx.name, closeButton);
        }

        // Runs the cell's sequence as a coroutine of this component, so the cell's own
        // StopAllCoroutines calls do not interrupt it.
        yield return StartCoroutine(icon.PerformCollectionEffect());

        collectionInProgress = false;
        onComplete(true);
        // The flag is cleared before the rebuild, so the grid refreshes to show the newly
        // collected day.
        SetupContent();
    }

    /// <summary>
    /// Creates a looping effect parented to the button. If the button's sprite already has a draw
    /// call, a further sorter forces the particles in front of that render queue.
    /// </summary>
    private void AddVFXToButton(string vfxName, UIButton button)
    {
        if (_app != null)
        {
            _app.GetVFXManager().CreateEffect<VFXBase>(vfxName, (vfx, param) =>
            {
                if (this != null && vfx != null && button != null)
                {
                    Helpers.MoveVFXToUI(vfx);

                    // Particles
                    UIParticleSorter sorter = vfx.gameObject.AddComponent<UIParticleSorter>();
                    sorter.position = UIParticleSorter.Position.InFront;

                    vfx.SetAttactmentPoints(null, null);
                    vfx.StartEffect(Vector3.zero, Vector3.zero);
                    vfx.isLooping = true;
                    vfx.destroyWhenDead = true;

                    Transform t = vfx.transform;
                    t.parent = button.transform;
                    t.localPosition = Vector3.zero;
                    t.localScale = new Vector3(320f, 320f, 320f);

                    UISprite sprite = button.GetComponent<UISprite>();
                    if (sprite != null && sprite.drawCall != null)
                    {
                        UIParticleSorter particleSorter = vfx.gameObject.AddComponent<UIParticleSorter>();
                        particleSorter.position = UIParticleSorter.Position.InFront;
                        int renderQueue = sprite.drawCall.renderQueue;
                        particleSorter.targetToSortOn = sprite;
                        particleSorter.ForceParticleSort(renderQueue);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Each cell is torn down and then destroyed, and the list is emptied so the next SetupContent
    /// holds no destroyed cells.
    /// </summary>
    private void TeardownContent()
    {
        for (int i = 0; i < icons.Count; ++i)
        {
            icons[i].Teardown();
            Destroy(icons[i].gameObject);
        }

        icons.Clear();
    }
}
