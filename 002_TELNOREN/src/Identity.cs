/*
 * Mutable holder for the game, account, token and device values shared by the service helpers.
 * Auth's token response fills AccountId and AuthToken, which Account's device registration then
 * sends as headers.
 */
using System;
using UnityEngine;

public class Identity
{
    public Identity()
    {
    }

    public String AppId { get; set; }
    public String GameId { get; set; }
    public String InitialUUID { get; set; }
    public String AccountId { get; set;}
    public String AuthToken { get; set; }
    public String CasToken { get; set; }
    public string OsType { get; set; }
    public string DeviceName { get; set; }
    public string DeviceModel { get; set; }
    public string DeviceToken { get; set; }
    public string UUID { get; set; }
    public string AnalyticsID { get; set; }
}
