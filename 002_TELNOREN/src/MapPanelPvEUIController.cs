/*
 * Drives the side panel for a PvE map node, which has one tab per difficulty. Load must come
 * first: it assigns _app, records the node's battles and completion counts, locks tabs, selects a
 * difficulty, subscribes to two events and can open a matchmaking debug panel. Selecting a
 * difficulty resolves the scripted battle and arena. It then starts an async screenshot load and
 * an async battle preview, and their callbacks fill the arena image, boss icons and power score
 * and update any open loot table. OnExit releases the texture, closes the loot table and detaches
 * both listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapPanelPvEUIController : UIElement , IEventListener {

    /// <summary>
    /// The numeric values double as indices into difficultyUIcollections and _battles.
    /// </summary>
    public enum DifficultyLevel
	{
		Easy = 0,
		Medium = 1,
		Hard = 2
	};

    private RalveRen _app;
    /// <summary>
    /// One battle id per difficulty, in enum order. An entry may be null or empty.
    /// </summary>
    private string[] _battles;
    /// <summary>
    /// Completion counts keyed by battle id. A missing key is read as 0, meaning not completed.
    /// </summary>
    private Dictionary<string, int> _completedBattles;
    private string _currentlySelectedBattleID;

    public static readonly string UIKey = "map.panel.pve";

    public UILabel nodeTitleLabel;
    public UILabel recommendedPowerLable;
    public UILabel activeMissionLable;
    public UILabel nodeEnergyCostLabel;
    public UIGrid potentialRewardsGrid;
    public UITexture arenaScreenshotTexture;
    public UIWidget lootTableContainer;
    public UISprite lootButtonSprite;

    public MapPanelDifficultyController[] difficultyUIcollections; // Match to the DifficultyLevel enum.

    protected override void OnEnter( int direction, object param)
    {
    	// OnEnter dereferences _app, which only Load assigns, so Load must have run before this.
    	_app.GetProfile().OutpostManager.CurrentBattleInstance = null;
    }

    protected override void OnExit(int direction)
    {
        if (_textureHandle != null)
        {
            _textureHandle.Release();
            _textureHandle = null;
        }

        _currentBattlePreview = null;

        // Forced, so the loot table disappears without a tween while this panel leaves.
        CloseLootTable(true);

        _app.GetEventManager().DetachListener(this, MapPanelLootTableUIController.MapPanelLootTableCloseEventName);
        _app.GetEventManager().DetachListener(this, MapManager.MapNodeUnfocusEventName);

        if (_mapNodeDebug != null)
        {
            _app.GetUIManager().RemoveFromLayer(AppShellLayer.Game, _mapNodeDebug.gameObject);
            _mapNodeDebug = null;
        }
    }

    private AssetHandle<Texture2D> _textureHandle;
    private MapNodeDebugPanelController _mapNodeDebug;
    private MapPanelLootTableUIController _lootTable;
    private BattlePreviewInstance _currentBattlePreview;

    public void Load( RalveRen app, MapPrototype mapProto, string nodeID, string[] battles, DifficultyLevel difficultyLevel)
    {
        _app = app;

        _battles = battles;

        // Determine which system battle node difficulties are unlocked.
        _completedBattles = _app.GetProfile().MapStateManager.GetBattlesCompleteOnNode(mapProto, nodeID);

        SetupDifficultyButtons();

        // Now select a difficulty level.
        SetSelectedDifficultyLevel(difficultyLevel);

        _app.GetEventManager().AddListener(this, MapPanelLootTableUIController.MapPanelLootTableCloseEventName);
        _app.GetEventManager().AddListener(this, MapManager.MapNodeUnfocusEventName);

        // The debug panel is created once, and only when the matchmaking debug option is on. Later
        // loads reuse it and refill it for the new node.
        if (_mapNodeDebug == null && _app.GetOptionsManager().GetBoolSlow(DebugScreenController.MatchmakingDebugToggle, false))
        {
            GameObject nodeDebug = _app.GetUIManager().AppendToLayer(AppShellLayer.Game, MapNodeDebugPanelController.UIKey, null, null);
            _mapNodeDebug = nodeDebug.GetComponentInChildren<MapNodeDebugPanelController>();
        }

        if ( _mapNodeDebug != null)
        {
            _mapNodeDebug.gameObject.SetActive(true);
            _mapNodeDebug.Populate(mapProto, nodeID);
        }
    }

    /// <summary>
    /// Every tab is told the selected level. The battle id is taken from the tab whose index equals
    /// the level, and it keeps its old value if there is no such tab.
    /// </summary>
    public void SetSelectedDifficultyLevel(DifficultyLevel level)
    {
		for (int i = 0; i < difficultyUIcollections.Length; ++i)
		{
			MapPanelDifficultyController diffUI = difficultyUIcollections[i];
            diffUI.Select(level);
            if (level == (DifficultyLevel)i)
            {
                _currentlySelectedBattleID = diffUI.BattleId;
            }
        }

        ScriptedBattlePrototype scriptedBattle = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_currentlySelectedBattleID);
        LocalizationManager loc = _app.GetLocalizationManager();

        ArenaPrototype arena = _app.GetProtoDB().GetPrototype<ArenaPrototype>(scriptedBattle.Arena);
        nodeTitleLabel.text = ArenaPrototype.GetFullArenaName(loc, arena);

        string screenshotAsset = arena.ScreenshotAsset;
        if (!string.IsNullOrEmpty(screenshotAsset))
        {
            // Hides the image until the new screenshot arrives, and OnArenaScreenshotLoaded then
            // fades it in.
            arenaScreenshotTexture.alpha = 0f;
            _app.GetAssetManager().LoadAssetAsync<Texture2D>(screenshotAsset, OnArenaScreenshotLoaded);
        }

        // Placeholders until the preview loads: a power score of 0 shows "???".
        UpdateRecommendedPowerScore(loc, 0);
        UpdateNumActiveMissions(loc, 0);

        List<Currency> rawCosts = Helpers.GetBattleCost(scriptedBattle, null);
        // Only the first cost in the list is displayed.
        Currency cost  = rawCosts[0];
        nodeEnergyCostLabel.text = cost.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);

        PreviewBattle(_currentlySelectedBattleID);
    }

    private void PreviewBattle(string battleId)
    {
        _app.GetProfile().BattlePreviewManager.FetchPvEBattlePreview(battleId, OnPreviewBattleSuccess);
    }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed component compare equal to null. That lets a
    /// preview arriving after the panel is gone be ignored.
    /// </summary>
    private void OnPreviewBattleSuccess(BattlePreviewInstance preview)
    {
        if (this == null)
        {
            // Panel destroyed; early out.
            return;
        }

        _currentBattlePreview = preview;

        ProtoDBManager protoDB = _app.GetProtoDB();
        LocalizationManager loc = _app.GetLocalizationManager();
        FrameworkHelpers.ClearChildrenUnderRootObject(potentialRewardsGrid.transform);

        // The icon helper takes a list, so a single list is reused: add the boss, render it, clear
        // the list.
        List<CharacterInstance> oneBoss = new List<CharacterInstance>(1);
        List<string> bosses = preview.WaveBosses;
        for (int i = 0; i < bosses.Count; ++i)
        {
            string bossID = bosses[i];
            CharacterInstance boss = preview.GetEnemyById(bossID);
            oneBoss.Add(boss);
            Helpers.AddCharacterUItoComponent(oneBoss, protoDB, potentialRewardsGrid,
                boss.ProtoID, boss.Rank, true, true, Helpers.ElementFragmentSize._95,false);
            oneBoss.Clear();
        }
        potentialRewardsGrid.repositionNow = true;
        potentialRewardsGrid.Reposition();

        int score = preview.GetRecommendedPowerScore();
        UpdateRecommendedPowerScore(loc, score);

        // Keeps an open loot table in step with the newly selected difficulty.
        if (_lootTable != null)
        {
            _lootTable.Setup(_currentBattlePreview);
        }

    }

    /// <summary>
    /// A value of 0 means unknown and shows "???". Otherwise the number is formatted with the
    /// current culture, for example 12500.
    /// </summary>
    private void UpdateRecommendedPowerScore( LocalizationManager loc, int powerScore)
    {
        string value;
        if (powerScore == 0)
        {
            value = "???";
        }
        else
        {
            value = powerScore.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        }
        recommendedPowerLable.text = loc.T("tf_recommended_power_score", "power", value);
    }

    private void UpdateNumActiveMissions(LocalizationManager loc, int numActiveMissions)
    {
        activeMissionLable.text = loc.T("tf_num_active_missions",
            "num", numActiveMissions.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
    }

    /// <summary>
    /// Releases the previous handle before storing the new one, so only the latest screenshot is
    /// held.
    /// </summary>
    private void OnArenaScreenshotLoaded(AssetHandle<Texture2D> handle, object param)
    {
        if (this == null)
        {
            // Panel destroyed; early out.
            return;
        }

        if (_textureHandle != null)
        {
            _textureHandle.Release();
            _textureHandle = null;
        }

        _textureHandle = handle;
        arenaScreenshotTexture.mainTexture = handle.asset as Texture;
        TweenAlpha.Begin(arenaScreenshotTexture.gameObject, 0.3f, 1f);
    }

    /// <summary>
    /// Walks the battles in difficulty order and returns the level of the first non-empty battle
    /// with zero completions. Empty entries are skipped but still advance the level, which is
    /// capped at Hard. For example, with [A, B, C] where A is done and B is not, it returns Medium;
    /// when all are done, it returns Hard.
    /// </summary>
    public DifficultyLevel DetermineCurrentDifficultyLevel()
    {
		DifficultyLevel diffLevel = DifficultyLevel.Easy;
		foreach (string battle in _battles)
		{
			if (!string.IsNullOrEmpty(battle))
			{
				int completed = 0;
				_completedBattles.TryGetValue(battle, out completed);
				if (completed == 0)
				{
					return diffLevel;
				}
			}
			if ((int)diffLevel < (int)DifficultyLevel.Hard)
			{
				diffLevel = diffLevel + 1;
			}
		}
		return diffLevel;
	}

    /// <summary>
    /// Tab 0 is never locked by this rule. Tab i is locked when the battle before it is empty or
    /// not yet completed. Tabs beyond the battle list get no battle and are locked. For example,
    /// with [A, B] and A not completed, tab 1 is locked and tab 2 has no battle and is locked.
    /// </summary>
    private void SetupDifficultyButtons()
    {
		// Now disable battle buttons based on current state of maps / tutorials
		for (int i = 0; i < difficultyUIcollections.Length; ++i)
		{
			bool prevLocked = false;
			if (i > 0 && i < _battles.Length)
			{
				string prevBattle = _battles[i - 1];
				if (!string.IsNullOrEmpty(prevBattle))
				{
					int prevBattleDone = 0;
					_completedBattles.TryGetValue(prevBattle, out prevBattleDone);
					if (prevBattleDone == 0)
					{
						prevLocked = true;
					}
				}
				else
				{
					prevLocked = true;
				}
			}
            MapPanelDifficultyController diffUI = difficultyUIcollections[i];
            if (i < _battles.Length)
            {
                diffUI.Setup(_app, (DifficultyLevel)i, _battles[i], prevLocked);
            }
            else
            {
                diffUI.Setup(_app, (DifficultyLevel)i, null, true);
            }
			
		}
    }

    #region User Input

    public void OnSelectEasy()
	{
        SetSelectedDifficultyLevel(DifficultyLevel.Easy);
	}

	public void OnSelectMedium()
	{
        SetSelectedDifficultyLevel(DifficultyLevel.Medium);
	}

	public void OnSelectHard()
	{
        SetSelectedDifficultyLevel(DifficultyLevel.Hard);
	}

	/// <summary>
	/// Does nothing unless the game is in the watchtower state. Otherwise it opens the team screen
	/// in battle mode for the selected battle.
	/// </summary>
	public void OnBattleClicked()
	{	
		RalveRen app = RalveRen.Instance;
		WatchtowerState watchtowerState = app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if(watchtowerState == null)
		{
			return;
		}

        SuperteamUI2Controller.SuperteamScreenParams param = new SuperteamUI2Controller.SuperteamScreenParams();
        param.isBattle = true;
        param.scriptedBattleID = _currentlySelectedBattleID;
		watchtowerState.GoToUI(SuperteamUI2Controller.UIKey, param, false, null, true);
	}

    #endregion

    #region IEventListener Members

    /// <summary>
    /// An unfocus hides the debug panel and tweens the loot table closed, while the close event
    /// passes its bool through as "immediate". The method always returns false.
    /// </summary>
    public bool HandleEvent(IEvent e)
    {
        if (e.GetName() == MapManager.MapNodeUnfocusEventName)
        {
            // Turn off debug when switching node focus.
            if (_mapNodeDebug != null)
            {
                _mapNodeDebug.gameObject.SetActive(false);
            }

            CloseLootTable(false);
        }
        else if (e.GetName() == MapPanelLootTableUIController.MapPanelLootTableCloseEventName)
        {
            bool immediate = (bool) e.GetData();
            CloseLootTable(immediate);
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Opens the loot table only when none is open and a preview has loaded, and flips the arrow.
    /// In every other case it closes any open table and restores the arrow.
    /// </summary>
    public void OnEnemyLootTableClicked()
    {
        if (_lootTable == null && _currentBattlePreview != null)
        {
            _lootTable = MapPanelLootTableUIController.Show(lootTableContainer, _currentBattlePreview, null);
            lootButtonSprite.flip = UIBasicSprite.Flip.Horizontally;
        }
        else
        {
            CloseLootTable(false);
            lootButtonSprite.flip = UIBasicSprite.Flip.Nothing;
        }
        
    }
    /// <summary>
    /// Drops the reference at once, even while Hide may still be tweening, so a later click can
    /// open a new table.
    /// </summary>
    public void CloseLootTable(bool force)
    {
        if (_lootTable != null)
        {
            _lootTable.Hide(force, null);
            _lootTable = null;
        }
    }

}
