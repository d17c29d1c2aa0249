/*
 * Holds the daily spin state fetched from the server (sector rewards, cost, rollover time and the
 * last collected reward), and loads the spin's foreground and background textures chosen by screen
 * ratio. Setup must run first to supply _app. RefreshSpinData starts any texture loads not yet
 * done, plus the info request, whose reply SaveSpinInfo stores before raising
 * DailySpinControllerInfoLoaded. CollectSpinReward sends the current cost. On success,
 * SaveSpinCollect records the reward and sector, asks for fresh info and raises
 * DailySpinCollectSuccess.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailySpinUIController
{
    private RalveRen _app;

    private List<Reward> sectorRewards;

    private Reward collectedReward;
    private int collectedSector;

    private CostManager.Cost spinCost;
    private long nextRolloverTime;

    public static readonly string DailySpinControllerInfoLoaded = "DailySpinControllerInfoLoaded";

    public static readonly string DailySpinCollectSuccess = "DailySpinCollectSuccess";

    public bool dataLoaded = false;
    bool spinInfoRequestInFlight = false;

    private bool is4_3;

    public bool FGLoadComplete = false;
    public bool BGLoadComplete = false;

    public AssetHandle<Texture2D> FGHandle;
    public AssetHandle<Texture2D> BGHandle;


    public void Setup(RalveRen app)
    {
        _app = app;
        // A 4:3 screen picks the "ipad" textures; any other ratio picks the "iphone" ones.
        is4_3 = AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3;
        dataLoaded = false;
        spinInfoRequestInFlight = false;
    }

    public void FGLoaded(AssetHandle<Texture2D> handle, object p)
    {
        FGHandle = handle;
        FGLoadComplete = true;
    }

    public void BGLoaded(AssetHandle<Texture2D> handle, object p)
    {
        BGHandle = handle;
        BGLoadComplete = true;
    }

    public void Teardown()
    {
        _app = null;
    }

    /// <summary>
    /// Reports false until the first info reply has set spinCost.
    /// </summary>
    public bool FreeSpinAvailable()
    {
        if (spinCost != null)
            return spinCost.IsFree();
        else return false;
    }

    /// <summary>
    /// Needs spinCost, which only SaveSpinInfo sets, so this must not run before the info has
    /// loaded.
    /// </summary>
    public List<Currency> GetCost()
    {
        return spinCost.AsList();
    }

    public void RefreshSpinData()
    {
        // The completion flags are set only in the load callbacks, so a refresh made while a load
        // is pending starts another load of the same texture.
        if (!FGLoadComplete)
        {
            if (is4_3)
            {
                _app.GetAssetManager().LoadAssetAsync<Texture2D>("dailyspin_ipad_fg", FGLoaded);
            }
            else
            {
                _app.GetAssetManager().LoadAssetAsync<Texture2D>("dailyspin_iphone_fg", FGLoaded);
            }
        }

        if (!BGLoadComplete)
        {
            if (is4_3)
            {
                _app.GetAssetManager().LoadAssetAsync<Texture2D>("dailyspin_ipad_bg", BGLoaded);
            }
            else
            {
                _app.GetAssetManager().LoadAssetAsync<Texture2D>("dailyspin_iphone_bg", BGLoaded);
            }
        }

        // This keeps only one info request in flight at a time. A request that fails clears
        // the flag, so a later refresh requests the info again.
        if (!spinInfoRequestInFlight)
        {
            spinInfoRequestInFlight = true;
            _app.GetProfile().GetDailySpinInfo(SaveSpinInfo, SpinInfoFailed);
        }
    }

    private void SpinInfoFailed(string err)
    {
        spinInfoRequestInFlight = false;
    }

    public void SaveSpinInfo(Json.Value v)
    {
        // Each reply replaces the list rather than adding to it.
        sectorRewards = new List<Reward>();
        v["rewards"].ForeachArray(delegate(int index, Json.Value val)
        {
            Reward reward = RewardFactory.CreateFromJson(val);
            sectorRewards.Add(reward);
        });

        spinCost = new CostManager.Cost();
        spinCost.Init(v["cost"]);

        nextRolloverTime = v["nextRollover"].AsLong;

        dataLoaded = true;
        spinInfoRequestInFlight = false;

        _app.GetEventManager().TriggerEvent(new ObjectEvent(DailySpinControllerInfoLoaded));
    }

    public List<Reward> GetSectorRewards()
    {
        return sectorRewards;
    }

    public long GetTimeTillRefresh()
    {
        // The result is in the units of the server time, for example a rollover of 1000 and a
        // current time of 940 give 60. It turns negative once the rollover has passed.
        return nextRolloverTime - _app.GetNetworkManager().CurrentServerTimeUtc;
    }

    public void CollectSpinReward()
    {
        // Tracking is recorded as soon as the request is sent, whether or not the collect
        // succeeds.
        _app.GetProfile().GetDailySpinRewards(spinCost, SaveSpinCollect, SpinCollectFailed);
        _app.GetTrackingManager().TrackDailySpin(spinCost.AsList());
    }

    public void SaveSpinCollect(Json.Value v)
    {
        collectedReward = RewardFactory.CreateFromJson(v["reward"]);
        collectedSector = v["sector"].AsInt;

        // Asks for new info after a collect. If an info request is already in flight, only the
        // texture checks run.
        RefreshSpinData();

        _app.GetEventManager().TriggerEvent(new ObjectEvent(DailySpinCollectSuccess));
    }

    public void SpinCollectFailed(string err)
    {
        LocalizationManager lm = _app.GetLocalizationManager();
        // The server's error string is passed through lm.T as the popup message.
        Helpers.QueueBasicPopup(lm.T("tf_purchase_failed"), lm.T(err), null, null, true, 10); 
    }

    public Reward GetCollectedReward()
    {
        return collectedReward;
    }

    public int GetCollectedSector()
    {
        return collectedSector;
    }
}
