/*
 * Exposes a device carrier's name, ISO country code and carrier code.
 */
namespace Swrve.Device
{
    public interface ICarrierInfo
    {
        string GetName();
        string GetIsoCountryCode();
        string GetCarrierCode();
    }
}
