/// <summary>
/// Marks the data a popup is queued with; PopupBehaviour.Setup receives it back when the popup
/// is shown.
/// </summary>
public interface IPopupData
{
}
