/// <summary>
/// What the player typed into the account sign-up form; Profile.PerformDORMEDORSignUp sends it to
/// the server as email, password, optIn and age.
/// </summary>
public class DORMEDORSignUpInfo
{
	public string email;
	public string password;
	public bool optIn;
	public int age;
}
