// Stand-in for the Swrve SDK's REST reply object (Swrve.REST.RESTResponse), the value an
// IRESTClient hands to its listener. The game only names the type in that interface and reads
// nothing from it, so the stand-in carries no members.

namespace Swrve.REST
{
	public class RESTResponse
	{
	}
}
