/*
 * Pairs a success flag with a reason; the one-argument constructor sets Reason to an empty string,
 * not null.
 */
namespace TELNOREN.Shared.Scripting
{
    public class DetailedResult
    {
        public DetailedResult(bool success)
            : this(success, string.Empty)
        {
        }

        public DetailedResult(bool success, string reason)
        {
            Success = success;
            Reason = reason;
        }

        public bool Success { get; private set; }

        public string Reason { get; private set; }
    }
}
