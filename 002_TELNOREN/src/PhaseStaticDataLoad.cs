/// <summary>
/// Asks every data manager to (re)load its tables through the data manager, then waits for the
/// progression tables, which the user's profile needs, to arrive.
/// </summary>
public class PhaseStaticDataLoad : Phase
{
	private ProgressionDataManager _progression = null;

	public PhaseStaticDataLoad()
		: base()
	{
	}

	public override void Setup(BaseApp hostApp)
	{
		RalveRen app = (RalveRen)hostApp;

		app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Loading game data..."));

		_progression = app.GetProgressionDataManager();
		_progression.ReloadData();
		app.GetCostManager().ReloadData();
		app.GetCurrencyRechargeManager().ReloadData();
		app.GetFTUEManager().ReloadData();
		app.GetInboxManager().ReloadData();
		app.GetKTPlayManager().ReloadData();
		app.GetLoginRewardManager().ReloadData();
		app.GetSoundManager().ReloadData();
		app.GetUISoundManager().ReloadData();
		app.GetSuggestionsManager().ReloadData();
		app.GetWatchtowerRoomManager().ReloadData();
		app.GetLocalNofitDataManager().ReloadData();
		app.GetDailyDripStaticDataManager().ReloadData();
	}

	public override void Teardown(BaseApp hostApp)
	{
		_progression = null;
	}

	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		return (_progression == null || _progression.IsLoaded) ? Phase.PhaseResponse.Finished : Phase.PhaseResponse.Normal;
	}
}
