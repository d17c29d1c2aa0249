/*
 * Fetches the environment configuration from an info service by POSTing build and device
 * identifiers as a form, then parses the JSON reply into static fields that the rest of the
 * program reads. The coroutine reports through a callback: an empty string means success, and any
 * other string is an error message. Callers should wait for that callback before reading the
 * static fields.
 */
using UnityEngine;
using UnityEngine.Experimental.Networking;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System;

public class InfoService
{    
    public const string failBackUrl = "http://infofailback-prod.example";
    public static string baseUrl = "https://info-staging.example:3200/";
    public static string productionUrl = "https://info-prod.example:3200/";
    
    private static string kEnvConfigEndpoint = "/api/v1/getenvironmentconfig";
    public static string gameserverEnvData;
    public static Dictionary<string,object> environmentConfiguration;
    public static string gameServerEnvName;


    /// <summary>
    /// The baseUrl parameter hides the static baseUrl field, so only the argument passed in is used
    /// here.
    /// </summary>
    public static IEnumerator GetEnvironmentConfiguration(string baseUrl, OblaRix.AsynchronousProcedureCallbackType callback, bool appendAPISuffix = true)
    {
        LoggingManager.Log(string.Format("Attempting to communicate with info-service at {0}",baseUrl));
        var buildId = RalveRen.Instance.GetBuildId();
        LoggingManager.Log(string.Format("Using BuildID: {0}", buildId));
        Dictionary<string, string> data = new Dictionary<string, string>()
        {
            {"gameId","GALTERO"},
            {"buildId", buildId},
            {"uuid", Xenon.TELNORENUtilities.GetKeyChainValue("RALTARIO", "Current.UUID")},
            {"playerId","" }
        };
        // Only development builds send the debug flag.
        if (Debug.isDebugBuild) { data.Add("debug", "true"); }
    
        string url;
        // When false, baseUrl is posted to exactly as given.
        if(appendAPISuffix)
        {
            url = string.Format("{0}{1}", baseUrl, kEnvConfigEndpoint);
        }
        else
        {
            url = string.Format("{0}", baseUrl);
        }
        
        UnityWebRequest request = UnityWebRequest.Post(url, data);
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    
        yield return request.Send();
        // On a request error the static fields keep their previous values and the callback gets
        // the error text plus the response body.
        if (request.isError)
        {
            callback(string.Format("{0} : {1}",request.error,request.downloadHandler.text));
            yield break;
        }

        try
        {
            // The raw text is stored before parsing so the catch block can include it in the error
            // message.
            gameserverEnvData = Encoding.UTF8.GetString(request.downloadHandler.data);
            environmentConfiguration = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(gameserverEnvData);
            
            // A reply without a "name" key throws here, and the catch block reports it as a parse
            // error.
            gameServerEnvName = environmentConfiguration["name"].ToString();
            LoggingManager.Log(string.Format("Using Environment Configuration: {0}", gameServerEnvName));
            callback(string.Empty);
        }
        catch (Exception exc)
        {
            callback(String.Format("Error parsing Environment Configuration Data: {0} : {1}",gameserverEnvData, exc.ToString()));
        }
    }
}
