/// <summary>
/// Names shared by the chat screens: the chat groups (tabs) and the event raised when the alliance
/// channel cannot be reached.
/// </summary>
public static class ChatConstants
{
	public static readonly string GlobalChatGroup = "global";
	public static readonly string PvPChatGroup = "pvp";
	public static readonly string AllianceChatGroup = "alliance";

	public static readonly string ChatAllianceErrorEvent = "ChatAllianceError";
}
