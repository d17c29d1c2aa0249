// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequestAsyncOperation): the yieldable operation of a sent web request.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityEngine.Experimental.Networking.UnityWebRequest request) { webRequest = request; }
		public UnityEngine.Experimental.Networking.UnityWebRequest webRequest { get; private set; }
	}
}
