/*
 * Finishes the scene load and starts play by running a short list of steps, one per Update call.
 * Setup calls FinishSceneLoad and builds the step list. Each step advances _currentStep itself, so
 * the fade-in, the particle clamp and the two events each run once across the first three updates.
 * Update returns Normal on every call, also after the steps are used up, and Teardown tears down
 * the battle and queues SceneStopped.
 */
using System;

/// <summary>
/// An app phase for beginning to play the scene.
/// </summary>
public class PhaseScenePlay : Phase
{
    public static string ScenePlayEventName = "ScenePlaying";
    public static string SceneStopEventName = "SceneStopped";

    //--------------------------------------------------------------
    // Private Members...
    //--------------------------------------------------------------

    private System.Action<RalveRen>[] _playSteps;
    /// <summary>
    /// Index of the next step in _playSteps; only the steps move it.
    /// </summary>
    private int _currentStep;

    //--------------------------------------------------------------
    // Public Interface...
    //--------------------------------------------------------------

    //--------------------------------------------------------------
    public PhaseScenePlay()
        : base()
    {
    }

    //--------------------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
        Helpers.BatsSetFirstRun();

        hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, string.Empty));

        RalveRen app = hostApp as RalveRen;
        app.FinishSceneLoad();

        _currentStep = 0;

        _playSteps = new Action<RalveRen>[]
        {
            FinishSceneStep,
            ClampParticlesStep,
            SendEventStep
        };
    }

    //--------------------------------------------------------------
    public override void Teardown(BaseApp hostApp)
    {
        (hostApp as RalveRen).GetBattleManager().TeardownBattle();

        hostApp.GetEventManager().QueueEvent(new ObjectEvent(SceneStopEventName, null));
    }

    //--------------------------------------------------------------
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        Phase.PhaseResponse result = Phase.PhaseResponse.Normal;

        if (_playSteps != null && _currentStep < _playSteps.Length)
        {
            RalveRen app = hostApp as RalveRen;
            _playSteps[_currentStep](app);
        }

        return result;
    }

    private void IncrementStep()
    {
        _currentStep++;
    }

    private void FinishSceneStep(RalveRen app)
    {
        // The regular fader is used once HasGottenThroughLoad is set, and the fullscreen one
        // before that. This matches PostLoadLevel in PhaseSceneSetup, so the fade-in runs on the
        // same controller that faded out. The flag is set at the end of this step, so later passes
        // pick the regular fader.
        FadeToColorController fader = RalveRen.Instance.HasGottenThroughLoad ? app.GetFadeToColor() : app.GetFullscreenFadeToColor();

        if (fader.IsFadedOut)
        {
            fader.FadeIn(UnityEngine.Color.black, FadeToColorController.STANDARD_FADE_DURATION, null);
        }

        IncrementStep();
        RalveRen.Instance.HasGottenThroughLoad = true;
    }

    private void ClampParticlesStep(RalveRen app)
    {
        int particlesLimit = 1000;
        // The limit is applied only when the quality settings provide MaxEnvParticles. It then
        // replaces maxParticles on every active ParticleSystem in the scene.
        bool limitAvailable = app.GetQualitySettingsManager().GetExtra("MaxEnvParticles", out particlesLimit);

        if (limitAvailable)
        {
            UnityEngine.ParticleSystem[] particles = UnityEngine.Object.FindObjectsOfType<UnityEngine.ParticleSystem>();
            for (int particleIndex = 0; particleIndex < particles.Length; particleIndex++)
            {
                particles[particleIndex].maxParticles = particlesLimit;
            }
        }

        IncrementStep();
    }

    private void SendEventStep(RalveRen app)
    {
        app.GetEventManager().QueueEvent(new ObjectEvent(ScenePlayEventName, null));
        // StartPreloading lets PhasePreloadManagerLoad begin its background Preload if that phase
        // is listening.
        app.GetEventManager().QueueEvent(new ObjectEvent(PhasePreloadManagerLoad.StartPreloadingEventName, null));
        IncrementStep();
    }

    //--------------------------------------------------------------
    private void DebugUpdateTests(RalveRen app)
    {
    }
}
