/*
 * Shows the reward won from a daily spin, with a cost button to spin again and a close button.
 * ShowFromRewards packs the reward and two callbacks into a DailySpinRewardsPopupHubData and
 * queues the popup, and Setup checks the type before handing the data to OnSetup. OnSetup
 * configures the cost button from the spin controller, builds the reward icon, adds a found-count
 * banner when the reward matches the current search target, reveals the contents and scales the
 * popup in. SpinButtonClick and CloseButtonClick each call their stored callback and then close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailySpinRewardsPopupHub : PopupBehaviour
{
    public UIGrid buttonGrid;
    public UIGrid currencyGrid;
    public UILabel titleLabel;
    public UILabel locationLabel;
    public CurrencyButton scanButton;

    DailySpinRewardsPopupHubData _data;

    public UIGrid CardPositionGrid;
    public UIScrollView RewardScrollList;
    public GameObject SearchingForGob;

    private RalveRen _app;

    private List<UIWidget> cards = new List<UIWidget>();

    public static readonly string UIKey = "rewards.ui.dailyspin";

    public Action spinButtonAction;
    public Action closeButtonAction;

    protected override void Setup(IPopupData _data, bool permanent)
    {
        base.Setup(_data, permanent);

        var data = _data as DailySpinRewardsPopupHubData;
        if (data != null)
        {
            OnSetup(data);
        }
        else
        {
            // With the wrong data type OnSetup isn't called, so _data and both callbacks stay
            // unset.
            Debug.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + GetType().Name);
        }
    }

    public static void ShowFromRewards(Reward reward, Action buttonAction, Action onClose)
    {
        var data = new DailySpinRewardsPopupHubData();
        data.uiKey = UIKey;
        data.reward = reward;
        data.spinButtonAction = buttonAction;
        data.closeButtonAction = onClose;

        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, data, 150, 50);
    }


    public void OnSetup(DailySpinRewardsPopupHubData param)
    {
        _data = param;
        _app = RalveRen.Instance;

        // cancel stays null when the player can afford the spin. Otherwise it is a callback that
        // closes this popup, passed as the button's last argument.
        Action cancel = null;
        var currencyCost = _app.GetDailySpinUIController().GetCost();
        if (!_app.GetProfile().CanAfford(currencyCost))
        {
            cancel = () =>
            {
                Close();
            };
        }

        scanButton.UpdateCurrency(_app.GetDailySpinUIController().GetCost(), 
            _app.GetLocalizationManager().T("tf_dailyspin_rewards_scanagain"), 
            string.Empty, 
            string.Empty, 
            -1, 
            false,
            new List<Currency>(),
            true,
            null,
         true, cancel);

        IUIStates cs = GetComponent<IUIStates>();

        if (currencyGrid != null)
        {
            currencyGrid.Reposition();
        }

        _app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, "DailySpinRewardPopup"));

        // A null callback in the data leaves the matching field unchanged.
        if (_data.spinButtonAction != null)
        {
            spinButtonAction = _data.spinButtonAction;
        }
        if (_data.closeButtonAction != null)
        {
            closeButtonAction = _data.closeButtonAction;
        }

        SearchingForData findState = _app.GetFindDataManager().CurrentProtoIdSearchingFor;
        Reward reward = _data.reward;
        // The icon may be null, and every later use of fragment checks for that.
        ItemRewardIconHub fragment = Helpers.CreateItemUIElementForReward(_app, reward, currencyGrid, CardPositionGrid, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, true);

        if (fragment != null)
        {
            cards.Add(fragment.GetComponentInChildren<UISprite>());
        }

        // fragment can be null here, in which case there is no animation controller to set up.
        CurrencyAnimationController items = fragment != null ? fragment.GetComponent<CurrencyAnimationController>() : null;
        if (items != null && cs != null)
        {
            items.NoVisibleAnimation = false;
        }

        if (items != null)
        {
            items.LabelFade = false;
        }
        // The banner appears only when both the searched proto ID and the rank match the reward.
        if (fragment != null && findState != null && string.Compare(findState.ProtoId, reward.ID) == 0 && findState.Rank == reward.Rank)
        {
            AddSearchingForBanner(fragment, reward, findState.Amount);
        }

        if (buttonGrid != null)
        {
            buttonGrid.Reposition();
        }

        // When the popup has an IUIStates, that component reveals everything. Otherwise each
        // CurrencyAnimationController under the currency grid is revealed on its own.
        if (cs != null)
        {
            cs.SetVisible(true, null, _data.noAnimation);
        }
        else if (currencyGrid != null)
        {
            CurrencyAnimationController[] animControllers = currencyGrid.GetComponentsInChildren<CurrencyAnimationController>();
            foreach (var anim in animControllers)
            {
                anim.NoVisibleAnimation = false;
                anim.SetVisible(true, null, _data.noAnimation);
            }
        }

        // The popup starts at 1% scale, waits 0.001 s, grows to 1.1 over 0.2 s, then settles to 1
        // over 0.05 s.
        transform.localScale = new Vector3(0.01f, 0.01f);

        TweenWait tweenWait = TweenWait.Begin(gameObject, 0.001f);

        tweenWait.AddOnFinished(() =>
        {
            TweenScale tw = TweenScale.Begin(gameObject, 0.2f, new Vector3(1.1f, 1.1f));

            tw.AddOnFinished(()=>{
                TweenScale.Begin(gameObject, 0.05f, new Vector3(1f, 1f));
            });
        });
    }

    private bool AddSearchingForBanner(ItemRewardIconHub fragment, Reward r, int amount)
    {
        int currAmount = 0;
        int wantedAmount = amount;

        // The current count comes from shard or material inventory. Any other reward type logs an
        // error and returns false without a banner.
        if (r.Type == "Shard")
        {
            string heroId = _app.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(r.ID);
            HeroRankUpController rankUpController = _app.GetHeroRankUpController();
            currAmount = rankUpController.GetCurrentShards(heroId, _app.GetProfile());
        }
        else if (r.Type == "Material")
        {
            HeroGearController heroGearController = _app.GetHeroGearController();
            currAmount = heroGearController.GetMaterialInventoryCount(r.ID, r.Rank, _app.GetProfile());
        }
        else
        {
            LoggingManager.LogError(string.Format("RewardsPopupHub.AddSearchingForBanner: The reward type {0} is not handled", r.Type));
            return false;
        }

        if (SearchingForGob != null)
        {
            GameObject rankMarkerGob = GameObject.Instantiate(SearchingForGob);
            rankMarkerGob.transform.SetParent(fragment.transform);
            rankMarkerGob.transform.localPosition = new Vector3(0f, 50f, 0f);
            rankMarkerGob.transform.localScale = Vector3.one;
            rankMarkerGob.SetActive(true);

            UILabel label = rankMarkerGob.GetComponent<UILabel>();
            // currAmount and wantedAmount are passed under the names "num" and "de", for example 3
            // and 10.
            label.text = _app.GetLocalizationManager().T("tf_found", new string[] { "num", currAmount.ToString(), "de", wantedAmount.ToString() });
            return true;
        }

        return false;
    }

    public void SpinButtonClick()
    {
        spinButtonAction();
        Close();
    }
   

    public void CloseButtonClick()
    {
        closeButtonAction();
        Close();
    }

    /// <summary>
    /// Carries the reward, the two button callbacks and the animation flag from ShowFromRewards
    /// into OnSetup.
    /// </summary>
    public sealed class DailySpinRewardsPopupHubData : IPopupData
    {
       public Reward reward;
       public Action spinButtonAction;
       public Action closeButtonAction;
       public bool noAnimation;
       public string uiKey = string.Empty;
    }
}
