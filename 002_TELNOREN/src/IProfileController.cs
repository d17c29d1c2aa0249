using System;

/// <summary>
/// What a screen needs to look at another player's profile: ask the server for it and get it back
/// as an IProfile. The player's own Profile is one.
/// </summary>
public interface IProfileController
{
	/// <summary>
	/// onSuccess gets the other player's profile; onError, if given, the server's error reply.
	/// </summary>
	void PerformInspectProfile(string otherUserId, Action<IProfile> onSuccess, Action<Json.Value> onError = null);
}
