/// <summary>
/// Takes the battle model from the app's battle manager on Setup and releases it on Teardown.
/// </summary>
public class BattleController  {

    private BattleModel _battleMode;

	public BattleController ()
	{
	}

    public void Setup(RalveRen app) 
    {
        _battleMode = app.GetBattleManager().BattleModel;
        Helpers.Unused(_battleMode);
    }

    public void Teardown()
    {
        _battleMode = null;
    }

}
