/*
 * Asks the achievement manager for the server's achievements and stays Normal until its callback
 * marks the phase Finished. Update logs an exit message on every call that returns Finished, and
 * pausing the app is ignored.
 */
using Json;

public class PhaseLoadAchievements : Phase
{
    Phase.PhaseResponse _response;
    RalveRen _app;

    public PhaseLoadAchievements():base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        _app = hostApp as RalveRen;
        _response = Phase.PhaseResponse.Normal;
        _app.GetAndroidAchievementManager().GetAchievementsFromServer(callback);
    }

    void callback()
    {
        _response = Phase.PhaseResponse.Finished;
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        if (_response == Phase.PhaseResponse.Finished)
        {
            LoggingManager.Log("Exiting PhaseLoadAchievements...");
        }
        return _response;
    }

    public override void OnApplicationPause(bool paused)
    { }
}
