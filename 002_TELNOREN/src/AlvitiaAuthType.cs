/// <summary>
/// Ways a user can be authenticated: Anonymous, GameCenter or GooglePlay.
/// </summary>
public enum AlvitiaAuthType
{
	Anonymous,
	GameCenter,
	GooglePlay
}
