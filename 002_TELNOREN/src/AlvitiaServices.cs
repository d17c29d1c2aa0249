/// <summary>
/// Names of the services in an environment of envConfig.json, and the path of the transaction
/// service, where every controller/action transaction is posted.
/// </summary>
public static class AlvitiaServices
{
	/// <summary>
	/// Login; the request is posted to the service's root path.
	/// </summary>
	public const string Auth = "auth";

	public const string Transaction = "transaction";

	public const string TransactionPath = "transaction";

	/// <summary>
	/// Chat requests; the path is the chat command (subscribe, send, poll, ...).
	/// </summary>
	public const string Chat = "chat";

	/// <summary>
	/// The chat WebSocket; its path is the socket id.
	/// </summary>
	public const string ChatBroadcast = "chatBroadcast";
}
