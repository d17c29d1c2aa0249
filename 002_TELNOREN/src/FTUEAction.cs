/// <summary>
/// Kinds of action an FTUE step performs, read through FTUEStep.Action.
/// </summary>
public enum FTUEAction
{
	Empty,
	Cutscene,
	Popup,
	EnterBattle,
	SwitchToState,
	Highlight,
	ImportantPopup,
	ImportantFTUEPopup,
	NodeActivated
}
