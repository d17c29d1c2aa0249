using UnityEngine;

/// <summary>
/// Base of the screens that belong to a room of the hub: the screen moves the hub's camera into
/// its room (SetRoom) and its back button leaves through OnBackClicked.
/// </summary>
public class BaseRoomUIController : UIElement
{
	#region Fields

	private string _roomName;

	#endregion

	/// <summary>The room this screen entered, or null before SetRoom.</summary>
	public string RoomName { get { return _roomName; } }

	/// <summary>Switches the hub to the named room, when the hub is the current state.</summary>
	protected void SetRoom(string roomName, object roomParam = null)
	{
		_roomName = roomName;
		WatchtowerState watchtowerState = GetWatchtowerState();
		if (watchtowerState != null && watchtowerState.GetActiveRoom() != watchtowerState.GetRoom(roomName))
		{
			watchtowerState.SwitchToRoom(roomName, roomParam);
		}
	}

	/// <summary>The room set with SetRoom as T, or null when there is none or it is another kind.</summary>
	protected T GetWatchtowerRoom<T>() where T : WatchtowerRoom
	{
		WatchtowerState watchtowerState = GetWatchtowerState();
		if (watchtowerState == null || string.IsNullOrEmpty(_roomName))
		{
			return null;
		}
		return watchtowerState.GetRoom(_roomName) as T;
	}

	/// <summary>The back key does what the back button does.</summary>
	public override void OnBack()
	{
		OnBackClicked();
	}

	/// <summary>By default the back button goes back one screen.</summary>
	public virtual void OnBackClicked()
	{
		if (RalveRen.Instance != null && RalveRen.Instance.GetUIManager() != null)
		{
			RalveRen.Instance.GetUIManager().GoBackBy(1);
		}
	}
}
