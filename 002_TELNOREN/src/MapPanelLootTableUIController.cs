/*
 * Builds a panel that slides in and shows a battle preview's loot. It has one row per wave boss
 * and labels for currency totals. Show loads the prefab under a parent widget 500 units to the
 * right, calls OnEnter to fill it, then tweens it to the origin and runs the callback. Hide tweens
 * it back out, or skips the tween when forced, before exiting and destroying it. The close button
 * only raises an event, and the PvE panel reacts to it by calling Hide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapPanelLootTableUIController : UIElement {

    /// <summary>
    /// Assigned in OnEnter and cleared in OnExit. Setup reads it, so Setup works only between those
    /// two calls.
    /// </summary>
    private RalveRen _app;

    public static readonly string UIKey = "map.panel.loot";
    /// <summary>
    /// Event raised by the close button. Its data is a bool that means "hide immediately".
    /// </summary>
    public static readonly string MapPanelLootTableCloseEventName = "CloseLootTable";

    public UIGrid lootTableGrid;

    public UILabel coinLabel;
    public UILabel essenceLabel;
    public UILabel pvpLable;
    public UISprite coinSprite;
    public UISprite essenceSprite;
    public UISprite pvpSprite;

    public UIScrollView lootTableScrollView;

    public static MapPanelLootTableUIController Show(UIWidget parent, BattlePreviewInstance battlePreview, Action cb)
    {    	
    	GameObject MapPanelLootTableUIPrefab = Resources.Load<GameObject>("Prefabs/UI/MapPanelLootTableUI");
		MapPanelLootTableUIController mapPanelLootTableUIInstance = FrameworkUIHelpers.InstantiateUIPrefab<MapPanelLootTableUIController>(MapPanelLootTableUIPrefab, parent, false);
		mapPanelLootTableUIInstance.transform.parent = parent.transform;
		// This starting offset equals Hide's tween target, so sliding in and sliding out mirror
		// each other.
		mapPanelLootTableUIInstance.transform.localPosition = Vector3.right * 500.0f;

        // setup current data
        mapPanelLootTableUIInstance.OnEnter((int)AppShell.UITransition.BackIn, battlePreview);

        // animate in
		TweenPosition tweenPosition = TweenPosition.Begin(mapPanelLootTableUIInstance.gameObject, 0.4f, Vector3.zero);
        tweenPosition.method = UITweener.Method.QuadOut;

		// execute callback
		EventDelegate.Add(tweenPosition.onFinished, () => { if (cb != null) { cb(); }}, true);

		return mapPanelLootTableUIInstance;
    }

    /// <summary>
    /// Casts the parameter directly, so it must be a BattlePreviewInstance. The PvE panel also
    /// calls Setup again on its own when a new preview arrives.
    /// </summary>
    protected override void OnEnter(int direction, object param)
    {
        _app = RalveRen.Instance;

        Setup((BattlePreviewInstance) param);
    }

    protected override void OnExit(int direction)
    {
        _app = null;
    }

    public void OnCloseClicked()
	{
		// false asks the listener to tween the panel out instead of removing it at once.
		ObjectEvent objectEvent = new ObjectEvent(MapPanelLootTableCloseEventName, false); // data: immediate display
		RalveRen.Instance.GetEventManager().TriggerEvent(objectEvent);
	}

    public void Setup( BattlePreviewInstance battlePreview) {
		SetupLootTableGrid( battlePreview);
		SetupCashRewards( battlePreview);
    }

    private void SetupLootTableGrid(BattlePreviewInstance battlePreview)
    {
        // set up base nodes
        FrameworkHelpers.ClearChildrenUnderRootObject(lootTableGrid.transform);
        // Repositions and resets scrolling after clearing and again after filling, so the grid and
        // scroll view match the current rows.
        lootTableGrid.Reposition();
        // clear scroll view position so next time open we are at same start point.
        lootTableScrollView.ResetPosition();

        // prefabs
        GameObject mapNodePanelLootTableRowPrefab = Resources.Load<GameObject>("Prefabs/UI/MapPanelLootTableRow");

        List<CharacterInstance> bossCharacters = battlePreview.GetWaveBosses();
        ProtoDBManager protoDB = _app.GetProtoDB();
        LocalizationManager loc = _app.GetLocalizationManager();
        for( int i = 0; i < bossCharacters.Count; i++)
		{
			CharacterInstance boss = bossCharacters[i];
			BattlePreviewInstance.EnemyPotentialRewards potentialRewards = battlePreview.GetPotentialRewardsForEnemyById( boss.ID);

			MapPanelLootTableRowController mapLootTableRow = FrameworkUIHelpers.InstantiateUIPrefab<MapPanelLootTableRowController>(mapNodePanelLootTableRowPrefab, lootTableGrid, false);
            // Passes the row index so the rows can alternate their background.
            mapLootTableRow.Setup(i, boss, potentialRewards, protoDB, loc);    
        }

        lootTableGrid.Reposition();
        lootTableScrollView.ResetPosition();
    }

    /// <summary>
    /// Sums currency rewards by prototype id. For example, Tempus rewards of 100 and 50 give a
    /// Tempus total of 150. TryGetValue sets total to 0 when a key is absent, so each new currency
    /// starts from zero even though total is reused.
    /// </summary>
    private void SetupCashRewards(BattlePreviewInstance battlePreview)
    {
        CharacterAttributeIndex ci = _app.GetCharacterAttributeIndex();

        Dictionary<string, long> currencyTotals = new Dictionary<string, long>();
        // Add the totals of the same currencies together.
        List<Reward> rewards = battlePreview.BattleRewards;
        long total = 0;

        for (int i = 0; i < rewards.Count; i++)
        {
            Reward reward = rewards[i];
            if (reward.Type == "Currency")
            {
                string proto = ci.GetCurrencyProtoIDByType(reward.ID);
                currencyTotals.TryGetValue(proto, out total);
                total += reward.Amount;

                currencyTotals[proto] = total;
            }
        }

        // A currency with no rewards shows 0, because TryGetValue resets total whenever the key is
        // missing.
        currencyTotals.TryGetValue(Currency.TempusProto, out total);
        coinLabel.text = total.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        coinSprite.enabled = true;

        currencyTotals.TryGetValue(Currency.HeroPointsProto, out total);
        essenceLabel.text = total.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);

        // Any PvP reward takes the essence slot. Essence and PvP labels and sprites are toggled as
        // opposite pairs, so only one of them shows.
        bool hasPvp = currencyTotals.TryGetValue(Currency.PvPProto, out total);
        pvpLable.text = total.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        essenceLabel.enabled = !hasPvp;
        essenceSprite.enabled = !hasPvp;
        pvpLable.enabled = hasPvp;
        pvpSprite.enabled = hasPvp;
    }

    public void Teardown()
    {
    }

    /// <summary>
    /// With force set, the callback runs at once; otherwise it runs after a 0.3 s slide out. The
    /// callback calls OnExit (clearing _app), then the caller's callback, then destroys the object.
    /// </summary>
    public void Hide(bool force, Action cb)
	{
		EventDelegate.Callback callback = () =>
		{
			// remove view
			OnExit((int)AppShell.UITransition.BackOut);
			if (cb != null)
			{
				cb();
			}
			Destroy(gameObject);
		};
		if (force)
		{
			callback();
		}
		else
		{
			TweenPosition tweenPosition = TweenPosition.Begin(this.gameObject, 0.3f, Vector3.right * 500.0f);
			tweenPosition.method = UITweener.Method.QuadIn;

			// Execute callback.
			EventDelegate.Add(tweenPosition.onFinished, callback, true);
		}
	}
}
