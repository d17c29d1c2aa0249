/*
 * Declares GET and POST requests as IEnumerator methods, each taking a listener that accepts a
 * RESTResponse.
 */
using System.Collections.Generic;

namespace Swrve.REST
{
    public interface IRESTClient
    {
        System.Collections.IEnumerator Get(string url, System.Action<RESTResponse> listener);

        System.Collections.IEnumerator Post(string url, byte[] encodedData, Dictionary<string, string> headers, System.Action<RESTResponse> listener);
    }
}
