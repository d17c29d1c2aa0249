using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Represents data packet that is used to describe HTTP request
/// </summary>
public sealed class AlvitiaTransactionRequest
{
    /// <summary>
    /// Transaction request ID
    /// </summary>
    public readonly string id;
    /// <summary>
    /// Target host
    /// </summary>
    public AlvitiaHost host;

    public string controller;
    public string action;
    public Json.Value data;

    /// <summary>
    /// Transaction request headers
    /// </summary>
    public Dictionary<string,string> headers;

    /// <summary>
    /// Request success/failed handler
    /// </summary>
    public IAlvitiaTransactionResponseHandler responseHandler;

    /// <summary>
    /// Constructs transaction request and generates unique id
    /// </summary>
    public AlvitiaTransactionRequest()
    {
        this.id = GenerateTransactionID();
    }

    /// <summary>
    /// The seed is the load-time clock ticks, so ids from different sessions are unlikely to
    /// collide.
    /// </summary>
    private static long TransactionID = DateTime.Now.Ticks;

    /// <summary>
    /// Generate unique string id for request transaction
    /// </summary>
    private static string GenerateTransactionID()
    {
        // Interlocked makes every request get a distinct counter value, even when requests are
        // constructed on several threads at once.
        var timeLo = Interlocked.Increment(ref TransactionID);
        // The 8 counter bytes are encoded as Base64, which always yields a 12-character id ending
        // in "=". The byte order follows the platform endianness.
        return Convert.ToBase64String(BitConverter.GetBytes(timeLo));
    }
}

/// <summary>
/// Represents result data packet that is used to describe HTTP responses
/// </summary>
public sealed class AlvitiaTransactionResponse
{
    /// <summary>
    /// Target host
    /// </summary>
    public AlvitiaHost host;

    public string controller;
    public string action;
    public Json.Value result;
    public Dictionary<string,string> headers;

    /// <summary>
    /// Error message in case if request failed
    /// </summary>
    public string error;

    /// <summary>
    /// HTTP response code
    /// </summary>
    public AlvitiaHTTPCode httpResponseCode;
    /// <summary>
    /// Transaction response code
    /// </summary>
    public AlvitiaHTTPCode transactionResponseCode;
    /// <summary>
    /// Response code
    /// </summary>
    public AlvitiaResponseCode responseCode;
}
