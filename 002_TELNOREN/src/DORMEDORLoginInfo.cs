/// <summary>
/// What the player typed into the account login form; Profile.PerformDORMEDORLogin sends it to the
/// server as email, password, optIn and ageIn.
/// </summary>
public class DORMEDORLoginInfo
{
	public string email;
	public string password;
	public bool optIn;
	public int ageIn;
}
