/*
 * Holds a package identifier string as a shared static constant.
 */
namespace Xenon
{
    public static class Constants
    {
        public static readonly string androidPlatformPackage = "com.mivalin.xenon";
    }
}
