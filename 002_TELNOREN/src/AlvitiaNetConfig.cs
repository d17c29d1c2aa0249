/*
 * Network settings held as plain fields: game id, timeouts, server environment, transaction
 * limits, stat tracking and JSON transaction constants.
 */
using Json;

public struct AlvitiaNetConfig
{
    public string gameId;
    public float retryTimeout;
    public float reachabilityTimeout;
    public string serverEnvironment;
    public string envConfigFilePath;
    public int maxRunningTransactions;
    public int maxRetires;
    public bool useStatTracking;
    public Value transactionConstants;
}
