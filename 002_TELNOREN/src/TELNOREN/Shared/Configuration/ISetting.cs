/*
 * A named configuration setting that carries a single string value.
 */
namespace TELNOREN.Shared.Configuration
{
	public interface ISetting : INamedSetting
	{
		string Value { get; }
	}
}
