/*
 * Base contract for configuration settings, each of which exposes a name.
 */
namespace TELNOREN.Shared.Configuration
{
    public interface INamedSetting
    {
        string Name {
            get;
        }
    }
}
