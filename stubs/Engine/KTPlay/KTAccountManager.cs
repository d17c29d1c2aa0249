// Stand-in for the KTPlay SDK's account manager (global class KTAccountManager).
// Logging in with a game user signs in a local KTPlay user whose id is the game's account id and
// answers through the login callback and the login-status callback; profile updates are kept on that
// user and answered as successful. Nothing leaves the machine.

public static class KTAccountManager
{
	public delegate void KTLoginWithGameUserDelegate(KTUser user, KTError error);
	public delegate void KTUpdateProfileDelegate(bool isSuccess, KTUser user, KTError error);
	public delegate void KTLoginStatusChangeDelegate(bool isLoggedIn, KTUser user);

	private static KTUser _currentUser;
	private static KTLoginStatusChangeDelegate _loginStatusChanged;

	/// <summary>The signed-in local user, or null.</summary>
	public static KTUser CurrentUser { get { return _currentUser; } }

	public static bool isLoggedIn()
	{
		return _currentUser != null;
	}

	public static void LoginWithGameUser(string gameUserId, KTLoginWithGameUserDelegate callback)
	{
		KTPlay.Calls.Add("LoginWithGameUser " + gameUserId);
		if (string.IsNullOrEmpty(gameUserId))
		{
			if (callback != null)
			{
				callback(null, new KTError(1, "game user id is empty"));
			}
			return;
		}

		bool changed = _currentUser == null || _currentUser.userId != gameUserId;
		if (changed)
		{
			_currentUser = new KTUser(gameUserId, "game", string.Empty);
		}
		if (callback != null)
		{
			callback(_currentUser, null);
		}
		if (changed && _loginStatusChanged != null)
		{
			_loginStatusChanged(true, _currentUser);
		}
	}

	public static void UpdateProfile(string nickname, string avatarPath, int gender, KTUpdateProfileDelegate callback)
	{
		KTPlay.Calls.Add("UpdateProfile " + nickname);
		if (_currentUser == null)
		{
			if (callback != null)
			{
				callback(false, null, new KTError(2, "not logged in"));
			}
			return;
		}

		if (nickname != null)
		{
			_currentUser.nickname = nickname;
		}
		if (callback != null)
		{
			callback(true, _currentUser, null);
		}
	}

	public static void SetLoginStatusChangeDelegate(KTLoginStatusChangeDelegate callback)
	{
		_loginStatusChanged = callback;
	}
}
