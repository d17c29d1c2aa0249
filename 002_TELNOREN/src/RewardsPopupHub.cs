/*
 * Shows a popup of rewards. ShowFromRewards packs the rewards, flow type, text keys and close
 * action into RewardsPopupHubData and queues it under UIKey. Setup unwraps that data and calls
 * OnSetup. OnSetup sorts the rewards and builds one icon per reward. It adds a found/needed banner
 * to the item currently being searched for, lays out the grids and scroll view, and fills the
 * labels through SetupFromStore. Contents are then revealed through an IUIStates on the same
 * object (RewardsAnimationController implements one), or otherwise through each
 * CurrencyAnimationController in the grid, ending with a small scale pop. TriggerFlashAnimation is
 * separate: it spawns a looping impact effect sorted behind the background.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardsPopupHub : PopupBehaviour
{
    /// <summary>
    /// Wrapper carried through the popup manager. Setup rejects any other IPopupData type.
    /// </summary>
    public sealed class RewardsPopupHubData : IPopupData
    {
        public RewardsV2UIController.RewardsFlowData FlowData;
    }

    public UIGrid buttonGrid;
    public UIGrid currencyGrid;

    public UILabel titleLabel;
    public UILabel locationLabel;
    public UILabel buttonLabel;

    public UIButton centerButton;

    /// <summary>
    /// Set first in OnSetup. SetupFromStore and the noAnimation check read it, so it must be set
    /// before they run.
    /// </summary>
    private RewardsV2UIController.RewardsFlowData _data;

    public UIGrid CardPositionGrid;
    public UIScrollView RewardScrollList;
    public GameObject SearchingForGob;
    public UISprite BackGround;

    /// <summary>
    /// Used both as the popup queue key and as the flow data's uiKey.
    /// </summary>
    public static readonly string UIKey = "rewards.ui.nobattle";

    /// <summary>
    /// The flash VFX
    /// </summary>
    public GameObject vfxCenter;


    /// <summary>
    /// The flash causes during battle only
    /// </summary>
    private VFXBase _vfxFlash;


    /// <summary>
    /// Setup the popup behavior
    /// </summary>
    /// <param name="_data"></param>
    /// <param name="permanent"></param>
    protected override void Setup(IPopupData _data, bool permanent)
    {
        // The base setup runs before the data is read.
        base.Setup(_data, permanent);

        RewardsPopupHubData data = _data as RewardsPopupHubData;
        if (data != null)
        {
            OnSetup(data.FlowData);
        }
        else
        {
            // Null or wrong data is only logged. OnSetup is skipped, so no items, labels or button
            // handler are set.
            Debug.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + GetType().Name);
        }
    }

    private List<UIWidget> cards = new List<UIWidget>();

    /// <summary>
    /// Shows the rewards from rewards.
    /// </summary>
    /// <param name="rewards">Rewards.</param>
    /// <param name="flowType">Flow type.</param>
    /// <param name="titleLocKey">Title loc key.</param>
    /// <param name="headerLocKey">Header loc key.</param>
    /// <param name="onClose">On close.</param>
    public static void ShowFromRewards(List<Reward> rewards, RewardsV2UIController.RewardsFlowType flowType, string titleLocKey, string headerLocKey, Action onClose, string groupIdentifier = null, string buttonLocText = null)
    {
        // onClose is stored in the flow data and also passed to QueuePopup.
        RewardsPopupHubData data = new RewardsPopupHubData
        {
            FlowData = new RewardsV2UIController.RewardsFlowData
            {
                uiKey = RewardsPopupHub.UIKey,
                rewards = rewards,
                type = flowType,
                onClose = onClose,

				titleText = titleLocKey,
                headerText = headerLocKey,
                buttonText = buttonLocText
            }

        };

        // groupIdentifier is optional and is forwarded as the popup's UI group.
        RalveRen.Instance.GetPopupManager().QueuePopup(RewardsPopupHub.UIKey, data, 150, 50, onClose, uiGroupIdentifier: groupIdentifier);
    }

    /// <summary>
    /// Called when popup is setup, called by outside code
    /// </summary>
    /// <param name="param"></param>
    public void OnSetup(RewardsV2UIController.RewardsFlowData param)
    {
        _data = param;

        RalveRen app = RalveRen.Instance;

        // Looks for an IUIStates on this same GameObject. Its presence chooses the reveal path
        // below and whether item controllers get NoVisibleAnimation cleared.
        IUIStates states = GetComponent<IUIStates>();
        if (currencyGrid != null)
        {
            // The grid and scroll view are laid out once before the items are added and again
            // after.
            currencyGrid.Reposition();
        }
        RewardScrollList.ResetPosition();
        app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, "RewardPopup"));

        //Sets up the reward items
        SearchingForData searching = app.GetFindDataManager().CurrentProtoIdSearchingFor;
        int numberOfNonCurrencyRewards = 0;
        // List.Sort reorders the caller's list in place using Reward.Compare.
        _data.rewards.Sort(Reward.Compare);

        for (int i = 0; i < _data.rewards.Count; i++)
        {
            var reward = _data.rewards[i];

            // For example, rewards of type Currency, Shard and XP give a count of 1.
            if (reward.Type != "Currency" && reward.Type != "XP")
                numberOfNonCurrencyRewards++;

            // Both grids are passed, and the helper places the icon. A null result is skipped
            // below.
            ItemRewardIconHub item = Helpers.CreateItemUIElementForReward(app, reward, currencyGrid, CardPositionGrid, Helpers.ElementFragmentSize._95,styleAsNew: false, overrideDecorator: ItemRewardIconHub.DecoratorDisplayMask.ALL);
            
            // A null item is skipped, since the steps below all use the item.
            if (item == null)
                continue;
            cards.Add(item.GetComponentInChildren<UISprite>());
            var animancustom = item.GetComponent<CurrencyAnimationController>();
            // Items keep their own hidden-start behaviour unless this popup has an IUIStates.
            // LabelFade is turned off for every item that has a controller.
            if(animancustom!=null && states!=null)
            animancustom.NoVisibleAnimation = false;
            if (animancustom != null)
                animancustom.LabelFade = false;

            // Show the searching for banner
            if (searching != null
                && string.Compare(searching.ProtoId, reward.ID) == 0
                && searching.Rank == reward.Rank)
            {
                // The banner appears only when both the proto id and the rank match the search.
                // Amount is the number needed.
                AddSearchingForBanner(item, reward, searching.Amount);
            }

        }
        RewardScrollList.ResetPosition();

        if (currencyGrid != null)
        {
            currencyGrid.Reposition();

            // When the scroll view can scroll horizontally, the grid and the content are
            // left-pivoted so the list starts at its left edge instead of centred.
            if (RewardScrollList.shouldMoveHorizontally)
            {
                currencyGrid.pivot = UIWidget.Pivot.Left;
                RewardScrollList.contentPivot = UIWidget.Pivot.Left;
            }

            currencyGrid.Reposition();
        }
        RewardScrollList.ResetPosition();
        // Labels and the button handler are set after layout.
        SetupFromStore();

        //Make sure our button grid is properly positioned - mainly to make sure it's the final menu item.
        if (this.buttonGrid != null)
        {
            buttonGrid.Reposition();
        }

        if (states != null)
        {
            // noAnimation from the flow data is forwarded as the Immediate flag.
            states.SetVisible(true, null, _data.noAnimation);
        }
        else if (this.currencyGrid != null)
        {
            var currencyChildren = currencyGrid.GetComponentsInChildren<CurrencyAnimationController>();
            foreach (var child in currencyChildren)
            {
                child.NoVisibleAnimation = false;
                child.SetVisible(true, null, _data.noAnimation);
            }
        }


        // The popup pops in: from scale 0.01 to 1.1 over 0.2 s, then to 1.0 over 0.05 s.
        this.transform.localScale = new Vector3(0.01f, 0.01f);
        
        // A 0.001 s TweenWait defers the first scale tween until the wait finishes.
        TweenWait wait = TweenWait.Begin(this.gameObject, 0.001f);
        wait.AddOnFinished(delegate(){
            TweenScale scale = TweenScale.Begin(this.gameObject, 0.2f, new Vector3(1.1f, 1.1f));
            
            scale.AddOnFinished(delegate() {
                TweenScale.Begin(this.gameObject, 0.05f, new Vector3(1.0f, 1.0f));              
            });
        });
    }

    /// <summary>
    /// Adds the banner showing the owned and needed amount of the item being searched for.
    /// </summary>
    /// <param name="fragment"></param>
    /// <param name="r"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    private bool AddSearchingForBanner(ItemRewardIconHub fragment, Reward r, int amount)
    {
        // Only Shard and Material rewards are handled. Any other type is logged and returns false
        // with no banner.
        RalveRen app = RalveRen.Instance;
        // Get the current amount
        int currentAmount = 0;
        // Compare it to specific number in search to show amount of number, if more than 1 search
        int needAmount = amount;

        if (r.Type == "Shard")
        {
            // A shard id is mapped to its character proto id, and the owned shard count is read
            // for that character.
            string characterProtoId = app.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(r.ID);
            HeroRankUpController rankUpController = app.GetHeroRankUpController();

            currentAmount = rankUpController.GetCurrentShards(characterProtoId, app.GetProfile());
        }
        else if (r.Type == "Material")
        {
            HeroGearController geaControl = app.GetHeroGearController();
           currentAmount = geaControl.GetMaterialInventoryCount(r.ID, r.Rank, app.GetProfile());
        }
        else
        {
            LoggingManager.LogError(string.Format("RewardsPopupHub.AddSearchingForBanner: The reward type {0} is not handled", r.Type));
            return false;
        }

        // Returns true only when a banner label was created. It returns false when no banner
        // template is assigned.
        if (SearchingForGob != null)
        {
            // The copy is parented to the item, placed 50 units above its centre and activated, so
            // it shows even if the template is inactive.
            GameObject go = GameObject.Instantiate(SearchingForGob);
            go.transform.SetParent(fragment.transform);
            go.transform.localPosition = new Vector3(0, 50, 0);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);


            UILabel label = go.GetComponent<UILabel>();
            // With 3 owned and 10 needed, the "tf_found" key gets num = "3" and de = "10".
            label.text = app.GetLocalizationManager().T("tf_found", new string[]
            {
                "num", currentAmount.ToString(),
                "de", needAmount.ToString()
            });
            return true;
        }
        return false;
    }
    /// <summary>
    /// Setup from store.
    /// </summary>
    private void SetupFromStore()
    {
        LocalizationManager localize = RalveRen.Instance.GetLocalizationManager();
        // Null or empty texts fall back to the "tf_rewards" and "tf_collect" keys. Values the
        // caller passes are also looked up as keys.
        this.titleLabel.text = localize.T(string.IsNullOrEmpty(_data.titleText) ? "tf_rewards" : _data.titleText);
        this.locationLabel.text = localize.T(string.IsNullOrEmpty(_data.headerText) ? "tf_rewards" : _data.headerText);
        this.buttonLabel.text = localize.T(string.IsNullOrEmpty(_data.buttonText) ? "tf_collect" : _data.buttonText);

        // EventDelegate.Set replaces the existing click handlers, so repeated setups do not stack
        // Close calls.
        EventDelegate.Set(this.centerButton.onClick, new EventDelegate.Callback(this.Close));
    }

    public void TriggerFlashAnimation()
    {

        // Does nothing when no centre anchor is assigned.
        if (vfxCenter == null ) return; 

        var vfxmgr = RalveRen.Instance.GetVFXManager();
        // The effect is requested by name. Each callback overwrites _vfxFlash, so the field holds
        // the latest flash.
        vfxmgr.CreateEffect<VFXBase>("VFX_Reward_PopUp_Impact", delegate(VFXBase v, object param)
        {
            _vfxFlash = v;

            Helpers.MoveVFXToUI(_vfxFlash);
            _vfxFlash.SetAttactmentPoints();
            _vfxFlash.StartEffect();

            _vfxFlash.transform.parent = vfxCenter.transform;
            _vfxFlash.transform.position = vfxCenter.transform.position;
            // Unlike the star glow, this effect loops, and its sorter keeps it behind the
            // background continuously.
            _vfxFlash.isLooping = true;
            UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();

            sorter.targetToSortOn = BackGround;
            sorter.position = UIParticleSorter.Position.Behind;
            sorter.continuous = true;

        });
    }
}
