/*
 * Holds the timing, byte counts, status codes, timeout and retry counts, headers and payload text
 * of one finished transaction. When the config enables stat tracking, the engine creates one for
 * each finalized transaction through CreateStatFromTransaction and collects it in its Stats list.
 */
using System;
using System.Collections.Generic;

public class AlvitiaTransactionStat {
    
    public string                   id;
    public AlvitiaHost              host;
    public string                   controller;
    public string                   action;
    public DateTime                 startTime;
    public DateTime                 endTime;
    public long                     bytesSent;
    public long                     bytesReceived;
    public AlvitiaHTTPCode          httpResponseCode;
    public AlvitiaHTTPCode          transactionResponseCode;
    public AlvitiaResponseCode      responseCode;
    public int                      numTimeouts;
    public int                      numRetries;
    public string                   error;
    public AlvitiaTransactionResult result;
    public Dictionary<string, string> requestHeaderes;
    public Dictionary<string, string> responseHeaders;
    public string                   requestData;
    public string                   responseData;
}
