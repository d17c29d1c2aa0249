// Stand-in for the KTPlay SDK's user record (global class KTUser): the fields the game reads.

public class KTUser
{
	public string userId;
	public string loginType;
	public string nickname;

	public KTUser(string userId, string loginType, string nickname)
	{
		this.userId = userId;
		this.loginType = loginType;
		this.nickname = nickname;
	}
}
