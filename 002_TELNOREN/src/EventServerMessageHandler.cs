/// <summary>
/// Handles the server messages of type "event": each names an app event ("name") and may carry its
/// data ("data"), and the event is queued on the app's event manager, so the server can tell parts
/// of the game to refresh.
/// </summary>
public class EventServerMessageHandler
{
	public static readonly string MessageType = "event";

	public EventServerMessageHandler()
	{
	}

	public void Setup(ServerMessageManager serverMan)
	{
		serverMan.Register(MessageType, OnEventMessage);
	}

	public void Teardown(ServerMessageManager serverMan)
	{
		serverMan.Unregister(MessageType, OnEventMessage);
	}

	private void OnEventMessage(ServerMessage message)
	{
		RalveRen app = RalveRen.Instance;
		string eventName = message.extraData["name"].AsString;
		if (app == null || string.IsNullOrEmpty(eventName))
		{
			LoggingManager.LogWarning("Event server message " + message.id + " names no event");
			return;
		}

		Json.Value data = message.extraData["data"];
		app.GetEventManager().QueueEvent(new ObjectEvent(eventName, data.IsNull ? null : data));
	}
}
