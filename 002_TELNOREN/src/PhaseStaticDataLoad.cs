/// <summary>
/// Asks every data manager to (re)load its tables through the data manager, then waits for the
/// progression tables, which the user's profile needs, to arrive.
/// </summary>
public class PhaseStaticDataLoad : Phase
{
	private ProgressionDataManager _progression = null;
	private CharacterAttributeIndex _index = null;

	public PhaseStaticDataLoad()
		: base()
	{
	}

	public override void Setup(BaseApp hostApp)
	{
		RalveRen app = (RalveRen)hostApp;

		app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Loading game data..."));

		// Queued ahead of the progression tables, so that they are in before the phase ends: the
		// notifications of later boot phases and the profile's daily drip read them.
		app.GetLocalNofitDataManager().ReloadData();
		app.GetDailyDripStaticDataManager().ReloadData();
		_progression = app.GetProgressionDataManager();
		_progression.ReloadData();
		app.GetCostManager().ReloadData();
		app.GetCurrencyRechargeManager().ReloadData();
		app.GetFTUEManager().ReloadData();
		app.GetInboxManager().ReloadData();
		app.GetInboxDisplayFormatManager().Setup(app.GetDataManager());
		app.GetKTPlayManager().ReloadData();
		app.GetLoginRewardManager().ReloadData();
		app.GetSoundManager().ReloadData();
		app.GetUISoundManager().ReloadData();
		app.GetSuggestionsManager().ReloadData();
		app.GetLoadingScreenManager().Setup(app.GetOptionsManager(), app.GetDataManager(), app.GetAssetManager());
		app.GetRateMeUIManager().Setup(app.GetOptionsManager(), app.GetDataManager());
		app.GetWatchtowerRoomManager().ReloadData();
		app.GetAllianceConfigManager().ReloadData();
		app.GetChatConfigManager().ReloadData();
		app.GetCombatAITuningDataManager().ReloadData();
		_index = app.GetCharacterAttributeIndex();
		_index.Setup(app.GetDataManager());
	}

	public override void Teardown(BaseApp hostApp)
	{
		_progression = null;
		_index = null;
	}

	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		return (_progression == null || (_progression.IsLoaded && _index.IsLoaded)) ? Phase.PhaseResponse.Finished : Phase.PhaseResponse.Normal;
	}
}
