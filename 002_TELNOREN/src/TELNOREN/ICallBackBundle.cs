/*
 * Hold a callback plus the status, error and response SDK.Update later passes to it.
 */
namespace TELNOREN
{
    public class OnSuccessBundle
    {
        public Callback cb;
        public Http httpStatus;
        public string error;
        public Json.Value response;
    }

    public class OnErrorBundle
    {
        public Errback cb;
        public Http httpStatus;
        public string error;
    }
}
