/*
 * Prepares and loads the next scene as a fixed list of step actions, running the current step on
 * each Update. The steps advance _currentStep themselves, but IdleStep does not, so the two idle
 * entries hold the sequence until an asynchronous callback advances it. BundlePreloaded does this
 * after the scene's bundle loads, and PostLoadLevel's completion does it after the scene is
 * active. When a battle instance exists, the phase also waits for its bundles before loading and
 * for its characters before finishing.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// An app phase setting up the scene.
/// </summary>
public class PhaseSceneSetup : Phase
{
    public static bool StallLevel = false;
    private string targetSceneName;
    private RalveRen _app = null;
    private bool _hadBattle = false;
    /// <summary>
    /// Handle from the scene bundle load, kept so Teardown can release it; it is stored even when
    /// the load failed.
    /// </summary>
    private AssetHandle<GameObject> _sceneAssetsHandle;

    private System.Action[] _sceneSetupSteps;
    int _currentStep;
    /// <summary>
    /// Set by PostLoadLevel's completion; Update can finish only after this.
    /// </summary>
    bool _isSceneLoadComplete;

    //--------------------------------------------------------------
    // Public Interface...
    //--------------------------------------------------------------

    //--------------------------------------------------------------
    public PhaseSceneSetup()
        : base()
    {
    }

    //--------------------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
        _app = hostApp as RalveRen;

        _isSceneLoadComplete = false;
        _currentStep = 0;

        _sceneSetupSteps = new System.Action[]
        {
            LoadLoadingSceneStep,
            ClearSceneStep,
            PreloadStep,
            IdleStep,
            WaitForBattleDownloadStep,
            LoadStep,
            IdleStep
        };

        // Clear boot screen progress bar before notifying update on progress
        _app.GetEventManager().QueueEvent(new ObjectEvent(BootScreenHub.ClearDownloadStateEventName, this));
        _app.GetEventManager().QueueEvent(new ObjectEvent(BootScreenHub.SetStatusMessageEventName, "tf_loading_assets"));
    }

    //--------------------------------------------------------------
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        Phase.PhaseResponse result = Phase.PhaseResponse.Normal;

        if (_currentStep < _sceneSetupSteps.Length)
        {
            _sceneSetupSteps[_currentStep]();
        }

        else if (_isSceneLoadComplete)
        {
            BattleAssetManager manager = RalveRen.Instance.GetBattleManager().BattleModel.BattleAssetManager;

            bool battleAssetsLoaded = manager.Active && manager.AllCharactersReady();

            // Without a battle, the phase finishes as soon as the scene is loaded. With one, it
            // also waits until the battle asset manager is active and all characters are ready.
            if (!_hadBattle || battleAssetsLoaded)
            {
                result = Phase.PhaseResponse.Finished;
            }
        }

        return result;
    }

    private void LoadLoadingSceneStep()
    {
        // The level-load scene is loaded only when a current scene id is set.
        if(!string.IsNullOrEmpty(_app.CurrentSceneID))
            SceneManager.LoadScene(_app.GetGlobalConfig().levelLoadScene);

        IncrementStep();
    }

    private void PreloadStep()
    {
        _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Preloading assets..."));

        targetSceneName = _app.GetNextTransition().NextSceneID;

        PreLoadLevel(_app);

        // With a target scene, the bundle callback advances past the following IdleStep; with
        // none, this branch does. Together with the increment below, the index reaches
        // WaitForBattleDownloadStep either way: 2 becomes 3 here and 4 in BundlePreloaded.
        if (!string.IsNullOrEmpty(targetSceneName))
        {
            _app.GetAssetManager().LoadAssetAsync<GameObject>(targetSceneName, BundlePreloaded, null, true, false);
        }
        else
        {
            IncrementStep();
        }

        IncrementStep();
        _app.GetBundledAtlasManager().Setup(_app.GetAssetManager());

        if (_app.GetProfile().OutpostManager.CurrentBattleInstance != null)
        {
            BattleAssetManager manager = _app.GetBattleManager().BattleModel.BattleAssetManager;
            manager.Setup(_app);
            _hadBattle = true;
        }
    }

    private void WaitForBattleDownloadStep()
    {
        bool canContinue = true;

        if (_hadBattle)
        {
            canContinue = false;

            BattleAssetManager manager = _app.GetBattleManager().BattleModel.BattleAssetManager;

            // While the battle asset manager is inactive or its bundles are incomplete, the step
            // repeats on the next Update.
            if (manager.Active) canContinue = manager.AllBundlesDownloaded();
        }

        if (canContinue) IncrementStep();
    }

    private void LoadStep()
    {
        // The completion callback moves past the last IdleStep and flags the load as complete; the
        // increment below moves onto that IdleStep right away.
        _app.CoroutineRunner.StartCoroutine(PostLoadLevel(() =>
        {
            _isSceneLoadComplete = true;

            IncrementStep();
        }));

        IncrementStep();
    }

    private void ClearSceneStep()
    {
        GC.Collect();
        Resources.UnloadUnusedAssets();

        IncrementStep();
    }

    private void IdleStep()
    {
        //do nothing
    }

    private void IncrementStep()
    {
        _currentStep++;
    }

    //--------------------------------------------------------------
    public override void Teardown(BaseApp hostApp)
    {
        RalveRen app = hostApp as RalveRen;

        if (_sceneAssetsHandle != null)
        {
            _sceneAssetsHandle.Release();
            _sceneAssetsHandle = null;
        }

        if (_hadBattle)
        {
            if(null != _app.GetBattleManager().BattleModel) _app.GetBattleManager().BattleModel.BattleAssetManager.Teardown();

            _app.GetBattleManager().TeardownBattle();
            _hadBattle = false;
        }

        app.GetBundledAtlasManager().Teardown();
    }
    // Callback for the main app scene.

    public void BundlePreloaded(AssetHandle<GameObject> handle, object p)
    {
        _sceneAssetsHandle = handle;

        // On a missing handle or an error, the app's AssetSystemPanic is called and the step is
        // not advanced, so the phase stays on IdleStep.
        if (handle == null || !string.IsNullOrEmpty(handle.error))
        {
            _app.AssetSystemPanic(handle != null ? handle.error : null);
            return;
        }

        IncrementStep();
        // Ready to load levels.
    }

    private void PreLoadLevel(RalveRen hostApp)
    {
        // Clears NGUIText's bitmap and dynamic fonts and refreshes every active UIPanel before the
        // new scene loads.
        NGUIText.bitmapFont = null;
        NGUIText.dynamicFont = null;

        UIPanel[] uiPanels = UnityEngine.Object.FindObjectsOfType<UIPanel>();
        foreach (UIPanel uiPanel in uiPanels)
        {
            uiPanel.Refresh();
        }
    }

    public IEnumerator ClearScene()
    {
        yield return null;
        Resources.UnloadUnusedAssets();
    }

    private IEnumerator PostLoadLevel(Action onComplete)
    {
        // No load happens when there is no target or the target is already the active scene; the
        // completion callback still runs after one frame.
        if (!string.IsNullOrEmpty(targetSceneName))
        {
            if (SceneManager.GetActiveScene().name != targetSceneName)
            {
                AsyncOperation loadLevelAsync = SceneManager.LoadSceneAsync(targetSceneName, LoadSceneMode.Single);
                // With activation held back, Unity stops progress at 0.9, so this loop waits until
                // the scene is loaded but not yet shown.
                loadLevelAsync.allowSceneActivation = false;

                while (loadLevelAsync.progress < 0.9f)
                {
                    yield return null;
                }

                RalveRen app = RalveRen.Instance;
                FadeToColorController controller = app.HasGottenThroughLoad ? app.GetFadeToColor() : app.GetFullscreenFadeToColor();

                // Activation is allowed only once the 0.2-second fade to black ends, using the
                // same fader choice as PhaseScenePlay.
                controller.FadeOut(UnityEngine.Color.black, 0.2f,()=>
                {
                    loadLevelAsync.allowSceneActivation = true;
                });


                yield return loadLevelAsync;
            }
        }

        yield return null;

        if (onComplete != null)
        {
            onComplete();
        }

    }

}
