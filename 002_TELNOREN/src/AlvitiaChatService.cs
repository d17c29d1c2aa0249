/*
 * Wraps each chat operation as one request to the chat service through the network manager. Every
 * public method builds a Json.Builder body and adapts the caller's two single-argument callbacks
 * to the manager's callback shapes. It then sends one named request: "subscribe", "unsubscribe",
 * "send", "poll", "list", "subscriptions" or "rt". Success passes the response JSON through
 * unchanged, and failure wraps the error text as a JSON string, so callers get a Json.Value on
 * both paths. The class holds no state beyond the manager reference, and results reach callers
 * only through the callbacks.
 */
using System;

public sealed class AlvitiaChatService : IChatServiceProvider
{
    private NetworkManager _networkManager;

    public AlvitiaChatService(NetworkManager networkManager)
    {
        _networkManager = networkManager;
    }

	public void Subscribe(string channelID, Action<Json.Value> onSuccess, Action<Json.Value> onError)
	{
        // The HTTP code and error text given on success are dropped, so only the response body
        // reaches the caller; a null onSuccess means the reply is ignored.
        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>
        {
            if(onSuccess != null)
                onSuccess(response);
        };

        // The status code is discarded and the error text is wrapped with
        // Json.Factory.CreateString, so onError receives a Json.Value just as the success path
        // does.
        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>
        {
            if(onError != null)
                onError(Json.Factory.CreateString(error));
        };

        Json.Builder r = new Json.Builder();

        r["channel"] = (Json.Builder)channelID;
        _networkManager.SendRequest(AlvitiaServices.Chat, "subscribe", r, onSuccessAction, onErrorAction, false);
    }

    public void Unsubscribe(string channelID, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        Json.Builder r = new Json.Builder();
		r["channel"] = (Json.Builder)channelID;

        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>
        {
            if(onSuccess != null)
                onSuccess(response);
        };

        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>
        {
            if(onError != null)
                onError(Json.Factory.CreateString(error));
        };

        _networkManager.SendRequest(AlvitiaServices.Chat, "unsubscribe", r, onSuccessAction, onErrorAction, false);
    }

    public void Send(string channelID, string msg, string language, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
		Json.Builder r = new Json.Builder();
        r["channel"] = (Json.Builder)channelID;
        // Each backslash in the message is doubled before it goes into the body, so "a\b" is sent
        // as "a\\b"; msg must not be null, or Replace throws.
        r["msg"] = (Json.Builder)msg.Replace("\\", "\\\\");
        r["language"] = (Json.Builder)language;

        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>
        {
            if(onSuccess != null)
                onSuccess(response);
        };

        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>
        {
            if(onError != null)
                onError(Json.Factory.CreateString(error));
        };

        _networkManager.SendRequest(AlvitiaServices.Chat, "send", r, onSuccessAction, onErrorAction, false);
    }

	public void Poll(string channelID, long lastSeenIndex, int maxMessagesToReturn, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
		Json.Builder r = new Json.Builder();
        r["channel"] = (Json.Builder)channelID;
        r["lastSeenIndex"] = (Json.Builder)lastSeenIndex;

        // This is the same adaptation as the other methods, written with null-conditional
        // invocation, so a null callback simply skips the call.
        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>onSuccess?.Invoke(response);

        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>onError?.Invoke(Json.Factory.CreateString(error));

        _networkManager.SendRequest(AlvitiaServices.Chat, "poll", r, onSuccessAction, onErrorAction, false);
    }

    public void List(Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        // List and Subscriptions send an empty body; ChatChannelManager reads their replies as
        // string arrays of channel IDs.
        Json.Builder r = new Json.Builder();

        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>
        {
            if(onSuccess != null)
                onSuccess(response);
        };

        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>
        {
            if(onError != null)
                onError(Json.Factory.CreateString(error));
        };

		_networkManager.SendRequest(AlvitiaServices.Chat, "list", r, onSuccessAction, onErrorAction, false);
    }

    public void Subscriptions(Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        Json.Builder r = new Json.Builder();

        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>
        {
            if(onSuccess != null)
                onSuccess(response);
        };

        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>
        {
            if(onError != null)
                onError(Json.Factory.CreateString(error));
        };

        _networkManager.SendRequest(AlvitiaServices.Chat, "subscriptions", r, onSuccessAction, onErrorAction, false);
    }

	public void RequestRealtime(string channelID, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        Action<AlvitiaHTTPCode, string, Json.Value> onSuccessAction = (code, error, response) =>
        {
            if(onSuccess != null)
                onSuccess(response);
        };

        Action<AlvitiaHTTPCode, string> onErrorAction = (code, error) =>
        {
            if(onError != null)
                onError(Json.Factory.CreateString(error));
        };

		// ChatChannelManager.RequestRealtime reads the "rt" reply as a plain string socket ID and
		// uses it to open the broadcast WebSocket for this channel.
		Json.Builder r = new Json.Builder();
		r["channel"] = (Json.Builder)channelID;
        _networkManager.SendRequest(AlvitiaServices.Chat, "rt", r, onSuccessAction, onErrorAction, false);
    }
}
