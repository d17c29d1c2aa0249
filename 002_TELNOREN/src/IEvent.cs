/// <summary>
/// Named event that carries an untyped data object.
/// </summary>
public interface IEvent
{
	string GetName();

	object GetData();
}
