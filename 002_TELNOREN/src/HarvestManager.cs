/*
 * Tracks when the player last harvested, works out the cooldown and the harvest amount from the
 * app's global config, and sends the harvest request through the profile. The constructor
 * registers the instance with the app, and Teardown removes that registration and drops both
 * references, so nothing else may be called after Teardown. Load restores LastHarvestAt from saved
 * data. DoHarvest sends a profile transaction, and its success callback queues a HarvestResponse
 * event and shows a popup with the granted amount.
 */
using UnityEngine;

public class HarvestManager
{
    private RalveRen _app;
    private Profile _profile;

    public HarvestManager(RalveRen app, Profile profile)
    {
        _app = app;
        _profile = profile;
        _app.AddManagedContainer<HarvestManager>();
    }

    static readonly string HarvestControllerName = "HarvestController";
    static readonly string HarvestActionName = "OnHarvest";
    public static readonly string HarvestResponseEventName = "HarvestResponse";
    public static readonly string HarvestReadyEventName = "HarvestReady";

    public long LastHarvestAt { get; private set; }


    /// <summary>
    /// If 'v' itself is null, we leave the fields as they are.
    /// </summary>
    public void Load(Json.Value v)
    {
        if (!v.IsNull)
        {
            LastHarvestAt = v["LastHarvestAt"].AsLong;
        }
    }

    public void Teardown()
    {
        _app.RemoveManagedContainer<HarvestManager>();
        _app = null;
        _profile = null;
    }

    public int GetSecondsLeftOnCooldown()
    {
        // The long difference is cast to int and clamped at zero below. For example, LastHarvestAt
        // 1000, cooldown 3600 and now 2000 give 2600; once now passes 4600 the result is negative
        // and becomes 0.
        int seconds = (int)(LastHarvestAt + _app.GetGlobalConfig().essenceHarvestCooldownSeconds - ServerTime.Now);
        return Mathf.Max(0, seconds);
    }

    public bool IsHarvestAvailable()
    {
        return GetSecondsLeftOnCooldown() == 0;
    }

    public int GetHarvestAmount(long triumph, out bool noSuperteamsAssigned)
    {
        noSuperteamsAssigned = false;

        int corruptionSum = 0;
        int superteamPowerSum = 0;
        int numTeamsAssigned = 0;
        float playerPowerPercent = 0.0f;

        GlobalConfigManager config = _app.GetGlobalConfig();

        GetOutpostValues(out corruptionSum, out superteamPowerSum, out numTeamsAssigned);

        // player power percent
        playerPowerPercent = Helpers.TriumphToUniversePercent(triumph);

        float corruptionDivisor = config.harvestFormulaOutpostCorruptionDivisor;
        float powerDivisor = config.harvestFormulaSuperteamPowerDivisor;
        float c = config.harvestFormulaAdditive;

        float corruptionResult = corruptionSum / corruptionDivisor;
        float powerResult = superteamPowerSum / powerDivisor;
        // The divisors are floats, so the int sums are not truncated by integer division. For
        // example, corruption 100 / 10 = 10 and power 50 / 25 = 2, times 0.5 gives 6, plus an
        // additive of 1 gives 7, and CeilToInt rounds any fraction up.
        int amount = Mathf.CeilToInt((corruptionResult + powerResult) * playerPowerPercent + c);

        // If no superteam assigned, then the amount is 0
        if (numTeamsAssigned == 0)
        {
            // GetOutpostValues always reports zero teams, so this branch always runs and the
            // amount is always 0 with the flag set.
            amount = 0;
            noSuperteamsAssigned = true;
        }

        return amount;
    }

    void GetOutpostValues(out int corruptionSum, out int superteamPowerSum, out int numTeamsAssigned)
    {
        // There is no player outpost data. With default zeros,
        // the harvest amount will be 0 (progression will be disabled).
        numTeamsAssigned = 0;
        corruptionSum = 0;
        superteamPowerSum = 0;
    }

    public void DoHarvest()
    {
        Json.Value args = Json.Factory.CreateObject();

        // The request carries an empty object, and OnHarvestSuccess runs only as this
        // transaction's success callback.
        _profile.SendProfileTransaction(HarvestControllerName, HarvestActionName, args, OnHarvestSuccess);
    }

    private void OnHarvestSuccess(Json.Value v)
    {
        _app.GetEventManager().QueueEvent(new ObjectEvent(HarvestResponseEventName, v));
        string title = _app.GetLocalizationManager().T("tf_harvest_success_title");
        // The popup's "amount" placeholder is filled from Currencies.HeroPoints in the server
        // response.
        string body = _app.GetLocalizationManager().T("tf_harvest_success_body", "amount", v["Currencies"]["HeroPoints"].AsInt.ToString());

        Helpers.QueueBasicPopup(title, body);
    }
}
