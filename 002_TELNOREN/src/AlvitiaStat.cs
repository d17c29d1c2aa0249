/*
 * A plain record of one request's statistics with no methods, so callers fill and read its public
 * fields directly.
 */
using System;
using System.Collections.Generic;

public class AlvitiaStat
{
	public string id;

	// stat
	public AlvitiaHost host;
	public string controller;
	public string action;
	public DateTime startTime;
	public DateTime endTime;
	public long bytesSent;
	public long bytesReceived;
	public AlvitiaHTTPCode httpResponseCode;
	public AlvitiaHTTPCode transactionResponseCode;
	public AlvitiaResponseCode responseCode;
	public int numTimeouts;
	public int numRetries;
	public string error;
	public AlvitiaTransactionResult result;
	/// <summary>
	/// Both header maps stay null until a caller assigns one, since no constructor creates them.
	/// </summary>
	public Dictionary<string, string> requestHeaderes;
	public Dictionary<string, string> responseHeaders;
	public string requestData;
	public string responseData;
}
