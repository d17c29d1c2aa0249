/// <summary>
/// Type that can render itself as a CSV string.
/// </summary>
public interface ICSVConvertible
{
	string ToCSV();
}
