using System;

namespace Swrve.IAP
{
    /// <summary>
    /// Interface for the receipt returned by stores when an in-app purchase is made.
    /// </summary>
    public interface IapReceipt
    {
        /// <summary>
        /// Gets the receipt for the purchase as a Base64 String
        /// </summary>
        /// <example>Base64 String</example>
        string GetBase64EncodedReceipt();
    }
}
